namespace Briraria.Platform.GraphQL.Mutations
{
    // This names a type of the GraphQL runtime that the generated code derives from; the generator
    // takes only its name, through nameof.
    internal class MutationEntityDataContainer
    {
    }
}
