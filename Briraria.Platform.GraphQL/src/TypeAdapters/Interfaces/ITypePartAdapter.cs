/*
 * Common naming members for adapters, plus the HbmMapping that owns the adapted part.
 */
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.Interfaces
{
    public interface ITypePartAdapter
    {
        string Name { get; }
        string FullName { get; }
        string Namespace { get; }

        HbmMapping OwnerMapping { get; }
    }
}
