/*
 * Generates, through CodeDOM, a public partial class named `_Query` that derives from BaseQuery,
 * and fills it with GraphQL resolver methods whose bodies are mostly C# snippet strings.
 * EnsureClass must run first: it finds or creates the class and stores it in ResultType, and every
 * Add/Ensure method then appends one method to that shared declaration. Each builder calls
 * GetOrAddField so that the data-context field it writes into the snippet text is declared. Many
 * generated methods call one another only by the names CSMethodNames produces. For example, the
 * lookup and connection methods call the IQueryable methods built by
 * AddGetLinkedEntitiesByParentPKsMethod, AddGetLinkedEntitiesByParentPkQueryable and
 * AddGetSelectManyEntitiesByFk, so those naming calls must stay consistent.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Briraria.Platform.CodeGeneration.Common;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.CodeGeneration.Properties;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
	public class QueryCodeGenerator
	{
		/// <summary>
		/// Every generated constructor and method gets this value, so all members of `_Query` are
		/// public.
		/// </summary>
		private readonly static MemberAttributes _methodAttributes = MemberAttributes.Public;

		/// <summary>
		/// Name of the field that the generated constructor assigns from its first data-context
		/// argument. It is written as plain text, so it must match a member reachable from
		/// `_Query`.
		/// </summary>
		private const string _dbContextField = "DbContext";

		/// <summary>
		/// Namespace the class is looked up in and added to. Its Name also decides whether type
		/// names are written short or fully qualified in GetParameter and GetOrAddField.
		/// </summary>
		public CodeNamespace CodeNamespace { get; set; }

		/// <summary>
		/// The `_Query` declaration that every Add/Ensure method appends to. It stays null until
		/// EnsureClass has run, so calling a builder before that throws NullReferenceException.
		/// </summary>
		public CodeTypeDeclaration ResultType { get; set; }

		public QueryCodeGenerator(CodeNamespace codeNamespace)
		{
			CodeNamespace = codeNamespace;
		}

		/// <summary>
		/// Builds the class from scratch: declaration, base type, a constructor that stores the
		/// service provider, one field per data-context interface, and finally the assignment of
		/// the first interface's constructor argument to the DbContext field.
		/// </summary>
		private void CreateClass(IEnumerable<CSTypeInfo> iDataContextInterfaces)
		{
			// The name `_Query` must match the lookup in EnsureClass, or every call would add
			// another class.
			var result = new CodeTypeDeclaration("_Query")
			{
				IsClass = true,
				IsPartial = true,
				TypeAttributes = TypeAttributes.Public,
			};

			// Added as a plain string reference, so BaseQuery must resolve through the usings of
			// the generated file.
			result.BaseTypes.Add(new CodeTypeReference("BaseQuery"));

			// ResultType is set before the fields are added because GetOrAddField and GetParameter
			// work on this declaration.
			ResultType = result;
			CodeNamespace.Types.Add(result);

			var constructor = new CodeConstructor();
			result.Members.Add(constructor);
			constructor.Attributes = _methodAttributes;

			constructor.Parameters.Add(
				new CodeParameterDeclarationExpression("IServiceProvider", "serviceProvider"));

			// Uses nameof on BaseQuery so that the generated `this.ServiceProvider =
			// serviceProvider;` follows a rename of the base member.
			var assignServiceProviderExpression = new CodeFieldReferenceExpression(
				new CodeThisReferenceExpression(), nameof(BaseQuery.ServiceProvider));

			var argumentServiceProviderRef = new CodeArgumentReferenceExpression("serviceProvider");

			constructor.Statements.Add(
				new CodeAssignStatement(
					assignServiceProviderExpression,
					argumentServiceProviderRef));

			// This must run before GetParameter below, which searches the constructor's parameters
			// for one whose type name equals the first interface's name.
			AddIDataContextFields(result, iDataContextInterfaces);

			// iDataContextInterfaces.First() throws InvalidOperationException on an empty
			// sequence. The First inside GetParameter also throws when no constructor parameter
			// has a matching type name.
			var argIDataContext = new CodeArgumentReferenceExpression(
				GetParameter(result, iDataContextInterfaces.First()).Name);
			var dbContextRef = new CodeFieldReferenceExpression(
				new CodeThisReferenceExpression(), _dbContextField);

			constructor.Statements.Add(
				new CodeAssignStatement(
					dbContextRef,
					argIDataContext));
		}

		/// <summary>
		/// Declares one field per interface through GetOrAddField, so an interface already present,
		/// or listed twice, is not added a second time by this loop.
		/// </summary>
		private void AddIDataContextFields(CodeTypeDeclaration type, IEnumerable<CSTypeInfo> iDataContextInterfaces)
		{
			foreach (var iDataContextInterface in iDataContextInterfaces)
			{
				GetOrAddField(type, iDataContextInterface);
			}
		}

		/// <summary>
		/// Flag test: true when contentType shares at least one bit with ResolversAndOther, and
		/// false for a value with none of those bits set.
		/// </summary>
		public static bool ShouldBeGenerated(GenerationContentType contentType)
		{
			return
				(contentType & GenerationContentType.ResolversAndOther) != 0;
		}

		/// <summary>
		/// Idempotent entry point. A second call finds the class by name and only re-points
		/// ResultType. In that case iDataContextInterfaces is not used and no fields are added.
		/// </summary>
		public CodeTypeDeclaration EnsureClass(IEnumerable<CSTypeInfo> iDataContextInterfaces)
		{
			// Types is a non-generic collection, so Cast is needed. Cast throws if a member other
			// than a CodeTypeDeclaration is present.
			var result =
				CodeNamespace.Types.Cast<CodeTypeDeclaration>()
					.FirstOrDefault(
						t => t.IsClass && t.Name == "_Query");

			if (result is null)
			{
				CreateClass(iDataContextInterfaces);
			}
			else
			{
				ResultType = result;
			}

			return ResultType;
		}

		/// <summary>
		/// Adds the standard parameters that QueryManager method expects.
		/// </summary>
		/// <param name="method">The method to add parameters to</param>
		private void AddMiddlewareParameters(CodeMemberMethod method)
		{
			// Generated bodies refer to the literal name `baseContextData` (in
			// GenerateListAsyncBody and in the HQL argument lookups), so this name and those
			// strings must change together.
			var baseContextData =
				new CodeParameterDeclarationExpression("MiddlewareContextBase", "baseContextData");
			method.Parameters.Add(baseContextData);
		}

		/// <summary>
		/// Produces the argument text for ToListAsync from the base class's ServiceProvider, the
		/// baseContextData parameter and the entity interface name. Callers must therefore also
		/// call AddMiddlewareParameters, or the generated code references an undeclared parameter.
		/// </summary>
		private string GenerateListAsyncBody(string returningEntityInterface)
		{
			return VariousCodeGenerator.GenerateMiddlewareArgs(
				"ServiceProvider", "baseContextData", returningEntityInterface);
		}

		/// <summary>
		/// Finds the constructor parameter for a data-context interface by comparing
		/// CodeTypeReference.BaseType with the interface name as written relative to
		/// CodeNamespace.Name. A short name and a qualified name of the same type therefore do not
		/// match.
		/// </summary>
		private CodeParameterDeclarationExpression GetParameter(CodeTypeDeclaration typeDeclaration, CSTypeInfo csTypeInfo)
		{
			var typeName = csTypeInfo.GetNameConsiderNamespace(CodeNamespace.Name);
			return
				typeDeclaration
					.Members
					.OfType<CodeConstructor>()
					.First()
					.Parameters
					.OfType<CodeParameterDeclarationExpression>()
					.First(f => f.Type.BaseType == typeName);
		}

		/// <summary>
		/// Returns the existing or newly added field for the interface. Callers only use its Name
		/// to splice into snippet text.
		/// </summary>
		private CodeMemberField GetOrAddField(CodeTypeDeclaration typeDeclaration, CSTypeInfo csTypeInfo)
		{
			return typeDeclaration.GetOrAddField(csTypeInfo, CodeNamespace.Name);
		}

		/// <summary>
		/// Generates the plain list resolver for an entity, of the form `await
		/// &lt;field&gt;.&lt;PluralName&gt;.&lt;orderBy&gt;AsNoTracking().ToListAsync(&lt;middleware
		/// args&gt;)`.
		/// </summary>
		public void AddGetEntitiesMethod(EntityAdapter entity)
		{
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetEntities(entity);

			// Registers the data-loader configuration key for this entity at the same time its
			// list method is generated.
			entity.RegisterDataLoaderConfigName(LoaderKeys.GetEntitiesConfigName(entity));

			// CodeDOM has no async modifier, so "async" is put into the return-type text. The C#
			// output then reads `public async Task<IEnumerable<I...>> ...`.
			var returnType = $"async Task<IEnumerable<{entity.CSInterfaceName}>>";

			method.ReturnType = new CodeTypeReference(returnType);

			AddMiddlewareParameters(method);

			// The order-by text is placed directly before "AsNoTracking", so it is either empty or
			// ends with a dot. For example, "OrderBy(x => x.Id)." gives "...Orders.OrderBy(x =>
			// x.Id).AsNoTracking()...".
			var orderBy = VariousCodeGenerator.GenerateOrderByPK(entity);
			var listAsyncBody = GenerateListAsyncBody(entity.CSInterfaceName);

			var fieldName = GetOrAddField(ResultType, entity.DataContextInterface).Name;

			var body = $"await {fieldName}.{entity.PluralName}.{orderBy}AsNoTracking().ToListAsync({listAsyncBody})";

			var returnStatement = new CodeMethodReturnStatement(
				new CodeSnippetExpression(body));

			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Same as the entity overload, but the source is the named HQL query method on the data
		/// context, called with its arguments, and the result type comes from the query's base
		/// entity.
		/// </summary>
		public void AddGetEntitiesMethod(HqlQueryAdapter queryAdapter)
		{
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetEntities(queryAdapter);

			var returnType = $"async Task<IEnumerable<{queryAdapter.BaseEntityAdapter.CSInterfaceName}>>";

			method.ReturnType = new CodeTypeReference(returnType);

			AddMiddlewareParameters(method);

			var orderBy = VariousCodeGenerator.GenerateOrderByPK(queryAdapter.BaseEntityAdapter);
			var listAsyncBody = GenerateListAsyncBody(queryAdapter.BaseEntityAdapter.CSInterfaceName);

			var fieldName = GetOrAddField(ResultType, queryAdapter.DataContextInterface).Name;

			// Each HQL argument is read from baseContextData under the key "<query name>.<argument
			// name>", with ".Value" appended for nullable types. For a query Recent with an
			// argument days, the key is "Recent.days". Arguments stay in the order of
			// queryAdapter.Arguments.
			var arguments = string.Join(", ",
				queryAdapter.Arguments.Select(
					x =>
						$"baseContextData.GetHqlQueryArgument<{x.type.Name}>(\"{queryAdapter.Name}.{x.name}\")" +
						(x.type.IsNullable() ? ".Value" : "")));
			var body = $"await {fieldName}.{queryAdapter.Name}({arguments}).{orderBy}AsNoTracking().ToListAsync({listAsyncBody})";

			var returnStatement = new CodeMethodReturnStatement(
				new CodeSnippetExpression(body));

			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Connection (paging) resolver. It takes the resolve context instead of the middleware
		/// parameter and passes the whole entity set, the context and the data-context field to
		/// QueryManager.GetConnectionAsync.
		/// </summary>
		public void AddGetEntitiesConnectionMethod(EntityAdapter entity)
		{
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetEntitiesConnection(entity);

			var parameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(parameter);

			var entityInterface = entity.CSInterfaceName;
			var returnType = $"async Task<PlatformConnection<{entityInterface}>>";

			method.ReturnType = new CodeTypeReference(returnType);

			var fieldName = GetOrAddField(ResultType, entity.DataContextInterface).Name;

			// The generated call reads `await QueryManager.GetConnectionAsync<IFoo>(<field>.Foos,
			// context, <field>)`. The field is passed twice: once as the set's owner and once as
			// the last argument.
			var body =
				$"await QueryManager.GetConnectionAsync<{entityInterface}>" +
				$"({fieldName}.{entity.PluralName}, {parameter.Name}, {fieldName})";

			var returnStatement = new CodeMethodReturnStatement(
				new CodeSnippetExpression(body));

			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Connection resolver for an HQL query. It reads the arguments from context.BaseContext,
		/// because this method has no baseContextData parameter.
		/// </summary>
		public void AddGetEntitiesConnectionMethod(HqlQueryAdapter queryAdapter)
		{
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetEntitiesConnection(queryAdapter);

			var parameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(parameter);

			var entityInterface = queryAdapter.BaseEntityAdapter.CSInterfaceName;
			var returnType = $"async Task<PlatformConnection<{entityInterface}>>";

			method.ReturnType = new CodeTypeReference(returnType);

			var fieldName = GetOrAddField(ResultType, queryAdapter.DataContextInterface).Name;
			var arguments = string.Join(", ",
				queryAdapter.Arguments.Select(
					x =>
						$"context.BaseContext.GetHqlQueryArgument<{x.type.Name}>(\"{queryAdapter.Name}.{x.name}\")" +
						(x.type.IsNullable() ? ".Value" : "")));
			var body =
				$"await QueryManager.GetConnectionAsync<{entityInterface}>" +
				$"({fieldName}.{queryAdapter.Name}({arguments}), {parameter.Name}, {fieldName})";

			var returnStatement = new CodeMethodReturnStatement(
				new CodeSnippetExpression(body));

			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Generates the resolver that loads entities for a batch of primary-key records. The
		/// method's name depends on the key, so a separate method is made per key.
		/// </summary>
		public void EnsureGetEntitiesByPKsMethod(BasePKInfo usedPK)
		{
			// The cast runs before the early return, so an Owner that is not an EntityAdapter
			// throws InvalidCastException even when nothing would be generated.
			var entity = (EntityAdapter)usedPK.Owner;
			// A key without properties yields no method. The flag stored on the key info makes
			// repeated calls for the same key add the method only once.
			if (usedPK.Properties.Count == 0 || usedPK.HaveGeneratedCSGetEntitiesByPKs) return;
			usedPK.HaveGeneratedCSGetEntitiesByPKs = true;

			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetEntitiesByPKs(usedPK);

			var returnType = $"async Task<IEnumerable<{entity.CSInterfaceName}>>";

			method.ReturnType = new CodeTypeReference(returnType);

			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			AddMiddlewareParameters(method);

			var fieldName = GetOrAddField(ResultType, entity.DataContextInterface).Name;

			// Turns the incoming key records into a queryable through the data context, passing
			// the query parameter name taken from baseContextData. The generated SelectMany below
			// then runs over that queryable.
			var pksAsQueryable = new CodeVariableDeclarationStatement(
				"var", "pksAsQueryable",
				new CodeSnippetExpression($"{fieldName}.AsQueryable({parameter.Name}, baseContextData.GetQueryParameterName())"));
			method.Statements.Add(pksAsQueryable);

			// Builds the C# condition comparing pk (a key record) with entity (cast to the full
			// interface name). It is used inside `Where(entity => ...)` for each pk in the
			// SelectMany.
			var condition = usedPK.GenerateCsPrimaryKeyAndEntityDynamicExpressions("pk", "entity", entity.CSInterfaceFullName);

			var listAsyncBody = GenerateListAsyncBody(entity.CSInterfaceName);
			var body =
				$"await {pksAsQueryable.Name}.SelectMany(pk => {fieldName}.{entity.PluralName}" +
				$".Where(entity => {condition})).AsNoTracking().ToListAsync({listAsyncBody})";

			method.Statements.Add(new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(body)
			});
		}

		/// <summary>
		/// Generates a synchronous IQueryable method. It turns the parent key records into a
		/// queryable and forwards them, along with any HQL arguments, to the method that
		/// AddGetLinkedEntitiesByParentPkQueryable or
		/// AddGetLinkedEntitiesByParentPkQueryable(owner, hqlQueryInfo) creates under the name
		/// QueryClassGetOneToManyEntitiesByPkQueryable. Ordering is optionally applied to the
		/// result.
		/// </summary>
		public void AddGetLinkedEntitiesByParentPKsMethod(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			List<EntitySimplePropertyInfo> linkedEntityFKFields,
			BasePKInfo altPK, bool generateOrderBy = true)
		{
			// An alternative key, when given, replaces the type's own key for both the parameter
			// type and the match.
			var usedPK = altPK ?? type.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);

			// Create method
			var method = new CodeMemberMethod
			{
				Attributes = _methodAttributes,
				Name = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, type)
			};

			ResultType.Members.Add(method);
			method.ReturnType = new CodeTypeReference($"IQueryable<{linkedEntityInterface}>");

			// Create param
			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			// Add valid statements

			if (usedPK.Properties.Count != linkedEntityFKFields.Count)
			{
				throw new BuildSchemaException(
					Resources.FKAndPKDontMatchDetailed.F(
						linkedEntity.Name,
						type.Name));
			}

			// Cast the main DataContext to the Linked DataContext
			// DataContext.Bars
			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;
			var linkedEntityIDataContextTypeName = linkedEntity.DataContextInterface.Name;

			// Produces the data-context expression cast to the linked entity's data-context
			// interface, so that AsQueryable is called on the context that owns the linked entity.
			var casted = CodeGenStringExtensions.GetCasted(fieldName, linkedEntityIDataContextTypeName, type, linkedEntity);

			var pksAsQueryable = new CodeVariableDeclarationStatement(
				"var", "pksAsQueryable",
				new CodeSnippetExpression($"{casted}.AsQueryable({parameter.Name})"));
			method.Statements.Add(pksAsQueryable);

			var hqlArguments = pksAsQueryable.Name;

			// Append hqlQuery transformation
			if (propertyInfo is EntityHqlQueryInfo hqlQueryInfo)
			{
				// Each HQL argument becomes a parameter of this method and is passed on by name,
				// in Arguments order. That order matches the parameters declared by the queryable
				// HQL method, which loops over the same Arguments.
				foreach (var (argumentName, argumentType) in hqlQueryInfo.Arguments)
				{
					var argumentParameter = new CodeParameterDeclarationExpression(argumentType.Name, argumentName);
					method.Parameters.Add(argumentParameter);

					hqlArguments += ", " + argumentName;
				}
			}

			var methodName = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(propertyInfo, type);

			// Here the ordering is appended after the call, so the trailing dot is removed and a
			// leading dot is added. For example, "OrderBy(x => x.Id)." becomes ".OrderBy(x =>
			// x.Id)". It is skipped when generateOrderBy is false or the linked entity has no key.
			var orderBy = generateOrderBy && linkedEntity.HasPK ? $".{VariousCodeGenerator.GenerateOrderByPK(linkedEntity).TrimEnd(new[] {'.'})}" : "";

			// Create return statement
			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression($"{methodName}({hqlArguments}){orderBy}")
			};

			// Add return to method
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Generates the IQueryable that filters the linked entity set to the rows whose
		/// foreign-key fields match any of the given parent key records. It is the target that
		/// AddGetLinkedEntitiesByParentPKsMethod and the batching connection methods call by name.
		/// </summary>
		public void AddGetLinkedEntitiesByParentPkQueryable(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			List<EntitySimplePropertyInfo> linkedEntityFKFields,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? type.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);

			// Create method
			var method = new CodeMemberMethod
			{
				Attributes = _methodAttributes,
				Name = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(propertyInfo, type)
			};

			ResultType.Members.Add(method);
			method.ReturnType = new CodeTypeReference($"IQueryable<{linkedEntityInterface}>");

			// Create param
			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordQueryableType(), "pks");
			method.Parameters.Add(parameter);

			// Add valid statements

			if (usedPK.Properties.Count != linkedEntityFKFields.Count)
			{
				throw new BuildSchemaException(
					Resources.FKAndPKDontMatchDetailed.F(
						linkedEntity.Name,
						type.Name));
			}

			// Cast the main DataContext to the Linked DataContext
			// DataContext.Bars
			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;
			var linkedEntityIDataContextTypeName = linkedEntity.DataContextInterface.Name;

			var casted = CodeGenStringExtensions.GetCasted(fieldName, linkedEntityIDataContextTypeName, type, linkedEntity);

			// The condition pairs the key record pk with the linked entity's foreign-key fields,
			// not with the linked entity's own key.
			var condition = usedPK.GenerateCsPrimaryKeyAndEntityDynamicExpressions(
				linkedEntityFKFields, "pk", "entity", linkedEntity.CSInterfaceFullName, true);

			var body =
				$"{casted}.{linkedEntity.PluralName}.Where(entity => {parameter.Name}.Any({condition}))";

			// For a polymorphic set, rows are further limited to the discriminator values, joined
			// with "||". Values 1 and 2 give `.Where(x => <member> == 1 || <member> == 2)`. The
			// values are inserted as raw text, so they must already be valid C# literals.
			if (propertyInfo is EntitySetInfo {IsPolymorphic: true} set)
			{
				var discriminatorValue = string.Join(" || ",
					set.DiscriminatorValues.Select(v =>
						set.GetFullCastedMemberName(linkedEntity, "x") + " == " + v));
				body += $".Where(x => {discriminatorValue})";
			}

			// Create return statement
			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(body)
			};

			// Add return to method
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Many-to-many variant. It matches the key records against the owner's own set, pairs each
		/// match with its key record through the join-result expression, and then flattens the
		/// owner's navigation property through a second SelectMany.
		/// </summary>
		public void AddGetLinkedEntitiesByPksForManyToManyConnection(
			TypeWithPropertiesAdapter owner,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? owner.PK;

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(owner, linkedEntity);

			// Create method
			var method = new CodeMemberMethod
			{
				Attributes = _methodAttributes,
				Name = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(propertyInfo, owner)
			};

			ResultType.Members.Add(method);
			method.ReturnType = new CodeTypeReference($"IQueryable<{linkedEntityInterface}>");

			// Create param
			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordQueryableType(), "pksQueryable");
			method.Parameters.Add(parameter);

			// Add valid statements

			var condition = usedPK.GenerateCsPrimaryKeyAndEntityDynamicExpressions(
				usedPK.Properties, "pk", "entity", owner.CSInterfaceFullName);

			// Cast the main DataContext to the Linked DataContext
			// DataContext.Bars
			GetOrAddField(ResultType, linkedEntity.DataContextInterface);
			var ownerFieldName = GetOrAddField(ResultType, owner.DataContextInterface).Name;

			// the navigation path for linked
			var ownerExpr = "source.Right." + propertyInfo.Name + ".AsQueryable()";
			if (owner.Name != propertyInfo.Owner.Name)
			{
				ownerExpr = $"(({propertyInfo.Owner.CSInterfaceFullName})source.Right).{propertyInfo.Name}.AsQueryable()";
			}

			var joinResultExpression = usedPK.CreateJoinResultInSelectMany(owner.CSInterfaceName, "keyRecord", "source");

			method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(
				$"{parameter.Name}.SelectMany(pk => {ownerFieldName}.{owner.PluralName}.Where(entity => {condition}), {joinResultExpression} )" +
				$".SelectMany(source => {ownerExpr})")));
		}

		/// <summary>
		/// Generates the async lookup for one-to-many loading. It awaits the named one-to-many
		/// method, materialises the join results, and groups the linked entities (Right) under
		/// their key record (Left).
		/// </summary>
		public void AddGetLinkedEntitiesLookupByOwnerEntitiesPKsMethod(
			TypeWithPropertiesAdapter owner,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? owner.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(owner, linkedEntity);

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesLookupAsync(propertyInfo, owner);

			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("ILookup", usedPK.KeyRecordType(), new CodeTypeReference(linkedEntityInterface)));

			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			AddMiddlewareParameters(method);

			var listAsyncBody = GenerateListAsyncBody(linkedEntityInterface);

			var methodName = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, owner);

			// A generic method-group reference passed as the first ToListAsync argument. GetCode
			// renders it with its three type arguments: key record, owner interface and linked
			// interface.
			var expr = new CodeMethodReferenceExpression(
				null, "System.Linq.LinqExtensions.ModifySelectManyWithJoinResult",
				usedPK.KeyRecordType(),
				new CodeTypeReference(owner.CSInterfaceName),
				new CodeTypeReference(linkedEntityInterface));

			var body =
				$"await {methodName}({parameter.Name}).AsNoTracking().ToListAsync({expr.GetCode()}, {listAsyncBody})";

			var stmLinkedEntities = new CodeVariableDeclarationStatement(
				"var", "linkedEntities",
				new CodeSnippetExpression(body));
			method.Statements.Add(stmLinkedEntities);

			// Keys that have no linked rows are simply absent from the lookup. Indexing an ILookup
			// with such a key gives an empty sequence.
			var linkedEntitiesToLookup = $"{stmLinkedEntities.Name}.ToLookup(join => join.Left, join => join.Right)";

			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(linkedEntitiesToLookup)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Generates a batched connection resolver returning a dictionary from owner key record to
		/// a page of linked entities. The key always comes from the owner's own key.
		/// </summary>
		public void AddGetLinkedEntitiesByOwnerPksDictionaryPKMethod(
			TypeWithPropertiesAdapter owner,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			BasePKInfo altPK)
		{
			var usedPK = owner.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var ownerInterface = owner.CSInterfaceName;

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesConnectionDictionary(propertyInfo, owner);

			var contextParameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(contextParameter);
			var pksParameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(pksParameter);
			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(owner, linkedEntity);
			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("IDictionary", usedPK.KeyRecordType(), new CodeTypeReference($"PlatformConnection<{linkedEntityInterface}>")));

			var linkedEntityFieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;

			// The pks are made queryable on the linked entity's data context and passed to the
			// named by-key queryable method. The original pks, the context and the field are also
			// passed so BatchingQueryManager can build one connection per key.
			var variableStatement = new CodeVariableDeclarationStatement("var", "pksAsQueryable",
				new CodeSnippetExpression($"{linkedEntityFieldName}.AsQueryable({pksParameter.Name})"));
			method.Statements.Add(variableStatement);

			var methodGetLinkedEntitiesByPksName = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(propertyInfo, owner);
			var arguments = new CodeExpression[]
			{
				new CodeSnippetExpression($"{methodGetLinkedEntitiesByPksName}({variableStatement.Name})"),
				new CodeSnippetExpression(pksParameter.Name),
				new CodeSnippetExpression(contextParameter.Name),
				new CodeSnippetExpression(linkedEntityFieldName),
			};

			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeMethodInvokeExpression(
					new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("await BatchingQueryManager"), nameof(BatchingQueryManager.GetConnectionAsync),
						usedPK.KeyRecordType(), new CodeTypeReference(ownerInterface), new CodeTypeReference(linkedEntityInterface)),
					arguments)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Lookup variant for linked entities reached through foreign keys. The materialised
		/// entities are grouped by a key record built from their own foreign-key fields, so each
		/// one lands under the parent key it refers to.
		/// </summary>
		public void AddGetLinkedEntitiesLookupByParentPKsMethod(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			List<EntitySimplePropertyInfo> linkedEntityFKFields,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? type.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesLookupAsync(propertyInfo, type);

			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("ILookup", usedPK.KeyRecordType(), new CodeTypeReference(linkedEntityInterface)));

			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			AddMiddlewareParameters(method);

			// This check runs after the method and its parameters were added to ResultType, and
			// before any statements are added.
			if (usedPK.Properties.Count != linkedEntityFKFields.Count)
			{
				throw new BuildSchemaException(
					Resources.FKAndPKDontMatchDetailed.F(
						linkedEntity.Name,
						type.Name));
			}

			var methodName = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, type);

			var listAsyncBody = GenerateListAsyncBody(linkedEntityInterface);

			var body =
				$"await {methodName}({parameter.Name}).AsNoTracking().ToListAsync({listAsyncBody})";

			var stmLinkedEntities = new CodeVariableDeclarationStatement(
				"var", "linkedEntities",
				new CodeSnippetExpression(body));
			method.Statements.Add(stmLinkedEntities);

			// CreateKeyRecord builds the key from the linked entity's FK fields on the variable l.
			// These fields must correspond to the parent key's properties, which is why the counts
			// were checked above.
			var linkedEntitiesToLookup =
				stmLinkedEntities.Name + ".ToLookup(l => " +
				usedPK.CreateKeyRecord("l", linkedEntityFKFields, linkedEntity.CSInterfaceFullName).GetCode()  + ")";

			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(linkedEntitiesToLookup)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// HQL overload of the lookup. It always uses the type's own key, loads join results
		/// through the named one-to-many method with HQL arguments read from baseContextData, and
		/// groups Right by Left.
		/// </summary>
		public void AddGetLinkedEntitiesLookupByParentPKsMethod(
			TypeWithPropertiesAdapter type,
			EntityHqlQueryInfo propertyInfo)
		{
			var usedPK = type.PK;

			var linkedEntity = propertyInfo.LinkedEntity;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesLookupAsync(propertyInfo, type);

			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("ILookup", usedPK.KeyRecordType(), new CodeTypeReference(linkedEntityInterface)));

			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			AddMiddlewareParameters(method);

			var methodName = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, type);

			var listAsyncBody = GenerateListAsyncBody(linkedEntityInterface);

			var joinResultLambda = new CodeMethodReferenceExpression(
				null, "System.Linq.LinqExtensions.ModifySelectManyWithJoinResult",
				usedPK.KeyRecordType(),
				new CodeTypeReference(type.CSInterfaceName),
				new CodeTypeReference(linkedEntity.CSInterfaceName));

			// Appends each HQL argument lookup after the pks parameter name, in Arguments order.
			// This matches the parameter order of the generated HQL queryable method.
			var arguments = AppendCustomArgumentsFromContext(parameter.Name, "baseContextData", propertyInfo);
			var body =
				$"await {methodName}({arguments}).AsNoTracking().ToListAsync({joinResultLambda.GetCode()}, {listAsyncBody})";

			var stmLinkedEntities = new CodeVariableDeclarationStatement(
				"var", "linkedEntities",
				new CodeSnippetExpression(body));
			method.Statements.Add(stmLinkedEntities);

			var linkedEntitiesToLookup = stmLinkedEntities.Name + ".ToLookup(join => join.Left, join => join.Right)";

			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(linkedEntitiesToLookup)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Single-parent connection resolver. The one key record is wrapped in a one-element array
		/// so the batch-oriented one-to-many method can be reused.
		/// </summary>
		public void AddGetLinkedEntitiesConnectionByParentPKMethod(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? type.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var pkParameterType = usedPK.KeyRecordType();

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesConnection(propertyInfo, type);

			var contextParameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(contextParameter);

			var parameter = new CodeParameterDeclarationExpression(pkParameterType, "pk");
			method.Parameters.Add(parameter);

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);
			method.ReturnType = new CodeTypeReference($"async Task<PlatformConnection<{linkedEntityInterface}>>");

			var methodName = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, type);

			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;

			// The doubled braces are escapes in the interpolated string. The output is `...(new[]
			// { pk }), context, <field>)`.
			var body =
				$"await QueryManager.GetConnectionAsync<{linkedEntityInterface}>" +
				$"({methodName}(new[] {{ {parameter.Name} }}), {contextParameter.Name}, {fieldName})";

			var returnStatement = new CodeMethodReturnStatement(
				new CodeSnippetExpression(body));

			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Generates the IQueryable that, for each key record, selects the linked entities whose FK
		/// fields match it. The batching connection method passes this as the selection source by
		/// its QuerySelectManyByPKs name.
		/// </summary>
		public void AddGetSelectManyEntitiesByFk(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			List<EntitySimplePropertyInfo> linkedEntityFkFields,
			BasePKInfo altPk)
		{
			var usedPk = altPk ?? type.PK;

			// No PK, no method
			if (usedPk.Properties.Count == 0)
			{
				return;
			}

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);

			// Create method
			var method = new CodeMemberMethod
			{
				Attributes = _methodAttributes,
				Name = CSMethodNames.QuerySelectManyByPKs(propertyInfo, type),
			};

			ResultType.Members.Add(method);
			method.ReturnType = new CodeTypeReference($"IQueryable<{linkedEntityInterface}>");

			// Create param
			var parameter = new CodeParameterDeclarationExpression(usedPk.KeyRecordQueryableType(), "pksQueryable");
			method.Parameters.Add(parameter);

			// Add valid statements

			// Cast the main DataContext to the Linked DataContext
			// DataContext.Bars
			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;
			var linkedEntityIDataContextTypeName = linkedEntity.DataContextInterface.Name;

			var casted = CodeGenStringExtensions.GetCasted(fieldName, linkedEntityIDataContextTypeName, type, linkedEntity);

			var condition = usedPk.GenerateCsPrimaryKeyAndEntityDynamicExpressions(
				linkedEntityFkFields, "pk", "entity", linkedEntity.CSInterfaceFullName);

			// Stays empty for non-polymorphic properties. Otherwise it holds a complete
			// `.Where(...)` clause that is inserted inside the SelectMany lambda, after the FK
			// filter.
			var discriminatorValue = "";
			if (propertyInfo is EntitySetInfo {IsPolymorphic: true} set)
			{
				discriminatorValue = string.Join(" || ",
					set.DiscriminatorValues.Select(v =>
						set.GetFullCastedMemberName(linkedEntity, "x") + " == " + v));
				discriminatorValue = ".Where(x => " + discriminatorValue + ")";
			}

			var body =
				$"{parameter.Name}.SelectMany(pk => {casted}.{linkedEntity.PluralName}" +
				$".Where(entity => {condition}){discriminatorValue})";

			// Create return statement
			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeSnippetExpression(body)
			};

			// Add return to method
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// HQL variant of the by-key queryable. It finds the owner rows for the key records and
		/// evaluates the HQL text against each owner, with that text rewritten to refer to the
		/// joined owner (source.Right) instead of `this`.
		/// </summary>
		public void AddGetLinkedEntitiesByParentPkQueryable(
			TypeWithPropertiesAdapter owner,
			EntityHqlQueryInfo hqlQueryInfo)
		{
			var linkedEntity = hqlQueryInfo.LinkedEntity;
			var usedPK = owner.PK;

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(owner, linkedEntity);

			// Create method
			var method = new CodeMemberMethod
			{
				Attributes = _methodAttributes,
				Name = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(hqlQueryInfo, owner)
			};

			ResultType.Members.Add(method);
			method.ReturnType = new CodeTypeReference($"IQueryable<{linkedEntityInterface}>");

			// Create param
			var parameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordQueryableType(), "pksQueryable");
			method.Parameters.Add(parameter);

			// Add valid statements

			// Add hqlQuery parameters
			foreach (var (name, type) in hqlQueryInfo.Arguments)
			{
				var parameterOfHqlFunction = new CodeParameterDeclarationExpression(type.Name, name);
				method.Parameters.Add(parameterOfHqlFunction);
			}

			var condition = usedPK.GenerateCsPrimaryKeyAndEntityDynamicExpressions(
				usedPK.Properties, "pk", "entity", hqlQueryInfo.Owner.CSInterfaceFullName);

			// Cast the main DataContext to the Linked DataContext
			// DataContext.Bars
			var ownerFieldName = GetOrAddField(ResultType, owner.DataContextInterface).Name;
			var linkedEntityFieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;

			// the navigation path for linked
			var ownerExpr = "source.Right";
			if (owner.Name != hqlQueryInfo.Owner.Name)
			{
				ownerExpr = $"(({hqlQueryInfo.Owner.CSInterfaceFullName}){ownerExpr})";
			}

			// Rewrites owner references in the HQL text. "this.Orders" becomes
			// "source.Right.Orders", and a cast form ending ")this)." becomes "){ownerExpr}).".
			// This is plain substring replacement on the text.
			var ownerText = hqlQueryInfo.Text.Replace("this.", $"{ownerExpr}.").Replace(")this).", $"){ownerExpr}).");


			// Looks for a query parameter whose last dotted type segment is "I" plus the linked
			// entity's mapped context name, that is, a parameter standing for the linked data
			// context.
			var param = hqlQueryInfo.QueryParams.FirstOrDefault(p => p.Type.Split('.').Last() == "I" + linkedEntity.OwnerMapping.context);
			if (param != null)
			{
				// The interface's full name is compared when the parameter type is qualified, and
				// its short name otherwise. The parameter's name is replaced in the text only on
				// an exact match, and every occurrence of that substring is substituted.
				var dcTypeName = param.Type.Split('.').Length > 1
					? linkedEntity.DataContextInterface.FullName
					: linkedEntity.DataContextInterface.Name;

				if (param.Type == dcTypeName)
				{
					ownerText = ownerText.Replace(param.Name, linkedEntityFieldName);
				}
			}

			// Pairs each matched owner row with its key record, so the outer results can later be
			// grouped back to the requesting key.
			var joinResultExpression = usedPK.CreateJoinResultInSelectMany(owner.CSInterfaceName, "keyRecord", "source");

			method.Statements.Add(new CodeMethodReturnStatement(
				new CodeSnippetExpression(
					$"{parameter.Name}.SelectMany(pk => {ownerFieldName}.{owner.PluralName}.Where(entity => {condition}), {joinResultExpression} )" +
					$".SelectMany(source => {ownerText})")));
		}

		/// <summary>
		/// Batched connection resolver for FK-linked entities. BatchingQueryManager gets two
		/// queryables over the same pks (the flattened SelectMany one and the per-key filter), a
		/// selector that builds each entity's key record from its FK fields, the pks, the context
		/// and the data-context field.
		/// </summary>
		public void AddGetLinkedEntitiesBatchingConnectionByParentPKMethod(
			TypeWithPropertiesAdapter type,
			EntityBasePropertyInfo propertyInfo,
			EntityAdapter linkedEntity,
			List<EntitySimplePropertyInfo> linkedEntityFKFields,
			BasePKInfo altPK)
		{
			var usedPK = altPK ?? type.PK;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesConnectionDictionary(propertyInfo, type);

			var contextParameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(contextParameter);
			var pksParameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(pksParameter);
			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);
			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("IDictionary", usedPK.KeyRecordType(), new CodeTypeReference($"PlatformConnection<{linkedEntityInterface}>")));

			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;

			var variableStatement = new CodeVariableDeclarationStatement("var", "pksAsQueryable",
				new CodeSnippetExpression($"{fieldName}.AsQueryable({pksParameter.Name})"));
			method.Statements.Add(variableStatement);
			var methodSelectManyByPksName = CSMethodNames.QuerySelectManyByPKs(propertyInfo, type);
			var methodGetLinkedEntitiesByPksName = CSMethodNames.QueryClassGetOneToManyEntitiesByPkQueryable(propertyInfo, type);
			var arguments = new CodeExpression[]
			{
				new CodeSnippetExpression($"{methodSelectManyByPksName}({variableStatement.Name})"),
				new CodeSnippetExpression($"{methodGetLinkedEntitiesByPksName}({variableStatement.Name})"),
				new CodeSnippetExpression(
					$"entity => {usedPK.CreateKeyRecord("entity", linkedEntityFKFields, linkedEntity.CSInterfaceFullName).GetCode()}"),
				new CodeSnippetExpression(pksParameter.Name),
				new CodeSnippetExpression(contextParameter.Name),
				new CodeSnippetExpression(fieldName),
			};
			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeMethodInvokeExpression(
					new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("await BatchingQueryManager"),
						nameof(BatchingQueryManager.GetConnectionAsync), new CodeTypeReference(linkedEntityInterface), usedPK.KeyRecordType()),
					arguments)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// HQL version of the batched connection. It forwards pksAsQueryable plus the HQL argument
		/// lookups read from context.BaseContext to the named one-to-many method, and always uses
		/// the type's own key.
		/// </summary>
		public void AddGetLinkedEntitiesBatchingConnectionByParentPkMethod(
			TypeWithPropertiesAdapter type,
			EntityHqlQueryInfo propertyInfo)
		{
			var usedPK = type.PK;
			var linkedEntity = propertyInfo.LinkedEntity;

			// No PK, no method
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			var ownerInterface = type.CSInterfaceName;

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.QueryClassGetOneToManyEntitiesConnectionDictionary(propertyInfo, type);

			var contextParameter = new CodeParameterDeclarationExpression("BaseResolveConnectionContext", "context");
			method.Parameters.Add(contextParameter);
			var pksParameter = new CodeParameterDeclarationExpression(usedPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(pksParameter);
			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(type, linkedEntity);
			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("IDictionary", usedPK.KeyRecordType(), new CodeTypeReference($"PlatformConnection<{linkedEntityInterface}>")));

			var fieldName = GetOrAddField(ResultType, linkedEntity.DataContextInterface).Name;

			var variableStatement = new CodeVariableDeclarationStatement("var", "pksAsQueryable",
				new CodeSnippetExpression($"{fieldName}.AsQueryable({pksParameter.Name})"));
			method.Statements.Add(variableStatement);
			var methodGetLinkedEntitiesName = CSMethodNames.QueryClassGetOneToManyEntities(propertyInfo, type);
			var arguments = AppendCustomArgumentsFromContext($"{variableStatement.Name}", "context.BaseContext", propertyInfo);
			var methodArguments = new CodeExpression[]
			{
				new CodeSnippetExpression($"{methodGetLinkedEntitiesName}({arguments})"),
				new CodeSnippetExpression(pksParameter.Name),
				new CodeSnippetExpression(contextParameter.Name),
				new CodeSnippetExpression(fieldName),
			};

			CodeMethodReturnStatement returnStatement;
			returnStatement = new CodeMethodReturnStatement
			{
				Expression = new CodeMethodInvokeExpression(
					new CodeMethodReferenceExpression(new CodeVariableReferenceExpression("await BatchingQueryManager"),
						nameof(BatchingQueryManager.GetConnectionAsync), usedPK.KeyRecordType(), new CodeTypeReference(ownerInterface),
						new CodeTypeReference(linkedEntityInterface)),
					methodArguments)
			};
			method.Statements.Add(returnStatement);
		}

		/// <summary>
		/// Generates a resolver returning a dictionary from owner key record to a single linked
		/// entity. It awaits the HQL one-to-many method for the pks and converts the result with
		/// ToOwnerDictionaryAsync.
		/// </summary>
		public void AddGetLinkedEntitiesForHqlQuerySingle(TypeWithPropertiesAdapter owner, EntityHqlQueryInfo hqlQueryInfo)
		{
			var linkedEntity = hqlQueryInfo.LinkedEntity;
			var methodName = CSMethodNames.QueryClassGetOneToManyEntities(hqlQueryInfo, owner);

			var ownerPK = owner.PK;

			// Create method
			var method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = _methodAttributes;
			method.Name = CSMethodNames.LinkedHqlQueryEntities(hqlQueryInfo, owner);

			var linkedEntityInterface = linkedEntity.CSInterfaceName.ConsiderNamespace(owner, linkedEntity);

			method.ReturnType = new CodeTypeReference("async Task",
				new CodeTypeReference("IDictionary", ownerPK.KeyRecordType(), new CodeTypeReference(linkedEntityInterface)));

			var parameter = new CodeParameterDeclarationExpression(ownerPK.KeyRecordEnumerableType(), "pks");
			method.Parameters.Add(parameter);

			AddMiddlewareParameters(method);
			var listAsyncBody = GenerateListAsyncBody(linkedEntityInterface);

			// The await is emitted as part of the target's text. Member access binds tighter than
			// await, so `await M(pks).ToOwnerDictionaryAsync<...>(args)` awaits the dictionary
			// task, not M's result.
			method.Statements.Add(new CodeMethodReturnStatement(
				new CodeMethodInvokeExpression(
					new CodeMethodReferenceExpression(
						new CodeVariableReferenceExpression($"await {methodName}({parameter.Name})"),
						nameof(LinqExtensions.ToOwnerDictionaryAsync),
						ownerPK.KeyRecordType(), new CodeTypeReference(owner.CSInterfaceName),
						new CodeTypeReference(linkedEntityInterface)),
					new CodeSnippetExpression(listAsyncBody))));
		}

		/// <summary>
		/// For each type that owns a many-to-any link, generates a resolver that loads that type's
		/// entities by the referenced unique property instead of by primary key.
		/// </summary>
		public void AddGetOwnerByUniqueProperty(EntityManyToAnyInfo mtaInfo)
		{
			// to inject the data loaders for more types owning the same type in different properties
			foreach (var group in mtaInfo.LinkedEntitiesInfo.GroupBy(mv => mv.Item1))
			{
				// Only the first entry of each group supplies the property name. An empty or null
				// name skips the group.
				var uniquePropertyName = group.First().Item2.propertyref;
				if (!string.IsNullOrEmpty(uniquePropertyName))
				{
					// First throws InvalidOperationException if no API property carries that name.
					// A matching property that is not a simple property produces no method.
					if (group.Key.ApiPropertiesIncludingBase.First(p => p.Name == uniquePropertyName) is EntitySimplePropertyInfo property)
					{
						var type = group.Key;
						var fields = new List<EntitySimplePropertyInfo> { property };

						// generate query method
						var queryableMethod = CSMethodNames.QueryableByKeyPropertyNames(type.Name, "", uniquePropertyName);
						var method = new CodeMemberMethod();
						method.Name = CSMethodNames.GetEntitiesByKeyPropertyNames(type.Name, uniquePropertyName);

						// Several many-to-any properties can point to the same type and property.
						// The name is set first so that an existing method with the same name is
						// detected and this group is skipped.
						if (ResultType.Members.OfType<CodeMemberMethod>().Any(x => x.Name == method.Name))
						{
							continue;
						}

						ResultType.Members.Add(method);
						method.Attributes = _methodAttributes;

						var returnType = $"async Task<IEnumerable<{type.CSInterfaceName}>>";

						method.ReturnType = new CodeTypeReference(returnType);

						// The key records are built from the single unique property, not from the
						// type's primary key.
						var parameter = new CodeParameterDeclarationExpression(fields.KeyRecordEnumerableType(), "pks");
						method.Parameters.Add(parameter);

						AddMiddlewareParameters(method);

						// Need to call the DataContext itself, not the alias
						var fieldName = GetOrAddField(ResultType, type.DataContextInterface).Name;
						var listAsyncBody = GenerateListAsyncBody(type.CSInterfaceName);

						// Calls the data context's queryable-by-property method by its generated
						// name, so that method must exist on the data-context interface.
						var body =
							$"await {fieldName}.{queryableMethod}({parameter.Name}).AsNoTracking().ToListAsync({listAsyncBody})";

						method.Statements.Add(new CodeMethodReturnStatement
						{
							Expression = new CodeSnippetExpression(body)
						});
					}
				}
			}
		}

		/// <summary>
		/// Appends, for each HQL argument in order, a context lookup keyed "&lt;property
		/// name&gt;.&lt;argument name&gt;", with ".Value" for nullable types. With arguments
		/// "pksAsQueryable", contextPath "baseContextData", property Recent and argument days, the
		/// result is "pksAsQueryable,
		/// baseContextData.GetHqlQueryArgument&lt;T&gt;(\"Recent.days\")". With no arguments the
		/// input is returned unchanged.
		/// </summary>
		private string AppendCustomArgumentsFromContext(string arguments, string contextPath, EntityHqlQueryInfo propertyInfo)
		{
			foreach (var (name, type) in propertyInfo.Arguments)
			{
				// The key is inserted later through string.Format's "{0}" placeholder, while the
				// type name is concatenated into the format text directly.
				var hqlInvocationStatement = contextPath + ".GetHqlQueryArgument<" + type.Name + ">(\"{0}\")" +
				                             (type.IsNullable() ? ".Value" : "");

				arguments += ", " + string.Format(hqlInvocationStatement, $"{propertyInfo.Name}.{name}");
			}

			return arguments;
		}
	}
}
