/*
 * Selects the name a generated reference should use, giving the fully qualified form when the
 * adapter's namespace differs from the owner's and the short name when both share a namespace.
 */
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    static class TypeAdapterExtensions
    {
        internal static string GetDataContextInterfaceName(this TypeWithPropertiesAdapter adapter, IHasApiProperties ownerAdapter)
        {
            return adapter.Namespace != ownerAdapter.Namespace ?
                adapter.DataContextInterface.FullName : adapter.DataContextInterface.Name;
        }

        internal static string GetInterfaceName(this ITypeWithPropertiesAdapter adapter, IHasApiProperties ownerAdapter)
        {
            return adapter.Namespace != ownerAdapter.Namespace ?
                adapter.CSInterfaceFullName : adapter.CSInterfaceName;
        }
    }
}
