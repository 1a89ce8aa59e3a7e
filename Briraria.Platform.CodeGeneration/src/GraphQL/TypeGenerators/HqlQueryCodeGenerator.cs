/*
 * Emits the list and connection query methods on the shared QueryCodeGenerator for an HQL query
 * adapter, then a list resolver class with its resolve methods. queryGeneratorIfNeeded is
 * dereferenced directly, so a null argument throws NullReferenceException.
 */
using System.CodeDom;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators
{
    public class HqlQueryCodeGenerator : ITypeCodeGenerator
    {
        private readonly HqlQueryAdapter _apiQueryAdapter;

        public HqlQueryCodeGenerator(HqlQueryAdapter apiQueryAdapter)
        {
            _apiQueryAdapter = apiQueryAdapter;
        }

        public void Generate(GenerationContentType contentType, CodeNamespace codeNamespace, QueryCodeGenerator queryGeneratorIfNeeded)
        {
            queryGeneratorIfNeeded.AddGetEntitiesMethod(_apiQueryAdapter);
            queryGeneratorIfNeeded.AddGetEntitiesConnectionMethod(_apiQueryAdapter);

            var listResolverGen = new HqlQueryListResolverCodeGenerator(codeNamespace, _apiQueryAdapter);
            listResolverGen.EnsureClass();
            listResolverGen.AddResolveMethods();
        }
    }
}
