/*
 * Adds two resolver methods per entity to the `_EntityListResolvers` class. One returns the full
 * list as IEnumerable through a simple list loader. The other returns a PlatformConnection through
 * a loader that the generated code gets or adds under a key built from the query method, the
 * connection type and the connection context. `AddMethodsForEntity` is the entry point and adds
 * the list method before the connection method.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.CodeGeneration.Common;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Connections;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class EntityListResolverCodeGenerator : BaseResolverGenerator
    {
        public override string ClassName => "_EntityListResolvers";

        public EntityListResolverCodeGenerator(CodeNamespace codeNamespace, EntityAdapter entity, CodeContext state) : base(codeNamespace, entity, state)
        {
        }

        #region AddMethodsForEntity

        /// <summary>
        /// The body is: parameters, standard variables, the simple list loader, then the return.
        /// </summary>
        private void AddResolveMethod()
        {
            var resultType = ResultType;
            var entity = (EntityAdapter)Type;
            var method = new CodeMemberMethod();
            resultType.Members.Add(method);
            method.Attributes = ResolveMethodAttributes;
            method.Name = CSMethodNames.ResolveEntities(entity);
            method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType($"IEnumerable<{entity.CSInterfaceName}>"));

            // --Параметры метода
            AddParameters(method);
            // --
            // --Декларация переменных
            AddStandardVariables(method, null, true);
            // --
            // --Лоадер
            AddSimpleListLoader(method, entity);
            // --
            // --Возврат
            var methodReturnStatement = new CodeMethodReturnStatement(new CodeSnippetExpression($"loader.{VariousCodeGenerator.DataLoader_Load("")}"));
            method.Statements.Add(methodReturnStatement);
            // --
        }

        /// <summary>
        /// Unlike the list method, the loader here is declared directly in this method rather than
        /// through a base helper.
        /// </summary>
        private void AddResolveConnectionMethod()
        {
            var entity = (EntityAdapter)Type;

            // -- Метод конекченного списка
            var method = new CodeMemberMethod();
            ResultType.Members.Add(method);
            method.Attributes = ResolveMethodAttributes;
            method.Name = CSMethodNames.ResolveEntitiesConnection(entity);
            method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType($"PlatformConnection<{entity.CSInterfaceName}>"));

            // --Параметры метода
            AddParameters(method);
            // The connection type parameter feeds both the loader config name and the unique
            // loader key.
            AddConnectionTypeParameter(method);

            // --
            // --Декларация переменных
            AddStandardVariables(method, null, false);
            AddConnectionContextVariable(method, entity);
            var providerCreationArgs = new List<CodeExpression>();
            var queryClassGetEntityFn = CSMethodNames.QueryClassGetEntitiesConnection(entity);
            var loaderConfigNameCode = CSMethodNames.QueryClassGetEntitiesConnectionLoaderConfigNameCode(entity, ConnectionTypeParamName);

            // Регистрация имен конфигов, чтобы они попали в DataLoaderBuilder.Configurations
            entity.RegisterDataLoaderConfigName(ConnectionTypeEnum.Legacy.GetLoaderConfigName(entity.PluralName), false);
            entity.RegisterDataLoaderConfigName(ConnectionTypeEnum.CursorBased.GetLoaderConfigName(entity.PluralName), false);

            // Формирование ID и имени конфига лоадера
            var uniqueKey = $"nameof(query.{queryClassGetEntityFn})" + " + connectionType + \"|\" + connectionContext.GetUniqueLoaderKey()";

            AddLoaderKeyAndConfigName(method, uniqueKey, loaderConfigNameCode);

            providerCreationArgs.Add(new CodeSnippetExpression(LoaderKeyVarName));
            // Wrapping the query call in a lambda keeps it from running at this point in the
            // generated method.
            providerCreationArgs.Add(new CodeSnippetExpression($"() => query.{queryClassGetEntityFn}(connectionContext)"));
            providerCreationArgs.Add(VariousCodeGenerator.CreateLoaderConfigRuntimeNameArgument(LoaderConfigNameVarName));
            var getOrAddProviderInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(DLContext), "GetOrAddLoader", providerCreationArgs.ToArray());
            // The variable is named LoaderVarName, while the return snippet below names it
            // literally as "loader".
            var loaderVariableDeclaration = new CodeVariableDeclarationStatement("var", LoaderVarName, getOrAddProviderInvoke);
            method.Statements.Add(loaderVariableDeclaration);
            var resolveConnectionReturnStatement = new CodeMethodReturnStatement(new CodeSnippetExpression($"loader.{VariousCodeGenerator.DataLoader_Load("")}"));
            method.Statements.Add(resolveConnectionReturnStatement);
            // --
        }

        /// <summary>
        /// Both methods are appended to the same result class; calling this twice for one entity
        /// adds duplicate methods.
        /// </summary>
        public void AddMethodsForEntity()
        {
            AddResolveMethod();
            AddResolveConnectionMethod();
        }

        #endregion
    }
}
