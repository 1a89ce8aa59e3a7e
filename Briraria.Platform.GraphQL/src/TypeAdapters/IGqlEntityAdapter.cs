namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// The GraphQL side of an entity, held by <see cref="EntityAdapter.GqlEntity"/>.
    /// </summary>
    public interface IGqlEntityAdapter
    {
    }
}
