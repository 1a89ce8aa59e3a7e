/*
 * Exposes an entity's mapped identifier as a simple property. It passes the id's type, column,
 * column name and nullability flags to the base with no property mapping, so the name and API
 * access come from the stored HbmId.
 */
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityIdInfo : EntitySimplePropertyInfo, IEntityPKItemInfo
    {
        public HbmId Id { get; private set; }
        public override string Name => Id.name;

        public EntityIdInfo(HbmId id, EntityAdapter entityIfOriginalOwner) : base(entityIfOriginalOwner, id.Type, id.GetColumn(), id.GetColumnName(), id.IsApiNullable(), id.IsDbNullable(), null)
        {
            Id = id;
        }

        public override HbmPropertyApiAccess ApiAccess => Id.apiaccess;
    }
}
