/*
 * Property categories for mutations; None, with value 0, applies when nothing is set.
 */
namespace Briraria.Platform.GraphQL.Mutations
{
    public enum MutationPropertyTypeCategory
    {
        None,
        Handle,
        Component
    }
}
