/*
 * Describes a one-to-one link and works out which key each side uses. The constructor stores the
 * mapping's formula and property-ref name. After the linked entity is resolved from the registry,
 * EnsureUsedKey picks the owner-side key and EnsureLinkedEntityUsedKey picks the linked-side key.
 * The linked side copies UsedKey from a one-to-one on the linked entity that points back at the
 * owner, so that back reference's EnsureUsedKey must already have run or an exception is thrown.
 */
using System.Linq;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityOneToOneInfo : EntityFKLinkInfo
    {
        public HbmOneToOne Oto {
            get => (HbmOneToOne)PropertyMapping; set => PropertyMapping = value;
        }
        public override HbmPropertyApiAccess ApiAccess => Oto.ApiAccess;
		public BasePKInfo UsedKey { get; private set; }
		public string Formula { get; protected set; }
        public EntityOneToOneInfo(HbmOneToOne oto, IHasApiProperties owner)
			: base(owner, oto)
        {
			Formula = Oto.formula1;
            PropertyRefName = Oto.propertyref;
        }
		protected override void SetLinkedEntity(TypesRegistry registry)
        {
            LinkedEntity = registry.GetLinked(this);
            if (LinkedEntity == null)
            {
				throw new BuildSchemaException(Resources.LinkedTypeCannotBeFound.F(Oto.Class));
			}
		}
        public void EnsureLinkedEntityAlternativePK()
        {
            // Only registers the alternative key on the linked entity. The returned key is not
            // kept here; the linked-side key is chosen again in EnsureLinkedEntityUsedKey.
            if (PropertyRefName.HasValue())
            {
                LinkedEntity.EnsureAlternativePKFor(PropertyRefName);
            }
        }
        public void EnsureUsedKey(TypeWithPropertiesAdapter owner)
        {
            // Candidates are tried in order: an alternative key named by the formula, then one
            // named by the back reference's property-ref, then the owner's primary key. For
            // example, with no formula and a back reference whose property-ref names a property,
            // the owner is keyed by that property. With neither, the owner's PK is used, and a
            // null PK throws.
            if (UsedKey == null)
            {
                BasePKInfo usedKey = null;
                if (Formula.HasValue())
                {
                    usedKey = owner.EnsureAlternativePKFor(Formula);
                }
                if (usedKey == null)
                {
                    var backReference = LinkedEntity.ApiPropertiesIncludingBase.OfType<EntityOneToOneInfo>().FirstOrDefault(p => p.LinkedEntity == owner);
                    if (backReference != null && backReference.PropertyRefName.HasValue())
                    {
                        usedKey = owner.EnsureAlternativePKFor(backReference.PropertyRefName);
                    }
                }
                if (usedKey == null)
                {
                    usedKey = owner.PK;
                }
                if (usedKey == null)
                {
                    throw new BuildSchemaException(Resources.OneToOneKeyNoSet.F(owner.FullName));
                }
                UsedKey = usedKey;
            }
        }
        public void EnsureLinkedEntityUsedKey(TypeWithPropertiesAdapter owner)
        {
            if (LinkedEntityUsedKey != null)
            {
                return;
            }
            var linkedEntityInfo = LinkedEntity;
            var backReference = linkedEntityInfo.ApiPropertiesIncludingBase.OfType<EntityOneToOneInfo>().FirstOrDefault(p => p.LinkedEntity == owner);
			// A back reference takes precedence over this side's own property-ref. Its key is used
			// as is, without the zero-properties check applied in the other branch.
			if (backReference != null)
			{
				LinkedEntityUsedKey = backReference.UsedKey;
				if (LinkedEntityUsedKey == null)
				{
					throw new BuildSchemaException(Resources.LinkedEntityUsedKeyNotSet.F(linkedEntityInfo.FullName));
				}
			}
			else
            {
                if (PropertyRefName.HasValue())
                {
                    LinkedEntityUsedKey = linkedEntityInfo.EnsureAlternativePKFor(PropertyRefName);
                }
                else
                {
                    LinkedEntityUsedKey = linkedEntityInfo.PK;
                }
                if (LinkedEntityUsedKey == null)
                {
                    throw new BuildSchemaException(Resources.LinkedEntityUsedKeyNotSet.F(linkedEntityInfo.FullName));
                }
                if (LinkedEntityUsedKey.Properties.Count == 0)
                {
                    throw new BuildSchemaException(Resources.LinkedEntityUsedKeyHasNoProperties.F(linkedEntityInfo.FullName));
                }
            }
        }
    }
}
