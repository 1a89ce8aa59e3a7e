namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// The GraphQL side of an extension subclass, held by <see cref="ExtensionAdapter.GqlExtension"/>.
    /// </summary>
    public interface IGqlExtensionAdapter
    {
    }
}
