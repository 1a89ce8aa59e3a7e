/*
 * Result object for a mutation. It holds status and message fields plus a string-keyed bag of
 * extra values. The generic subclass adds a typed Data value, which can be set directly or through
 * the untyped SetData override.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Platform.GraphQL.Mutations
{
	public class MutationPayload : IMutationPayload
	{
		private readonly IDictionary<string, object> _dictionary = new Dictionary<string, object>();

		public string ClientMutationId { get; set; }

		public bool Success { get; set; }

		public string Message { get; set; }

		public string MessageCode { get; set; }

		public string MessageData { get; set; }

		public string SystemMessage { get; set; }

		public virtual void SetData(object data) { }

		public object this[string key]
		{
			get
			{
				if (key == null)
					throw new ArgumentNullException(nameof(key));

				// A missing key returns null rather than throwing, while a null key throws in both
				// accessors.
				_dictionary.TryGetValue(key, out object val);
				return val;
			}
			set
			{
				if (key == null)
					throw new ArgumentNullException(nameof(key));

				_dictionary[key] = value;
			}
		}
	}

	public class MutationPayload<T> : MutationPayload, IMutationPayload<T>
	{
		public T Data { get; set; }

		public override void SetData(object data)
		{
			// Throws InvalidCastException when data is not a T.
			Data = (T)data;
		}

		public void SetDataTyped(T data)
		{
			Data = data;
		}
	}
}
