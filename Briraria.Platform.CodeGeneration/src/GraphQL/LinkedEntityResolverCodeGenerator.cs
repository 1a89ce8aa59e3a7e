/*
 * Generates, through CodeDOM, the resolver methods that load an entity type's linked entities,
 * covering one-to-many lists and connections, many-to-one, many-to-any and one-to-one links. Each
 * public Add method appends one or two CodeMemberMethods to ResultType and fills in their
 * parameters, name and return type. The body is built in one of two ways: one return calling a
 * ResolveLinkedItem or ResolveLinkedItems helper with lambdas passed as code snippets, or a batch
 * loader fetched from DLContext and awaited through LoadAsync. Data-loader config names are
 * registered on Type as methods are built, and generators whose key has no properties emit
 * nothing.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Contracts.Generated.GraphQlCore;
using Briraria.Platform.Metadata;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
	/// <summary>
	/// Members used here but not declared, such as ResultType, Type, OwnerVarName, LoaderVarName,
	/// DLContext and the Add helper methods, come from BaseResolverGenerator or above it.
	/// </summary>
	public class LinkedEntityResolverCodeGenerator : BaseResolverGenerator
	{
		public override string ClassName => CSNames.GetLinkedEntitiesResolversClassName(Type.Name);

		public LinkedEntityResolverCodeGenerator(
			CodeNamespace codeNamespace,
			TypeWithPropertiesAdapter type,
			CodeContext state)
			: base(codeNamespace, type, state)
		{
		}

		/// <summary>
		/// Emits a resolver returning IEnumerable of the linked interface whose whole body is a
		/// single generic call to ResolveLinkedItems; a non-null altPK replaces the owner's primary
		/// key as the grouping key.
		/// </summary>
		private void AddResolveOneToManyEntitiesMethod(EntityBasePropertyInfo propertyInfo, EntityAdapter linkedEntity, AltPKInfo altPK)
		{
			CodeTypeDeclaration resultType = ResultType;
			BasePKInfo usedPK = altPK ?? Type.PK;
			// No key record can be built without key properties, so nothing is added; the
			// connection method below makes the same check.
			if (usedPK.Properties.Count == 0)
			{
				return;
			}

			CodeMemberMethod method = new CodeMemberMethod();
			resultType.Members.Add(method);
			var linkedEntityName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntity(propertyInfo);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType("IEnumerable<" + linkedEntityName + ">"));
			AddParameters(method);

			string resolveHelperName = "ResolveLinkedItems";
			string queryClassNameLinkedEntity = "_Query";

			string queryMethodName = CSMethodNames.QueryClassGetOneToManyEntitiesLookupAsync(propertyInfo, Type);

			// Only keyName reaches the generated call, while keyConfigName is the name registered
			// on Type, so the two must agree.
			var keyName = LoaderKeys.GetOneToManyKey(propertyInfo, Type);
			var keyConfigName = LoaderKeys.GetOneToManyConfigName(propertyInfo, Type);
			Type.RegisterDataLoaderConfigName(keyConfigName, false);
			// A mismatch fails generation with an exception instead of emitting a resolver whose
			// loader key differs from its registered config.
			if (keyName != keyConfigName)
			{
				throw new Exception("Ключи " + keyName + " и " + keyConfigName + " отличаются, - либо это ошибка в методе получения ключей, либо надо " + keyConfigName + " передать ниже.");
			}
			// HQL-query properties and polymorphic sets count as polymorphic; this decides which
			// of the two accessor slots gets the property lambda.
			var isPolymorphic = propertyInfo is EntityHqlQueryInfo || propertyInfo is EntitySetInfo { IsPolymorphic: true };

			// Exactly one slot is filled: for a non-polymorphic property Items on IFoo,
			// ifFkParameter is "owner => ((IFoo)owner).Items" and ifAssociationParameter is
			// "null"; polymorphic properties swap them.
			var ifFkParameter = isPolymorphic ? "null" : "owner => ((" + propertyInfo.CSInterfaceFullName + ")owner)." + propertyInfo.Name;
			var ifAssociationParameter = isPolymorphic ? "owner => ((" + propertyInfo.CSInterfaceFullName + ")owner)." + propertyInfo.Name : "null";

			// The key record is built from a lambda variable named entity, typed as the linked
			// entity's interface, and later emitted as "entity => ...".
			string keyRecordCreator = usedPK.CreateKeyRecord("entity", linkedEntity.CSInterfaceFullName).GetCode();
			string ifParameter = usedPK.GenerateFKHasValue(OwnerVarName, usedPK.Properties, Type.CSInterfaceFullName);
			// An empty has-value expression means there is no guard, so the literal null is passed
			// in that argument position.
			ifParameter = ifParameter.HasValue() ? "owner => " + ifParameter : "null";
			// The order here is the helper's parameter order: resolver args, quoted loader key,
			// query lambda, key-record lambda, guard, FK accessor and association accessor.
			CodeExpression[] resolveLinkedItemsArguments =
				{
						new CodeSnippetExpression(ResolverArgs),
						new CodeSnippetExpression("\"" + keyName + "\""),
						new CodeSnippetExpression("(query, pks, baseContextData) => query." + queryMethodName + "(pks, baseContextData)"),
						new CodeSnippetExpression("entity => " + keyRecordCreator),
						new CodeSnippetExpression(ifParameter),
						new CodeSnippetExpression(ifFkParameter),
						new CodeSnippetExpression(ifAssociationParameter),
				};

			// A null target object emits an unqualified call, so ResolveLinkedItems must be
			// reachable from the generated class.
			CodeMethodReturnStatement methodReturnStatement = new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(
					null,
					resolveHelperName,
					new CodeTypeReference(queryClassNameLinkedEntity),
					new CodeTypeReference(Type.CSInterfaceName),
					usedPK.KeyRecordType(),
					new CodeTypeReference(linkedEntityName)),
				resolveLinkedItemsArguments));

			method.Statements.Add(methodReturnStatement);
		}


		/// <summary>
		/// Emits the connection resolver, which returns a PlatformConnection from a batch loader
		/// instead of calling a helper; it skips generation when the key is empty, just as the list
		/// variant does.
		/// </summary>
		private void AddResolveOneToManyConnectionMethod(EntityBasePropertyInfo propertyInfo, EntityAdapter linkedEntity, AltPKInfo altPK)
		{
			BasePKInfo usedPK = altPK ?? Type.PK;
			if (usedPK.Properties.Count == 0)
			{
				return;
			}
			CodeMemberMethod method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntitiesConnection(propertyInfo);
			var linkedEntityName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType("PlatformConnection<" + linkedEntityName + ">"));
			string methodName = CSMethodNames.QueryClassGetOneToManyEntitiesConnectionDictionary(propertyInfo, Type);
			AddParameters(method);
			AddConnectionTypeParameter(method);
			// Standard variables and the connection context must be declared before the loader
			// lambda below, which uses query and connectionContext by those literal names.
			AddStandardVariables(method, null);
			var connectionContext = AddConnectionContextVariable(method, linkedEntity);

			AddCallInfo(method);
			AddGetOwner(method);

			List<CodeExpression> getLoaderParameters = new List<CodeExpression>();
			// The loader key text joins the query method name with the arguments hash: for method
			// GetX it emits "GetX_" + connectionContext.GetArgumentsHash(), so calls with
			// different paging or filter arguments get separate loaders.
			getLoaderParameters.Add(new CodeVariableReferenceExpression("\"" + methodName + "_\" + " + connectionContext.Name + ".GetArgumentsHash()"));
			// The key record reads the owner variable, which AddGetOwner has already declared in
			// the generated body.
			CodeObjectCreateExpression primaryKey = usedPK.CreateKeyRecord(OwnerVarName, Type.CSInterfaceName);
			getLoaderParameters.Add(new CodeSnippetExpression("(pks) => query." + methodName + "(connectionContext, pks)"));
			CodeMethodInvokeExpression invokeLoader = new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(
					new CodeVariableReferenceExpression(DLContext),
					"GetOrAddBatchLoader",
					usedPK.KeyRecordType(),
					new CodeTypeReference("PlatformConnection<" + linkedEntityName + ">")),
				getLoaderParameters.ToArray());
			// The loader is held in a variable so that the return statement can call LoadAsync on
			// it with the owner's key.
			CodeVariableDeclarationStatement variableLoader = new CodeVariableDeclarationStatement("var", LoaderVarName, invokeLoader);
			method.Statements.Add(variableLoader);
			CodeMethodReturnStatement codeMethodReturnStatement = new CodeMethodReturnStatement(
				new CodeMethodInvokeExpression(
					new CodeSnippetExpression(LoaderVarName),
					nameof(IDataLoader3.LoadAsync),
					primaryKey));
			method.Statements.Add(codeMethodReturnStatement);
		}


		/// <summary>
		/// HQL-query overload of the connection resolver: it always keys by the owner's own PK and
		/// makes no empty-key check.
		/// </summary>
		private void AddResolveOneToManyConnectionMethod(EntityHqlQueryInfo propertyInfo)
		{
			BasePKInfo usedPK = Type.PK;
			EntityAdapter linkedEntity = propertyInfo.LinkedEntity;
			CodeMemberMethod method = new CodeMemberMethod();
			ResultType.Members.Add(method);
			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntitiesConnection(propertyInfo);
			var linkedEntityName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType("PlatformConnection<" + linkedEntityName + ">"));
			var methodName = CSMethodNames.QueryClassGetOneToManyEntitiesConnectionDictionary(propertyInfo, Type);
			AddParameters(method);
			AddConnectionTypeParameter(method);
			AddStandardVariables(method, null);
			var connectionContext = AddConnectionContextVariable(method, linkedEntity);


			// The loader key is stored in its own generated variable, declared before the call
			// info and owner lines, and then referenced when the loader is fetched.
			CodeVariableDeclarationStatement batchLoaderKeyVariable = new CodeVariableDeclarationStatement(
				"var",
				"bathLoaderKeyVariable",
				new CodeSnippetExpression(
					"\"" + methodName + "_\" + " + connectionContext.Name + ".GetArgumentsHash()"));
			method.Statements.Add(batchLoaderKeyVariable);

			AddCallInfo(method);
			AddGetOwner(method);

			List<CodeExpression> getLoaderParameters = new List<CodeExpression>();
			getLoaderParameters.Add(new CodeVariableReferenceExpression(batchLoaderKeyVariable.Name));
			// The batch lambda receives the collected owner keys as sources, passing them and
			// connectionContext to the query method.
			getLoaderParameters.Add(new CodeSnippetExpression(
				"(sources) => query." + methodName + "(connectionContext, sources)"));
			CodeMethodInvokeExpression invokeLoader = new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(
					new CodeVariableReferenceExpression(DLContext),
					"GetOrAddBatchLoader",
					usedPK.KeyRecordType(),
					new CodeTypeReference("PlatformConnection<" + linkedEntityName + ">")),
				getLoaderParameters.ToArray());

			CodeVariableDeclarationStatement loaderVariable = new CodeVariableDeclarationStatement(
				"var",
				LoaderVarName,
				invokeLoader);

			method.Statements.Add(loaderVariable);

			// The owner's key record is created only after the loader variable, right before it is
			// used in the return.
			CodeObjectCreateExpression primaryKey = usedPK.CreateKeyRecord(OwnerVarName, Type.CSInterfaceFullName);

			CodeMethodReturnStatement codeMethodReturnStatement = new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
					new CodeSnippetExpression(LoaderVarName),
					nameof(IDataLoader2.LoadAsync),
					primaryKey));

			method.Statements.Add(codeMethodReturnStatement);
		}

		/// <summary>
		/// Emits "return loader.LoadAsync(key)" with the key built from the owner's FK fields and
		/// guarded by a has-value check that returns null otherwise. A loader variable named
		/// LoaderVarName must already be declared, and addStatement lets the caller put the
		/// statements into a nested block.
		/// </summary>
		private void AddReturnLinked(string fkOwner, List<EntitySimplePropertyInfo> fkProperties, List<EntitySimplePropertyInfo> keyProperties, Action<CodeStatement> addStatement)
		{
			string ifParameter = keyProperties.GenerateFKHasValue(fkOwner, fkProperties, null);
			CodeMethodInvokeExpression loadMethod = new CodeMethodInvokeExpression(
							new CodeVariableReferenceExpression(LoaderVarName),
							nameof(IDataLoader3.LoadAsync),
							keyProperties.CreateKeyRecord(fkOwner, fkProperties, null));


			// Without a has-value expression the load is returned unconditionally.
			if (ifParameter.HasValue())
			{
				var conditionStatement = new CodeConditionStatement
					(
						new CodeSnippetExpression(ifParameter),
						new CodeMethodReturnStatement(loadMethod),
						new CodeMethodReturnStatement(new CodeSnippetExpression("null"))
					);
				addStatement(conditionStatement);
			}
			else
			{
				CodeMethodReturnStatement statement = new CodeMethodReturnStatement(loadMethod);
				addStatement(statement);
			}
		}

		/// <summary>
		/// Shared by the many-to-one and one-to-one generators: the owner's fkFields are mapped
		/// onto the linked entity's used key, and the result is fetched through ResolveLinkedItem.
		/// </summary>
		private void AddResolveLinkedMethod(EntityFKLinkInfo linkInfo, List<EntitySimplePropertyInfo> fkFields)
		{
			CodeTypeDeclaration resultType = ResultType;
			EntityAdapter linkedEntity = linkInfo.LinkedEntity;
			BasePKInfo linkedUsedKey = linkInfo.LinkedEntityUsedKey;
			if (linkedUsedKey.Properties.Count == 0)
			{
				return;
			}
			string linkedEntityName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			CodeMemberMethod method = new CodeMemberMethod();
			resultType.Members.Add(method);
			string resultTypeName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntity(linkInfo);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType(linkedEntityName));
			AddParameters(method);

			string resolveHelperName = "ResolveLinkedItem";
			// Unlike the one-to-many helper call, the query class name here is namespace-adjusted
			// for the linked entity.
			string queryClassNameLinkedEntity = "_Query".ConsiderNamespace(Type, linkInfo.LinkedEntity);

			string queryMethodName = CSMethodNames.QueryClassGetEntitiesByPKs(linkedUsedKey);
			// Item2 of the returned pair is the config name; it is both registered and passed as
			// the quoted loader key.
			string keyConfigName = LoaderKeys.GetEntitiesByPKsKeys(linkedUsedKey, Type).Item2;
			Type.RegisterDataLoaderConfigName(keyConfigName, true);
			string ownerReference = "((" + linkInfo.CSInterfaceFullName + ")owner)";
			// When the link is declared on the owner's own interface no cast is needed, so the
			// plain owner variable is used.
			if (linkInfo.CSInterfaceFullName == Type.CSInterfaceFullName)
			{
				ownerReference = OwnerVarName;
			}
			string fkParameter = "owner => " + ownerReference + "." + linkInfo.Name;
			string ifAssociationParameter = "null";
			string ifParameter = linkedUsedKey.GenerateFKHasValue(OwnerVarName, fkFields, Type.CSInterfaceFullName);
			ifParameter = ifParameter.HasValue() ? "owner => " + ifParameter : "null";
			// This passes eight arguments, one more than the one-to-many call: an extra lambda
			// builds the linked key record from the owner's FK fields.
			CodeExpression[] resolveLinkedItemArguments =
				{
						new CodeSnippetExpression(ResolverArgs),
						new CodeSnippetExpression("\"" + keyConfigName + "\""),
						new CodeSnippetExpression("(query, pks, baseContextData) => query." + queryMethodName + "(pks, baseContextData)"),
						this.GetKeyRecordArgument(linkedUsedKey),
						new CodeSnippetExpression(ifParameter),
						new CodeSnippetExpression("owner => " + linkedUsedKey.CreateKeyRecord(OwnerVarName, fkFields, Type.CSInterfaceFullName).GetCode()),
						new CodeSnippetExpression(fkParameter),
						new CodeSnippetExpression(ifAssociationParameter),
				};

			CodeMethodReturnStatement methodReturnStatement = new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(
					null,
					resolveHelperName,
					new CodeTypeReference(queryClassNameLinkedEntity),
					new CodeTypeReference(Type.CSInterfaceName),
					linkedUsedKey.KeyRecordType(),
					new CodeTypeReference(resultTypeName)),
				resolveLinkedItemArguments));

			method.Statements.Add(methodReturnStatement);
		}



		/// <summary>
		/// The LinkedEntitiesResolvers base is added before the base processing runs on the type.
		/// </summary>
		protected override void ProcessResolverType(CodeTypeDeclaration type)
		{
			type.BaseTypes.Add("LinkedEntitiesResolvers");
			base.ProcessResolverType(type);
		}

		/// <summary>
		/// Both the list resolver and the connection resolver are generated for the property, and
		/// each one separately skips itself when its key is empty.
		/// </summary>
		public void AddGetOneToManyEntitiesResolverMethod(EntityBasePropertyInfo propertyInfo, EntityAdapter linkedEntity, AltPKInfo altPK)
		{
			AddResolveOneToManyEntitiesMethod(propertyInfo, linkedEntity, altPK);
			AddResolveOneToManyConnectionMethod(propertyInfo, linkedEntity, altPK);
		}

		public void AddResolveManyToOneMethod(EntityManyToOneInfo mtoInfo)
		{
			AddResolveLinkedMethod(mtoInfo, mtoInfo.FKProperties);
		}

		/// <summary>
		/// Emits a many-to-any resolver with one if-block per linked entity type, chosen by the
		/// discriminator value, and a final return of null when no block matches.
		/// </summary>
		public void AddResolveManyToAnyMethod(EntityManyToAnyInfo mtaInfo)
		{
			CodeTypeDeclaration resultType = ResultType;
			CodeMemberMethod method = new CodeMemberMethod();
			resultType.Members.Add(method);
			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntity(mtaInfo);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType(null));
			AddParameters(method);
			AddGetOwner(method);
			string ownerVarName = OwnerVarName;
			var fkProperties = mtaInfo.FKProperties;
			var ownerInterfaceName = this.Type.CSInterfaceFullName;
			string ownerDotDiscriminator = mtaInfo.DiscriminatorProperty.CastedObjectDotPropertyName(ownerVarName, false, ownerInterfaceName);
			// Entries are grouped by entity because several discriminator values can map to the
			// same entity, and those values then share one block.
			foreach (IGrouping<EntityAdapter, Tuple<EntityAdapter, HbmMetaValue>> groupedEntry in mtaInfo.LinkedEntitiesInfo.GroupBy((Tuple<EntityAdapter, HbmMetaValue> mv) => mv.Item1))
			{
				EntityAdapter linkedEntity = groupedEntry.Key;
				List<EntitySimplePropertyInfo> key = linkedEntity.PK.Properties;
				// The propertyref of the first entry decides the key for the whole group; an empty
				// value keeps the linked entity's PK.
				string uniquePropertyName = groupedEntry.First().Item2.propertyref;
				if (!string.IsNullOrEmpty(uniquePropertyName))
				{
					// First requires a property with that name; the as-cast gives null for
					// non-simple properties, which leaves the PK as the key.
					var uniquePropertyInfo = groupedEntry.Key.ApiPropertiesIncludingBase.First(p => p.Name == uniquePropertyName) as EntitySimplePropertyInfo;
					if (uniquePropertyInfo != null)
					{
						key = new List<EntitySimplePropertyInfo> { uniquePropertyInfo };
					}
				}

				// With meta values 1 and 2 for one entity, the condition becomes "<discriminator>
				// == 1 || <discriminator> == 2".
				string ifParameter = string.Join(" || ", groupedEntry.Select((Tuple<EntityAdapter, HbmMetaValue> info) => ownerDotDiscriminator + " == " + info.Item2.value));
				List<CodeStatement> trueStatements = new List<CodeStatement>();
				Action<CodeStatement> addStatement = delegate (CodeStatement st)
				{
					trueStatements.Add(st);
				};
				string dbContextTypeName = linkedEntity.DataContextInterface.Name.ConsiderNamespace(Type, linkedEntity);
				// The generated code switches resolverArgs to the linked entity's db context
				// before the call info, variables and loader are declared, so they refer to that
				// context.
				addStatement(new CodeExpressionStatement(new CodeSnippetExpression("resolverArgs.SetDb<" + dbContextTypeName + ">()")));
				AddCallInfo(addStatement);
				this.AddStandardVariables(addStatement, linkedEntity);
				// The polymorphic batch loader is declared inside the block, which provides the
				// LoaderVarName variable that AddReturnLinked returns through.
				AddBatchLoaderPolymorph(addStatement, linkedEntity.PK, true, key);
				AddReturnLinked(ownerVarName, fkProperties, key, addStatement);

				CodeConditionStatement conditionStatement = new CodeConditionStatement(new CodeSnippetExpression(ifParameter), trueStatements.ToArray());
				method.Statements.Add(conditionStatement);
			}

			// This is reached only when no discriminator branch matched.
			method.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
		}

		/// <summary>
		/// A one-to-one link needs key properties on both sides, or else no method is emitted.
		/// </summary>
		public void AddResolveOneToOneMethod(EntityOneToOneInfo otoInfo)
		{
			BasePKInfo usedKey = otoInfo.UsedKey;
			BasePKInfo linkedEntityUsedKey = otoInfo.LinkedEntityUsedKey;
			if (usedKey.Properties.Count == 0 || linkedEntityUsedKey.Properties.Count == 0)
			{
				return;
			}
			AddResolveLinkedMethod(otoInfo, usedKey.Properties);
		}

		/// <summary>
		/// The HQL-query one-to-many path passes no alternate key, so the list resolver uses
		/// Type.PK.
		/// </summary>
		public void AddGetOneToManyEntitiesResolverMethod(EntityHqlQueryInfo propertyInfo)
		{
			AddResolveOneToManyEntitiesMethod(propertyInfo, propertyInfo.LinkedEntity, null);
			AddResolveOneToManyConnectionMethod(propertyInfo);
		}

		/// <summary>
		/// Emits an HQL one-to-one resolver keyed by the owner's own PK rather than by FK fields,
		/// calling ResolveLinkedItem with Type.PK's record type.
		/// </summary>
		public void AddResolveOneToOneMethod(EntityHqlQueryInfo propertyInfo)
		{
			CodeTypeDeclaration resultType = ResultType;
			EntityAdapter linkedEntity = propertyInfo.LinkedEntity;
			string linkedEntityName = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
			CodeMemberMethod method = new CodeMemberMethod();
			resultType.Members.Add(method);

			method.Attributes = ResolveMethodAttributes;
			method.Name = CSMethodNames.ResolveLinkedEntity(propertyInfo);
			method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType(linkedEntityName));
			AddParameters(method);

			string resolveHelperName = "ResolveLinkedItem";
			string queryClassNameLinkedEntity = "_Query";

			string queryMethodName = CSMethodNames.LinkedHqlQueryEntities(propertyInfo, Type);
			string keyConfigName = LoaderKeys.GetOneToOneHqlQueryConfigName(propertyInfo, Type);
			Type.RegisterDataLoaderConfigName(keyConfigName, true);
			string ownerReference = OwnerVarName;

			// The owner is cast to the declaring interface only when the property belongs to a
			// different type than the one being generated.
			if (propertyInfo.Owner.Name != Type.Name)
			{
				ownerReference = "((" + propertyInfo.Owner.CSInterfaceFullName + ")" + ownerReference + ")";
			}
			string ifAssociationParameter = "owner => " + ownerReference + "." + propertyInfo.Name;
			// Unlike the other helpers, this has-value text is passed as is, without an "owner =>"
			// prefix or a null fallback.
			string ifParameter = Type.PK.GeneratePKHasValue(OwnerVarName);
			string fkParameter = "owner => " + Type.PK.CreateKeyRecord(OwnerVarName, Type.CSInterfaceFullName).GetCode();

			// Six arguments: there is no separate key-record lambda, because the FK slot already
			// builds the owner's PK record.
			CodeExpression[] resolveOneToOneLinkedItemArguments =
				{
						new CodeSnippetExpression(ResolverArgs),
						new CodeSnippetExpression("\"" + keyConfigName + "\""),
						new CodeSnippetExpression("(query, pks, baseContextData) => query." + queryMethodName + "(pks, baseContextData)"),
						new CodeSnippetExpression(ifParameter),
						new CodeSnippetExpression(fkParameter),
						new CodeSnippetExpression(ifAssociationParameter),
				};

			CodeMethodReturnStatement methodReturnStatement = new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(
					null,
					resolveHelperName,
					new CodeTypeReference(queryClassNameLinkedEntity),
					new CodeTypeReference(Type.CSInterfaceName),
					Type.PK.KeyRecordType(),
					new CodeTypeReference(linkedEntityName)),
				resolveOneToOneLinkedItemArguments));

			method.Statements.Add(methodReturnStatement);
		}
	}
}
