using System;

namespace Briraria.Platform.CodeGeneration.Common
{
    // These name members of the GraphQL runtime that the generated code uses; the generator takes
    // only their names, through nameof.

    internal abstract class BaseQuery
    {
        public IServiceProvider ServiceProvider { get; }
    }

    internal static class BatchingQueryManager
    {
        public static void GetConnectionAsync() { }
    }
}
