using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    /// <summary>
    /// Provides access to constituents of a composite property.
    /// </summary>
    public interface IEntityPKItemInfo
    {
        /// <summary>
        /// Database column for one part of a key.
        /// </summary>
        string ColumnName { get; }
    }

    /// <summary>
    /// A property pointing at another mapped entity.
    /// </summary>
    public interface IReferenceEntity
    {
        EntityAdapter LinkedEntity { get; }
    }
}
