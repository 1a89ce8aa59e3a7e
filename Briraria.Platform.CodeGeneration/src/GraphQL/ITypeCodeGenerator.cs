using System.CodeDom;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    /// <summary>
    /// Writes the code of one API type into its namespace.
    /// </summary>
    public interface ITypeCodeGenerator
    {
        void Generate(GenerationContentType contentType, CodeNamespace codeNamespace, QueryCodeGenerator queryGeneratorIfNeeded = null);
    }
}
