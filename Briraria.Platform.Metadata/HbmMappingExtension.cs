using System.Collections.Generic;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public static class HbmMappingExtension
	{
		/// <summary>
		/// The extension subclasses of a mapping.
		/// </summary>
		public static IEnumerable<HbmExtensionSubclass> GetExtensionSubclassMappings(this HbmMapping mapping)
		{
			return Of<HbmExtensionSubclass>(mapping.Items);
		}
	}
}
