/*
 * Generates, through CodeDOM, the two resolver methods for a single HQL query and adds them to the
 * ResultType class: one resolves a plain entity list, the other a paged connection.
 * AddResolveMethods drives both generators, and each follows the same steps: create the method,
 * attach it, set the return type, add parameters and standard variables, declare a data loader,
 * then return a load call on it. Both read the shared _queryAdapter for naming and use the
 * inherited Type, which the constructor sets to the query's base entity adapter.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Connections;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class HqlQueryListResolverCodeGenerator : BaseResolverGenerator
    {
        /// <summary>
        /// Supplies the query whose name drives every generated method name and loader config name.
        /// </summary>
        private readonly HqlQueryAdapter _queryAdapter;

        public override string ClassName => "_EntityListResolvers";

        /// <summary>
        /// The base receives the query's BaseEntityAdapter, so Type inside this class refers to the
        /// entity the query returns.
        /// </summary>
        public HqlQueryListResolverCodeGenerator(CodeNamespace codeNamespace, HqlQueryAdapter queryAdapter) :
            base(codeNamespace, queryAdapter.BaseEntityAdapter, null)
        {
            _queryAdapter = queryAdapter;
        }

        /// <summary>
        /// Generates the list resolver first and the connection resolver second, both into the same
        /// class.
        /// </summary>
        public void AddResolveMethods()
        {
            AddResolveMethod();
            AddResolveConnectionMethod();
        }

        private void AddResolveMethod()
        {
            // Throws InvalidCastException if Type is not an EntityAdapter.
            var entityAdapter = (EntityAdapter)Type;
            var method = new CodeMemberMethod
            {
                Attributes = ResolveMethodAttributes,
                Name = CSMethodNames.ResolveEntities(_queryAdapter)
            };
            ResultType.Members.Add(method);
            method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType($"IEnumerable<{entityAdapter.CSInterfaceName}>"));
            AddParameters(method);
            AddStandardVariables(method);
            // Declares the loader variable that the return statement below references.
            AddSimpleListLoader(method, _queryAdapter);

            // return loader.LoadXXX(...)
            var returnStmt = new CodeMethodReturnStatement(new CodeSnippetExpression($"loader.{VariousCodeGenerator.DataLoader_Load()}"));
            method.Statements.Add(returnStmt);
        }


        private void AddResolveConnectionMethod()
        {
            var entityAdapter = (EntityAdapter)Type;
            var method = new CodeMemberMethod
            {
                Attributes = ResolveMethodAttributes,
                Name = CSMethodNames.ResolveEntitiesConnection(_queryAdapter)
            };
            ResultType.Members.Add(method);
            method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType($"PlatformConnection<{entityAdapter.CSInterfaceName}>"));
            AddParameters(method);
            // The connection-type parameter added here is what the generated loader key and config
            // name read at runtime.
            AddConnectionTypeParameter(method);
            AddStandardVariables(method, null, false);
            AddConnectionContextVariable(method, entityAdapter);

            var arguments = new List<CodeExpression>();
            var connectionsMethodName = CSMethodNames.QueryClassGetEntitiesConnection(_queryAdapter);
            var loaderConfigNameCode = CSMethodNames.QueryClassGetEntitiesConnectionLoaderConfigNameCode(_queryAdapter, ConnectionTypeParamName);
            // Both Legacy and CursorBased config names are registered up front, because the
            // generated code picks one at runtime from connectionType.
            entityAdapter.RegisterDataLoaderConfigName(ConnectionTypeEnum.Legacy.GetLoaderConfigName(_queryAdapter.Name), false);
            entityAdapter.RegisterDataLoaderConfigName(ConnectionTypeEnum.CursorBased.GetLoaderConfigName(_queryAdapter.Name), false);
            // Concatenates the method name, connection type, a "|" separator and the context's
            // unique key, so each connection type and connection context gets its own loader.
            var loaderKeyExpr = $@"nameof(query.{connectionsMethodName}) + connectionType + ""|"" + connectionContext.GetUniqueLoaderKey()";
            
            AddLoaderKeyAndConfigName(method, loaderKeyExpr, loaderConfigNameCode);
            
            // _dataLoaderContext.GetOrAddLoader(loaderKey, () => query.GetXXXEntitiesConnection(connectionContext), loaderConfigName);
            arguments.Add(new CodeSnippetExpression(LoaderKeyVarName));
            // The lambda defers the query call until GetOrAddLoader needs a new loader for this
            // key.
            arguments.Add(new CodeSnippetExpression($"() => query.{connectionsMethodName}(connectionContext)"));
            arguments.Add(VariousCodeGenerator.CreateLoaderConfigRuntimeNameArgument(LoaderConfigNameVarName));
            var invokeExpression = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(DLContext), "GetOrAddLoader",
                arguments.ToArray());

            var loaderVarStmt = new CodeVariableDeclarationStatement("var", LoaderVarName,
                invokeExpression);
            method.Statements.Add(loaderVarStmt);

            // return loader.LoadXXX(...)
            var returnStmt = new CodeMethodReturnStatement(new CodeSnippetExpression($"loader.{VariousCodeGenerator.DataLoader_Load()}"));
            method.Statements.Add(returnStmt);
        }        
    }
}
