/*
 * Converts a flags enum value into its defined members and back. A zero-valued member is always
 * included, because HasFlag of zero is true.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.GraphQL.Extensions
{
	public static class EnumExtensions
	{
		public static IEnumerable<T> ToFlagsArray<T>(this T value) where T : struct, Enum
		{
			return Enum.GetValues(typeof(T)).Cast<T>().Where(x => value.HasFlag(x));
		}

		public static IEnumerable<T> ToFlagsArray<T>(this T? value) where T : struct, Enum
		{
			if(!value.HasValue)
				return new List<T>();

			return Enum.GetValues(typeof(T)).Cast<T>().Where(x => value.Value.HasFlag(x));
		}

		public static T? FromFlagsArray<T>(T[] flags) where T : struct, Enum
		{
			if(flags.Length == 0)
				return null;

			long result = 0;
			// Members are ORed as 64-bit integers and then converted back, so flags 1 and 4 give
			// the member or value 5.
			foreach (var x in flags) result |= Convert.ToInt64(x);
			return (T)Enum.ToObject(typeof(T), result);
		}
	}
}
