/*
 * Two request kinds; Query, with value 0, is the enum's default.
 */
namespace Briraria.Platform.GraphQL.CustomResolving
{
    public enum RequestType
    {
        Query,
        Mutation
    }
}
