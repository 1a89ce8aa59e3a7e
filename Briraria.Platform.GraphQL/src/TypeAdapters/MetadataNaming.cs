/*
 * Builds full type names from a namespace and a name that may be short or dotted, and any dot
 * counts as fully named.
 */
using System;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
	public static class MetadataNaming
	{
		/// <summary>
		/// A null name gives null and an empty name gives empty. With namespace App, Order becomes
		/// App.Order, while X.Order is returned unchanged. An empty namespace throws before any of
		/// these checks.
		/// </summary>
		private static string GetFullNameForAnyFormat(string @namespace, string nameAnyFormat)
		{
			if (!@namespace.HasValue())
				throw new ArgumentNullException(nameof(@namespace));

			if (nameAnyFormat == null)
				return null;

			if(!nameAnyFormat.HasValue())
				return string.Empty;

			if (!nameAnyFormat.IsFullyNamed())
				return GetFullNameForShortFormat(@namespace, nameAnyFormat);

			return nameAnyFormat;
		}

		private static string GetFullNameForShortFormat(string @namespace, string nameShortFormat)
		{
			if (!@namespace.HasValue())
				throw new ArgumentNullException(nameof(@namespace));

			return @namespace + "." + nameShortFormat;
		}

		public static string GetTypeFullName(string defaultNamespace, string shortOrLongName)
		{
			return GetFullNameForAnyFormat(defaultNamespace, shortOrLongName);
		}

		public static string GetTypeFullNameForShortFormat(string @namespace, string shortName)
		{
			return GetFullNameForShortFormat(@namespace, shortName);
		}

		/// <summary>
		/// Calling this on a null string throws NullReferenceException.
		/// </summary>
		public static bool IsFullyNamed(this string entityName)
		{
			return entityName.Contains(".");
		}
	}
}
