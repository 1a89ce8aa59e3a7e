/*
 * Generates CodeDOM code for GraphQL resolver classes. A derived generator supplies ClassName, and
 * EnsureClass finds or adds a public partial class with that name in CodeNamespace. Helper methods
 * then append statements to resolve methods: a `query` service and the db context, a deconstructed
 * loader key and config name from resolverArgs.ProcessDataLoaderKey, and a data loader from
 * resolverArgs.DLContext. These statements are raw text that refer to each other through the
 * shared name constants, so the query variable must be emitted before any loader statement. An
 * optional CodeContext decides, per mapping, whether generated code may call key-record extension
 * classes or must use an inline lambda instead.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.Properties;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using CSNames = Briraria.Platform.GraphQL.Common.CSNames;
using LoaderKeys = Briraria.Platform.GraphQL.Common.LoaderKeys;
using CSMethodNames = Briraria.Platform.GraphQL.Common.CSMethodNames;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    /// <summary>
    /// Базовый генератор кода для резолверов
    /// </summary>
    public abstract class BaseResolverGenerator
    {
        /// <summary>
        /// Optional shared generation context. When null, every mapping counts as actual, so
        /// GetKeyRecordArgument uses the extension-class path. It is also passed on to the
        /// EntityByPKResolverCodeGenerator created for polymorphic loaders.
        /// </summary>
        private EntityFramework.CodeContext _state;

        /// <summary>
        /// Package looked up in the versions referenced by an external context type's assembly, to
        /// decide whether its key-record extensions can be used.
        /// </summary>
        private const string StoragePackageName = "Briraria.Platform.Storage";

        /// <summary>
        /// Variable names used in the generated code. One helper declares a variable under one of
        /// these names and later snippets refer to it by the same name, so renaming a constant
        /// changes both sides together.
        /// </summary>
        protected const string QueryVarName = "query";
        protected const string LoaderVarName = "loader";
        protected const string LoaderKeyVarName = "loaderKey";
        protected const string LoaderConfigNameVarName = "loaderConfigName";
        protected const string OwnerVarName = "owner";
        protected const string ConnectionContextVarName = "connectionContext";

        protected const string ConnectionTypeParamName = "connectionType";

        /// <summary>
        /// Name of the generated resolve method's parameter. The constants below are member
        /// accesses on it, written as raw text, so they compile only in methods that got this
        /// parameter through AddParameters.
        /// </summary>
        protected const string ResolverArgs = "resolverArgs";
        protected const string SvcProvider = "resolverArgs.ServiceProvider";
        protected const string DLContext = "resolverArgs.DLContext";
        protected const string DbContext = "resolverArgs.Db";
        protected const string ResolveContext = "resolverArgs.ResolveContext";
        protected const string BaseContext = "resolverArgs.BaseContext";

        protected static MemberAttributes ResolveMethodAttributes = MemberAttributes.Public | MemberAttributes.Static;

        /// <summary>
        /// Only stores its inputs; no class is created here. EnsureClass must run before ResultType
        /// is read or used.
        /// </summary>
        public BaseResolverGenerator(CodeNamespace codeNamespace, TypeWithPropertiesAdapter type, CodeContext state = null)
        {
            CodeNamespace = codeNamespace;
            Type = type;
            _state = state;
        }

        /// <summary>
        /// Наименование генерируемого class 
        /// </summary>
        public abstract string ClassName { get; }

        /// <summary>
        /// Объявление класса
        /// </summary>
        public CodeTypeDeclaration ResultType { get; set; }

        /// <summary>
        /// Тип сущности
        /// </summary>
        public TypeWithPropertiesAdapter Type { get; set; }

        /// <summary>
        /// Пространство имён в котором создавать функцию
        /// </summary>
        public CodeNamespace CodeNamespace { get; set; }

        /// <summary>
        /// Добавление класса
        /// </summary>
        private CodeTypeDeclaration AddClass()
        {
            // ResultType is assigned before ProcessResolverType runs, so the hook and later
            // helpers work on the same declaration. The class is partial, so other declarations of
            // the same name can merge with it when compiled.
            ResultType = new CodeTypeDeclaration(ClassName)
            {
                IsClass = true,
                IsPartial = true,
                TypeAttributes = TypeAttributes.Public,
            };

            CodeNamespace.Types.Add(ResultType);
            // The hook runs after the class is in the namespace, and only when the class is newly
            // created here, not when EnsureClass reuses an existing one.
            ProcessResolverType(ResultType);
            return ResultType;
        }

        /// <summary>
        /// Создание функции EntityToPK
        /// </summary>
        private CodeSnippetExpression EnsureEntityToPKFunc(BasePKInfo pk)
        {
            // CreateKeyRecord builds an expression that reads the key from a parameter named
            // pkOwner, typed as the owner's full interface name. Wrapping it gives lambda text of
            // the form `pkOwner => <key record expression>`, used when no extension class can be
            // referenced.
            var expression = pk.CreateKeyRecord("pkOwner", Type.CSInterfaceFullName).GetCode();
            return new CodeSnippetExpression("pkOwner => " + expression);
        }

        /// <summary>
        /// Мапинг является актуальным
        /// </summary>
        private bool IsActualMapping(CodeContext state, HbmMapping hbmMapping)
        {
            // Fills the per-context cache on first use. A mapping missing from the cache counts as
            // not actual, just like one stored as false.
            FillActualMappingIfNeed(state);
            return state.ActualAssemblies.ContainsKey(hbmMapping) && state.ActualAssemblies[hbmMapping];
        }

        /// <summary>
        /// Заполнение актуальных мапингов
        /// </summary>
        private void FillActualMappingIfNeed(CodeContext state)
        {
            // The cache is built once per CodeContext. Mappings added to state.Mappings after the
            // first call are never evaluated and later read as not actual.
            if (state.ActualAssemblies == null)
            {
                state.ActualAssemblies = new Dictionary<HbmMapping, bool>();
                foreach (var mapping in state.Mappings)
                {
                    bool contextTypeFound = default, storageVersionActual = default;
                    // The context interface name is built as namespace + ".I" + context; for
                    // example, namespace "A.B" and context "Shop" give "A.B.IShop".
                    var contextType = state.FindExternalType(mapping.@namespace + ".I" + mapping.context);
                    if (contextType != null)
                    {
                        contextTypeFound = true;
                        if (contextType.CachedReference.Versions.TryGetValue(StoragePackageName, out var storagePackageVersion) &&
                            storagePackageVersion >= Version.Parse("1.2"))
                        {
                            storageVersionActual = true;
                        }
                    }

                    // When no external context type is found, the mapping is treated as actual,
                    // since there is no version to check. Traces: not found gives true; found with
                    // 1.3 gives true; found with 1.1 gives false.
                    storageVersionActual |= !contextTypeFound;
                    state.ActualAssemblies[mapping] = storageVersionActual;
                    if (!storageVersionActual)
                    {
                        // Reached only when the type was found but is too old, so contextType is
                        // not null here. The warning is skipped when there is no
                        // GeneratorExecutionContext, but the false result is still cached.
                        state.GeneratorExecutionContext?.LogWarning(
                            Resources.ExternalAssemblyHasObsoletePlatformModule.F(mapping.Name, contextType.CachedReference.Name, "< 1.2"),
                            Warning.CodeGeneration);
                    }
                }
            }
        }

        /// <summary>
        /// Пользовательская обработка класса
        /// </summary>
        protected virtual void ProcessResolverType(CodeTypeDeclaration type)
        {
        }

        /// <summary>
        /// Добавление параметров метода
        /// </summary>
        /// <param name="method">Метод в который добавлять параметры</param>
        protected void AddParameters(CodeMemberMethod method)
        {
            // The parameter name must equal ResolverArgs, because SvcProvider, DLContext,
            // DbContext, ResolveContext and BaseContext are text snippets that start with it.
            var parameterDeclaration = new CodeParameterDeclarationExpression("ResolverArgs", ResolverArgs);

            method.Parameters.Add(parameterDeclaration);
        }

        /// <summary>
        /// Добавление параметра connectionType
        /// </summary>
        protected void AddConnectionTypeParameter(CodeMemberMethod method)
        {
            // Needed by AddConnectionContextVariable, whose factory snippet names `connectionType`
            // and `resolverArgs` literally, so both parameters must be on the method.
            var parameterDeclaration = new CodeParameterDeclarationExpression(
                "ConnectionTypeEnum",
                ConnectionTypeParamName);

            method.Parameters.Add(parameterDeclaration);
        }

        /// <summary>
        /// Вычисление ключа для DataLoader внутри контекста запроса
        /// </summary>
        protected string ComposeProcessDataLoaderKey(string dataLoaderCode, string dataLoaderConfigNameCode)
        {
            // Arguments are code text, not values. With quoted inputs it yields
            // `resolverArgs.ProcessDataLoaderKey("key", "config")`, whose result
            // AddLoaderKeyAndConfigName deconstructs into two variables.
            return $"{ResolverArgs}.ProcessDataLoaderKey({dataLoaderCode}, {dataLoaderConfigNameCode})";
        }

        /// <summary>
        /// Добавление стандартных переменных
        /// </summary>
        protected void AddStandardVariables(CodeMemberMethod method, EntityAdapter targetEntity = null, bool  setDbContext = true)
            => AddStandardVariables(st => method.Statements.Add(st), targetEntity, setDbContext);

        /// <summary>
        /// Добавление стандартных переменных
        /// </summary>
        protected void AddStandardVariables(Action<CodeStatement> addStatement, EntityAdapter targetEntity = null, bool setDbContext = true)
        {
            // Запись объекта доступа к данным в переменную
            string queryTypeName = targetEntity == null ? 
                "_Query" :
                "_Query".ConsiderNamespace(Type, targetEntity);

            // queryTypeName is plain "_Query" for the current type, or adjusted through
            // ConsiderNamespace when a target entity is given. The generated `var query =
            // resolverArgs.GetRequiredService<...>()` is what every loader factory lambda below
            // calls into.
            var queryGetRequiredServiceSnippet =
                new CodeSnippetExpression($"{ResolverArgs}.GetRequiredService<{queryTypeName}>()");
            var queryVarDeclar = new CodeVariableDeclarationStatement("var", QueryVarName, queryGetRequiredServiceSnippet);

            addStatement(queryVarDeclar);

            // With setDbContext false, only the query variable is emitted and no SetDb call is
            // generated.
            if (setDbContext)
            {
                // Uses the data-context interface of the current type, or the target entity's
                // interface adjusted for namespace.
                var targetEntityNsExt = targetEntity == null ?
                    Type.DataContextInterface.Name :
                    targetEntity.DataContextInterface.Name.ConsiderNamespace(Type, targetEntity);
                addStatement(new CodeExpressionStatement(new CodeSnippetExpression($"{ResolverArgs}.SetDb<{targetEntityNsExt}>()")));
            }
        }

        /// <summary>
        /// Добавление переменной ConnectionContext
        /// </summary>
        protected CodeVariableDeclarationStatement AddConnectionContextVariable(
            CodeMemberMethod method,
            EntityAdapter linkedEntity)
        {
            // The order-item class name is used both for the element type and for the array type;
            // the filter class supplies the third type argument.
            var linkedEntityTypeNameNsExt = CSNames.OrderItemClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);
            var linkedEntityFilterTypeName = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

            // Создание объекта аргументов
            var objArgsCreateExp = new CodeObjectCreateExpression(
                $"ResolveConnectionContextArgs",
                new CodeSnippetExpression($"typeof({linkedEntityTypeNameNsExt})"),
                new CodeSnippetExpression($"typeof({linkedEntityTypeNameNsExt}[])"),
                new CodeSnippetExpression($"typeof({linkedEntityFilterTypeName})"));

            // The variable name `args` is hard-coded, and the factory snippet below refers to it
            // by that text. Calling this twice on one method would declare `args` and
            // `connectionContext` twice.
            var argsMethodDeclarationStatement = new CodeVariableDeclarationStatement(
                    "var",
                    $"args",
                    objArgsCreateExp);

            method.Statements.Add(argsMethodDeclarationStatement);

            // Создание объекта контекста
            var connectionContextCreateSnippet =
                new CodeSnippetExpression("ResolveConnectionContextFactory.Create(connectionType, resolverArgs, args)");

            var connectionContextDeclStatement =
                new CodeVariableDeclarationStatement("var", ConnectionContextVarName, connectionContextCreateSnippet);

            method.Statements.Add(connectionContextDeclStatement);
            // Returns the declaration so callers can refer to the connectionContext variable.
            return connectionContextDeclStatement;
        }

        /// <summary>
        /// Добавление переменной Owner
        /// </summary>
        protected CodeVariableDeclarationStatement AddGetOwner(CodeMemberMethod method)
        {
            // Casts to the short interface name, so the generated file must have that namespace in
            // scope. GetOwner below uses the full name instead.
            string interfaceName = Type.CSInterfaceName;
            var ownerSnippet = new CodeSnippetExpression($"({interfaceName}){ResolveContext}.Source");
            var ownerDeclStatement = new CodeVariableDeclarationStatement("var", OwnerVarName, ownerSnippet);

            method.Statements.Add(ownerDeclStatement);
            return ownerDeclStatement;
        }
        /// <summary>
        /// Returns only the cast expression text and adds no statement, so it can be inlined
        /// wherever the owner is needed.
        /// </summary>
        protected string GetOwner(EntityBasePropertyInfo propertyInfo)
        {
            return $"({propertyInfo.CSInterfaceFullName}){ResolveContext}.Source";
        }

        /// <summary>
        /// Добавление кода вычисления ключа и имени конфигурации загрузчика
        /// </summary>
        protected void AddLoaderKeyAndConfigName(
                                    CodeMemberMethod method, 
                                    string loaderKeyCode,
                                    string loaderConfigNameCode) 
            => AddLoaderKeyAndConfigName(st => method.Statements.Add(st), loaderKeyCode, loaderConfigNameCode);

        /// <summary>
        /// Добавление кода вычисления ключа и имени конфигурации загрузчика
        /// </summary>
        protected void AddLoaderKeyAndConfigName(
                                    Action<CodeStatement> addStatement,
                                    string loaderKeyCode,
                                    string loaderConfigNameCode)
        {
            // Passing the tuple text as the variable name makes the output a deconstructing
            // declaration, `var (loaderKey, loaderConfigName) = ...`. It declares both names, so
            // it can run only once per generated scope.
            var computeKeyCode = ComposeProcessDataLoaderKey(loaderKeyCode, loaderConfigNameCode);
            addStatement(new CodeVariableDeclarationStatement("var", $"({LoaderKeyVarName}, {LoaderConfigNameVarName})",
                new CodeSnippetExpression(computeKeyCode)));
        }

        /// <summary>
        /// Добавление кода для получения информации о вызове
        /// </summary>
        protected void AddCallInfo(CodeMemberMethod method)
            => AddCallInfo(st => method.Statements.Add(st));

        /// <summary>
        /// Добавление кода для получения информации о вызове
        /// </summary>
        protected void AddCallInfo(Action<CodeStatement> addStatement)
        {
            // Emits a bare `resolverArgs.AddCallInfo()` statement.
            addStatement(new CodeExpressionStatement(new CodeSnippetExpression($"{ResolverArgs}.AddCallInfo()")));
        }


        /// <summary>
        /// Создание простого загрузчика в переменной LoaderVarName
        /// </summary>
        protected void AddSimpleLoader(
                    CodeMemberMethod method, 
                    string queryMethodName,
                    string loaderKey,
                    string loaderConfigName)
        {
            // Key and config name become string literals fixed at generation time; any runtime
            // adjustment happens inside ProcessDataLoaderKey.
            AddLoaderKeyAndConfigName(method, loaderKey.Quote(), loaderConfigName.Quote());

            var paramExpressions = new List<CodeExpression>();
            paramExpressions.Add(new CodeSnippetExpression($"{LoaderKeyVarName}"));
            // The factory ignores its cancellationToken and calls the query method with the
            // BaseContext text.
            paramExpressions.Add(new CodeSnippetExpression($"cancellationToken => {QueryVarName}.{queryMethodName}({BaseContext})"));
            paramExpressions.Add(VariousCodeGenerator.CreateLoaderConfigRuntimeNameArgument(LoaderConfigNameVarName));
            // Produces `var loader = resolverArgs.DLContext.GetOrAddLoader(loaderKey,
            // cancellationToken => query.M(resolverArgs.BaseContext), <config name argument>)`. It
            // needs the `query` variable from AddStandardVariables emitted earlier.
            var loaderMethod = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression(DLContext),
                "GetOrAddLoader",
                paramExpressions.ToArray());
            var loaderVarDeclar = new CodeVariableDeclarationStatement("var", LoaderVarName, loaderMethod);
            method.Statements.Add(loaderVarDeclar);
        }

        /// <summary>
        /// Создание простого загрузчика для всех записей
        /// </summary>
        protected void AddSimpleListLoader(CodeMemberMethod method, TypeWithPropertiesAdapter entity)
        {
            // Method, key and config names all come from the entity. Unlike the batch loaders, no
            // config name is registered on Type here.
            string queryMethodName = CSMethodNames.QueryClassGetEntities(entity);

            string loaderKey = LoaderKeys.GetEntitiesKey(entity);
            string loaderConfigName = LoaderKeys.GetEntitiesConfigName(entity);

            AddSimpleLoader(method, queryMethodName, loaderKey, loaderConfigName);
        }


        /// <summary>
        /// Создание полиморфного загрузчика по PK
        /// </summary>
        protected void AddBatchLoaderByPK(CodeMemberMethod method, BasePKInfo pk, bool loadForLink)
            => AddBatchLoaderByPK(st => method.Statements.Add(st), pk, loadForLink);

        /// <summary>
        /// Создание полиморфного загрузчика по PK
        /// </summary>
        protected void AddBatchLoaderByPK(Action<CodeStatement> addStatement, BasePKInfo pk, bool loadForLink)
        {
            var paramExpressions = new List<CodeExpression>();
            string dataLoaderMethod = CSMethodNames.QueryClassGetEntitiesByPKs(pk);

            // With loadForLink, the current type is passed as extra context to the key and
            // config-name builders; otherwise null is passed. Only Item2 of each returned pair is
            // used.
            TypeWithPropertiesAdapter additionalContext = loadForLink ? Type : null;
            var loaderKey = LoaderKeys.GetEntitiesByPKsKeys(pk, additionalContext).Item2;
            var loaderConfigName = LoaderKeys.GetEntitiesByPKsConfigNames(pk, additionalContext).Item2;

            //  Запись данных в переменные
            AddLoaderKeyAndConfigName(addStatement, loaderKey.Quote(), loaderConfigName.Quote());
            // Registered with true; the HQL loader registers its config name with false.
            Type.RegisterDataLoaderConfigName(loaderConfigName, true);

            paramExpressions.Add(new CodeSnippetExpression($"{LoaderKeyVarName}"));
            paramExpressions.Add(new CodeSnippetExpression($"(pks, cancellationToken) => {QueryVarName}.{dataLoaderMethod}(pks, {BaseContext})"));
            // Third argument is the function from an entity to its key record, either an extension
            // method group or an inline lambda (see GetKeyRecordArgument).
            paramExpressions.Add(GetKeyRecordArgument(pk));
            // The comparer argument is inserted only when the key needs one, so the argument count
            // changes while the config-name argument stays last.
            if (pk.NeedsComparer)
            {
                paramExpressions.Add(new CodeSnippetExpression("new " + CSNames.CSEqualityComparerName(pk) + "()"));
            }
            paramExpressions.Add(VariousCodeGenerator.CreateLoaderConfigRuntimeNameArgument(LoaderConfigNameVarName));
            // Generic arguments are given explicitly: the key record type and the owner's
            // interface name, adjusted for namespace.
            var loaderMethod = new CodeMethodInvokeExpression(
                        new CodeMethodReferenceExpression(
                                        new CodeVariableReferenceExpression(DLContext),
                                        "GetOrAddBatchLoader",
                                        new[] {PrimaryKeyCodeGenerationExtensions.KeyRecordType(pk),
                                               new CodeTypeReference(pk.Owner.CSInterfaceName.ConsiderNamespace(Type, pk.Owner))}),
                        paramExpressions.ToArray());
            var loaderVarDeclar = new CodeVariableDeclarationStatement("var", LoaderVarName, loaderMethod);
            addStatement(loaderVarDeclar);
        }

        /// <summary>
        /// Принудительное получение выражения KeyRecord для PK
        /// </summary>
        protected CodeSnippetExpression GetKeyRecordArgument(BasePKInfo pk)
        {
            // Alternate keys may point at a field owned by a type part, so the converter class
            // comes from that part rather than from pk.Owner.
            if (pk is AltPKInfo altPK)
            {
                // True when every owner PK property name appears in the alternate key. Example:
                // owner PK {Id} with alternate key {Id, Code} gives true and uses
                // GetPrimaryKeyRecord; alternate key {Code} gives false and uses the per-field
                // method named after its first property.
                bool exactPkMatch = pk.Owner.PK.Properties.All(x => pk.Properties.Any(y => y.Name == x.Name));
                var owner = altPK.Field.Owner as TypePartAdapter;

                // The converter class name is DataContextSourceName plus
                // "EntityToKeyRecordExtensions", adjusted for namespace. When the mapping is not
                // actual, the inline lambda is used instead.
                if (_state == null || IsActualMapping(_state, owner.OwnerMapping)) // Совместимость с версией микросервиса младше той что вернёт пекедж 1.2
                {
                    string converterClassName = (owner.DataContextSourceName + "EntityToKeyRecordExtensions")
                                                    .ConsiderNamespace(Type, owner);
                    if (Type.Namespace != owner.Namespace)
                    {
                        // Checks existing imports first, so repeated calls add each namespace only
                        // once.
                        var importExists = CodeNamespace.Imports.OfType<CodeNamespaceImport>().Any(x => x.Namespace == owner.Namespace);
                        if (!importExists) CodeNamespace.Imports.Add(new CodeNamespaceImport(owner.Namespace));
                    }
                    string resultMethodName = exactPkMatch ? "GetPrimaryKeyRecord" : CSNames.GetEntityToPKField(pk.Properties[0].Name);
                    return new CodeSnippetExpression(converterClassName + "." + resultMethodName);
                }
                else
                {
                    // Fallback for outdated mappings: an inline lambda that builds the key record,
                    // with no reference to the extension class.
                    return EnsureEntityToPKFunc(pk);
                }
            }
            else
            {
                // Same choice as above for an ordinary primary key, using the owner entity's
                // mapping and namespace.
                if (_state == null || IsActualMapping(_state, pk.Owner.OwnerMapping)) // Совместимость с версией микросервиса младше той что вернёт пекедж 1.2.0.0
                {
                    string converterClassName = (pk.Owner.DataContextSourceName + "EntityToKeyRecordExtensions")
                                                    .ConsiderNamespace(Type, pk.Owner);
                    if (Type.Namespace != pk.Owner.Namespace)
                    {
                        var importExists = CodeNamespace.Imports.OfType<CodeNamespaceImport>().Any(x => x.Namespace == pk.Owner.Namespace);
                        if (!importExists) CodeNamespace.Imports.Add(new CodeNamespaceImport(pk.Owner.Namespace));
                    }
                    string resultMethodName = "GetPrimaryKeyRecord";
                    return new CodeSnippetExpression(converterClassName + "." + resultMethodName);
                }
                else
                {
                    return EnsureEntityToPKFunc(pk);
                }
            }
        }

        /// <summary>
        /// Создание полиморфного загрузчика по ключу
        /// </summary>
        protected void AddBatchLoaderPolymorph(Action<CodeStatement> addStatement, BasePKInfo pk, 
                                               bool loadForLink, List<EntitySimplePropertyInfo> keyProperties)
        {
            // Names are compared in order, so a key on the PK columns in PK order delegates to the
            // plain PK loader. Key {A, B} against PK {A, B} delegates; {B, A} does not and builds
            // a separate loader.
            if (pk.Properties.Select(p => p.Name).SequenceEqual(keyProperties.Select(p => p.Name)))
            {
                AddBatchLoaderByPK(addStatement, pk, loadForLink);
                return;
            }

            var paramExpressions = new List<CodeExpression>();
            string dataLoaderMethod = CSMethodNames.GetEntitiesByKeyPropertyNames(
                pk.Owner.Name, 
                keyProperties.Select(p => p.Name).ToArray()
            );

            // loadForLink works as in AddBatchLoaderByPK: the current type is added as context
            // only for link loading.
            TypeWithPropertiesAdapter additionalContext = loadForLink ? Type : null;
            // The configuration name comes from the primary key, so loaders for different key sets
            // of one owner share it; the loader key also names the fetch method, so they don't
            // share a loader.
            var loaderKey = LoaderKeys.GetEntitiesByPKsKeys(pk, additionalContext).Item2 + "|" + dataLoaderMethod;
            var loaderConfigName = LoaderKeys.GetEntitiesByPKsConfigNames(pk, additionalContext).Item2;

            //  Запись данных в переменные
            AddLoaderKeyAndConfigName(addStatement, loaderKey.Quote(), loaderConfigName.Quote());
            Type.RegisterDataLoaderConfigName(loaderConfigName, true);

            paramExpressions.Add(new CodeSnippetExpression($"{LoaderKeyVarName}"));
            paramExpressions.Add(new CodeSnippetExpression($"(pks, cancellationToken) => {QueryVarName}.{dataLoaderMethod}(pks, {BaseContext})"));

            // A separate generator for the owner entity shares this namespace and state.
            // EnsureClass makes its class exist, and EnsureEntityToKeyFunc returns the converter
            // field for these key properties. The snippet names ClassName.FieldName without a
            // namespace, which works because that class lives in the same CodeNamespace.
            EntityByPKResolverCodeGenerator entityToKeyConverter = new EntityByPKResolverCodeGenerator(CodeNamespace, (EntityAdapter)pk.Owner, _state);
            entityToKeyConverter.EnsureClass();
            var extensionField = entityToKeyConverter.EnsureEntityToKeyFunc(keyProperties);
            var entityToKeySnippet = new CodeSnippetExpression($"{entityToKeyConverter.ClassName}.{extensionField.Name}");
            paramExpressions.Add(entityToKeySnippet);

            paramExpressions.Add(VariousCodeGenerator.CreateLoaderConfigRuntimeNameArgument(LoaderConfigNameVarName));
            // Unlike AddBatchLoaderByPK, there are no explicit generic arguments and no comparer
            // argument here.
            var loaderMethod = new CodeMethodInvokeExpression(
                        new CodeVariableReferenceExpression(DLContext),
                        "GetOrAddBatchLoader",
                        paramExpressions.ToArray());
            var loaderVarDeclar = new CodeVariableDeclarationStatement("var", LoaderVarName, loaderMethod);
            addStatement(loaderVarDeclar);
        }

        /// <summary>
        /// Создание загрузчика по HQL запросу
        /// </summary>
        protected void AddBatchLoaderForHqlQuery(CodeMemberMethod method, EntityHqlQueryInfo propertyInfo, TypeWithPropertiesAdapter owner)
        {
            var paramExpressions = new List<CodeExpression>();
            string dataLoaderMethod = CSMethodNames.LinkedHqlQueryEntities(propertyInfo, owner);

            // The single config name is quoted and used as both the loader key and the config
            // name.
            var loaderConfigName = LoaderKeys.GetOneToOneHqlQueryConfigName(propertyInfo, owner);

            //  Запись данных в переменные
            AddLoaderKeyAndConfigName(method, loaderConfigName.Quote(), loaderConfigName.Quote());

            // Registered with false, unlike the primary-key loaders, which pass true.
            Type.RegisterDataLoaderConfigName(loaderConfigName, false);

            paramExpressions.Add(new CodeSnippetExpression($"{LoaderKeyVarName}"));
            // This factory lambda takes only the keys, with no cancellationToken parameter, unlike
            // the other batch loader factories.
            paramExpressions.Add(new CodeSnippetExpression($"pks => {QueryVarName}.{dataLoaderMethod}(pks, {BaseContext})"));
            // Generic arguments: the owner PK's key record type, and the linked entity's short
            // interface name, which is not adjusted for namespace.
            var loaderMethod = new CodeMethodInvokeExpression(
                new CodeMethodReferenceExpression(
                    new CodeVariableReferenceExpression(DLContext), 
                    "GetOrAddBatchLoader",
                    new [] 
                        {   PrimaryKeyCodeGenerationExtensions.KeyRecordType(owner.PK),
                            new CodeTypeReference(propertyInfo.LinkedEntity.CSInterfaceName) }),
                paramExpressions.ToArray());
            var loaderVarDeclar = new CodeVariableDeclarationStatement("var", LoaderVarName, loaderMethod);
            method.Statements.Add(loaderVarDeclar);
        }

        /// <summary>
        /// Создание класса с реализацией для функции
        /// </summary>
        public void EnsureClass()
        {
            // Looks for a class with this name already in the namespace, so several generators
            // with the same ClassName share one declaration. When one is found, it is reused and
            // ProcessResolverType is not run again.
            string className = ClassName;
            var type = CodeNamespace.Types.Cast<CodeTypeDeclaration>()
                .FirstOrDefault(t => t.IsClass && t.Name == className);
            if (type == null)
            {
                AddClass();
            }
            else
            {
                ResultType = type;
            }
        }
    }
}
