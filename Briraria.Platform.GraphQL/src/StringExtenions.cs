/*
 * String helpers for format shorthand, qualifying names by namespace between two type adapters,
 * changing first-letter case, and testing for null or empty.
 */
using System;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;

namespace Briraria.Platform.GraphQL
{
	public static class StringExtenions
	{
		public static string F(this string s, params object[] args)
		{
			return string.Format(s, args);
		}

		/// <summary>
		/// A shared namespace leaves the name bare; otherwise it is prefixed, so Order going from
		/// namespace A to namespace B gives B.Order.
		/// </summary>
		public static string ConsiderNamespace(this string typeName, ITypePartAdapter current, ITypePartAdapter target)
		{
			if (current.Namespace == target.Namespace)
			{
				return typeName;
			}
			return target.Namespace + "." + typeName;
		}
		/// <summary>
		/// Across namespaces the variable is wrapped in a cast to the target type, so x becomes
		/// ((B.Order)x).
		/// </summary>
		public static string GetCasted(string varName, string typeName, ITypePartAdapter current, ITypePartAdapter target)
		{
			if (current.Namespace == target.Namespace)
			{
				return varName;
			}
			return "((" + target.Namespace + "." + typeName + ")" + varName + ")";
		}

		/// <summary>
		/// Null or empty input is returned unchanged, and only the first character changes, so Name
		/// becomes name.
		/// </summary>
		public static string ToFirstLetterLowerCase(this string input)
		{
			if (input.HasValue() && Char.IsUpper(input[0]))
				return Char.ToLower(input[0]) + input.Substring(1);

			return input;
		}

		public static string ToFirstLetterUpperCase(this string input)
		{
			if (input.HasValue() && Char.IsLower(input[0]))
				return Char.ToUpper(input[0]) + input.Substring(1);

			return input;
		}

		public static string ToFLLC(this string input)
		{
			return input.ToFirstLetterLowerCase();
		}

		public static string ToFLUC(this string input)
		{
			return input.ToFirstLetterUpperCase();
		}

		public static bool HasValue(this string s)
		{
            return !String.IsNullOrEmpty(s);
		}
    }
}
