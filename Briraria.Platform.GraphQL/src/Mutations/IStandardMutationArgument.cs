/*
 * Lets a mutation argument supply the MutationPayload instance for its result.
 */
namespace Briraria.Platform.GraphQL.Mutations
{
    public interface IStandardMutationArgument
    {
        MutationPayload CreatePayload();
    }
}
