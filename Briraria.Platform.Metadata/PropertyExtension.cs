using System.Linq;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public static class PropertyExtension
	{
		/// <summary>
		/// Whether the property is an id with the "identity" generator.
		/// </summary>
		public static bool IsIdentity(this IProperty property)
		{
			return property is HbmId id && id.Generator == "identity";
		}

		/// <summary>
		/// Whether the database gives the column a default value (its default or a provider's).
		/// </summary>
		public static bool IsValueGeneratedOnAdd(this HbmColumn column)
		{
			return !string.IsNullOrWhiteSpace(column.@default)
				|| column.details?.Any(d => !string.IsNullOrWhiteSpace(d.@default)) == true;
		}
	}
}
