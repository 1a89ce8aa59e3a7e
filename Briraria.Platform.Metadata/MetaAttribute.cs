using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// The values of the meta elements of a mapping node that share one attribute name, e.g.
	/// &lt;meta attribute="implements"&gt;Ns.IName&lt;/meta&gt;.
	/// </summary>
	public class MetaAttribute
	{
		private readonly List<string> _values = new List<string>();

		internal MetaAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>
		/// The first value.
		/// </summary>
		public string Value => _values.FirstOrDefault();

		public IEnumerable<string> Values => _values;

		internal void AddValue(string value)
		{
			_values.Add(value);
		}
	}
}
