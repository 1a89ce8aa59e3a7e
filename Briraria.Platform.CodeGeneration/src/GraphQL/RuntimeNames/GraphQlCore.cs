namespace Briraria.Platform.GraphQL.Contracts.Generated.GraphQlCore
{
    // These name members of the GraphQL runtime that the generated code uses; the generator takes
    // only their names, through nameof.

    internal interface IDataLoader2
    {
        void LoadAsync();
    }

    internal interface IDataLoader3
    {
        void LoadAsync();
    }
}
