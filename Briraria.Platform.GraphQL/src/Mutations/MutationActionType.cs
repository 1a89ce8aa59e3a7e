/*
 * Four mutation actions; Create, with value 0, is the enum's default.
 */
namespace Briraria.Platform.GraphQL.Mutations
{
    public enum MutationActionType
    {
        Create,
        Attach,
        Update,
        Delete
    }
}
