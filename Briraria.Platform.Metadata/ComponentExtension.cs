using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public static class ComponentExtension
	{
		/// <summary>
		/// The children of a node; for an entity with <paramref name="includeBase"/> also those of the
		/// entities it derives from, and with <paramref name="includeExtensions"/> also those of the
		/// extension subclasses that target it (and its base entities). The node's own children come
		/// first.
		/// </summary>
		public static IEnumerable<IComponent> GetChildren(this IComposite composite, IList<HbmMapping> mappings, bool includeBase, bool includeExtensions = false)
		{
			var children = composite.Children;
			if (!(composite is IEntityMapping entityMapping) || entityMapping is HbmExtensionSubclass)
			{
				return children;
			}
			if (includeExtensions)
			{
				children = children.Concat(mappings
					.SelectMany(m => m.GetExtensionSubclassMappings().Select(e => (mapping: m, extension: e)))
					.Where(x => x.extension.Targets.Any(t => t.name.GetEntityMapping(mappings, x.mapping.Name).entityMapping == entityMapping))
					.SelectMany(x => x.extension.Children));
			}
			if (includeBase)
			{
				var baseEntity = entityMapping.GetBase(mappings);
				if (baseEntity != null)
				{
					children = children.Concat(baseEntity.GetChildren(mappings, true, includeExtensions));
				}
			}
			return children;
		}
	}
}
