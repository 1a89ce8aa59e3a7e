using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public static class HbmClassExtension
	{
		/// <summary>
		/// The key of the class: its id, or the key properties of its composite id; empty without one.
		/// </summary>
		public static IEnumerable<ITypeMapping> GetTypeMappings(this HbmClass hbmClass)
		{
			if (hbmClass.Id != null)
			{
				return new ITypeMapping[] { hbmClass.Id };
			}
			return hbmClass.CompositeId?.Items?.OfType<HbmKeyProperty>() ?? Enumerable.Empty<ITypeMapping>();
		}

		/// <summary>
		/// The names of the key properties.
		/// </summary>
		public static IReadOnlyList<string> GetKeyNames(this HbmClass hbmClass)
		{
			return hbmClass.GetTypeMappings().Cast<IProperty>().Select(p => p.Name).ToList();
		}

		/// <summary>
		/// The columns of the key properties, in order.
		/// </summary>
		public static IReadOnlyList<HbmColumn> GetKeyColumns(this HbmClass hbmClass)
		{
			return hbmClass.GetTypeMappings().Cast<IProperty>().SelectMany(p => p.Columns).ToList();
		}
	}
}
