using System;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    /// <summary>
    /// What the GraphQL code generation writes: filters, resolvers with the other API code, or both.
    /// </summary>
    [Flags]
    public enum GenerationContentType
    {
        Filters = 1,
        ResolversAndOther = 2,
        All = Filters | ResolversAndOther
    }
}
