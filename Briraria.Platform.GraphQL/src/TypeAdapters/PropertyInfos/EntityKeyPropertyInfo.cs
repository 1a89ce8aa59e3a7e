/*
 * Exposes one key property of an entity as a simple property. Unlike the id variant, it hands the
 * HbmKeyProperty to the base as its property mapping, and KeyProperty casts that shared mapping
 * back. API access therefore follows whichever mapping is currently stored.
 */
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityKeyPropertyInfo : EntitySimplePropertyInfo, IEntityPKItemInfo
    {
        public EntityKeyPropertyInfo(HbmKeyProperty property, EntityAdapter entityIfOriginalOwner) : base(entityIfOriginalOwner, property.Type, property.GetColumn(), property.GetColumnName(), property.IsApiNullable(), property.IsDbNullable(), property)
        {
        }

        public HbmKeyProperty KeyProperty
        {
            get { return (HbmKeyProperty)PropertyMapping; }
            set { PropertyMapping = value; }
        }

        public override HbmPropertyApiAccess ApiAccess => KeyProperty.apiaccess;
    }
}
