namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// The GraphQL side of an enum, held by <see cref="EnumAdapter.GqlEnum"/>.
    /// </summary>
    public interface IGqlEnumAdapter
    {
    }
}
