/*
 * Exposes the platform GetCasted helper as an extension on a variable-name string, passing every
 * argument through unchanged.
 */
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public static class CodeGenStringExtensions
    {
        public static string GetCasted(this string varName, string typeName, ITypePartAdapter current, ITypePartAdapter target)
        {
            return Briraria.Platform.GraphQL.StringExtenions.GetCasted(varName, typeName, current, target);
        }
    }
}
