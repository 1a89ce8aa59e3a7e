namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// The GraphQL side of a component class, held by <see cref="ComponentClassAdapter.GqlComponentClass"/>.
    /// </summary>
    public interface IGqlComponentClassAdapter
    {
    }
}
