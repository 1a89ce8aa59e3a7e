using System.Collections.Generic;

namespace Briraria.Platform.Metadata
{
	public static class EntityMappingExtension
	{
		/// <summary>
		/// The root class of the entity's hierarchy; null for an extension subclass.
		/// </summary>
		public static HbmClass GetHbmClass(this IEntityMapping entityMapping, IList<HbmMapping> mappings)
		{
			while (entityMapping != null && !(entityMapping is HbmClass))
			{
				entityMapping = entityMapping.GetBase(mappings);
			}
			return (HbmClass)entityMapping;
		}

		/// <summary>
		/// The mapping that declares the entity.
		/// </summary>
		public static HbmMapping GetMapping(this IEntityMapping entityMapping, IList<HbmMapping> mappings)
		{
			var parent = entityMapping.Parent;
			while (!(parent is HbmMapping))
			{
				parent = parent.Parent;
			}
			return (HbmMapping)parent;
		}

		/// <summary>
		/// The table of the entity; a subclass is stored in the table of its base, an entity without a
		/// table in the table named as the entity.
		/// </summary>
		public static string GetTable(this IEntityMapping entityMapping, IList<HbmMapping> mappings)
		{
			if (!string.IsNullOrWhiteSpace(entityMapping.Table))
			{
				return entityMapping.Table;
			}
			var baseEntity = entityMapping is HbmSubclass ? entityMapping.GetBase(mappings) : null;
			return baseEntity != null ? baseEntity.GetTable(mappings) : entityMapping.Name;
		}

		/// <summary>
		/// As <see cref="GetTable"/>, but an entity with a view and no table gives the view.
		/// </summary>
		public static string GetTableOrView(this IEntityMapping entityMapping, IList<HbmMapping> mappings)
		{
			if (string.IsNullOrWhiteSpace(entityMapping.Table) && !string.IsNullOrWhiteSpace(entityMapping.View))
			{
				return entityMapping.View;
			}
			var baseEntity = entityMapping is HbmSubclass && string.IsNullOrWhiteSpace(entityMapping.Table) ? entityMapping.GetBase(mappings) : null;
			return baseEntity != null ? baseEntity.GetTableOrView(mappings) : entityMapping.GetTable(mappings);
		}

		/// <summary>
		/// The entity a subclass derives from: the one named by "extends" (resolved in the subclass's
		/// mapping) or the enclosing entity; null for a class or an extension subclass.
		/// </summary>
		internal static IEntityMapping GetBase(this IEntityMapping entityMapping, IList<HbmMapping> mappings)
		{
			if (entityMapping is HbmClass || entityMapping is HbmExtensionSubclass)
			{
				return null;
			}
			if (entityMapping.Parent is IEntityMapping parent && (entityMapping.Extends == null || entityMapping.Extends == parent.Name))
			{
				return parent;
			}
			return entityMapping.Extends?.GetEntityMapping(mappings, entityMapping.GetMapping(mappings).Name).entityMapping;
		}
	}
}
