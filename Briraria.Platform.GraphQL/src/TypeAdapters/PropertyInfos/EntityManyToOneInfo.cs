/*
 * Describes a many-to-one link: foreign-key columns in the owning type that point at another
 * entity. The constructor captures the FK column names and an optional property-ref name.
 * Afterwards the linked entity comes from the types registry, and the FK columns are matched to
 * the container's simple properties. The key used on the linked side is the property-ref's
 * alternative key or the linked entity's primary key. EnsureLinkedEntityAlternativePK reads
 * LinkedEntity, so the linked entity must be resolved first.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityManyToOneInfo : EntityFKLinkInfo
    {
        public HbmManyToOne Mto {
            get => (HbmManyToOne)PropertyMapping;
            set => PropertyMapping = value;
        }
        public override HbmPropertyApiAccess ApiAccess => Mto.ApiAccess;
		public string[] FKColumnNames { get; private set; }
		/// <summary>
		///     The properties which make up the FK and points to the entity nehind LinkedTo
		/// </summary>
		public List<EntitySimplePropertyInfo> FKProperties { get; private set; }
		public EntityManyToOneInfo(HbmManyToOne mto, IHasApiProperties owner) : base(owner, mto)
        {
            FKColumnNames = mto.GetFKColumnNames().ToArray();
            if (mto.propertyref.HasValue())
            {
                PropertyRefName = mto.propertyref;
            }
        }
        /// <summary>
        /// Throws instead of leaving the link unresolved, so a mapping naming a class the registry
        /// cannot find stops schema building.
        /// </summary>
        protected override void SetLinkedEntity(TypesRegistry registry)
        {
            LinkedEntity = registry.GetLinked(this);
            if (LinkedEntity == null)
            {
                throw new BuildSchemaException(Resources.LinkedTypeCannotBeFound.F(Mto.Class));
            }
        }
        public void EnsureFKproperties(TypeWithPropertiesAdapter container)
        {
			if (FKProperties == null)
			{
				FKProperties = container.GetPropertiesFor(FKColumnNames);
			}
        }
        /// <summary>
        ///     Por.Ej. la propertyref
        /// </summary>
        public void EnsureLinkedEntityAlternativePK()
        {
			// With a property-ref, the linked side is keyed by that alternative key; otherwise it
			// uses its primary key. In either case, a missing key or a key with zero properties
			// throws.
			if (PropertyRefName.HasValue())
			{
                LinkedEntityUsedKey = LinkedEntity.EnsureAlternativePKFor(PropertyRefName);
			}
            else
            {
                LinkedEntityUsedKey = LinkedEntity.PK;
            }
            if (LinkedEntityUsedKey == null)
            {
                throw new BuildSchemaException(Resources.LinkedEntityUsedKeyNotSet.F(LinkedEntity.FullName));
            }
            if (LinkedEntityUsedKey.Properties.Count == 0)
            {
                throw new BuildSchemaException(Resources.LinkedEntityUsedKeyHasNoProperties.F(LinkedEntity.FullName));
            }
        }
    }
}
