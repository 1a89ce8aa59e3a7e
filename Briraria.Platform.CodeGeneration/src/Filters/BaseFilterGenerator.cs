/*
 * Emits C# source through CodeDOM for filter types: each static generator adds a public static
 * method to the namespace's lambda-expressions class, and that method returns an expression from
 * an owner to its linked entities, written as snippet text. The instance members add And/Or list
 * properties to ResultType and attach NavigationProperty, Polymorphic and EF owner attributes to
 * generated properties. A Polymorphic attribute names its target method with
 * CSMethodNames.LinkedQueryable, so its arguments must produce the same name as the generator that
 * emitted the method. ResultType is not set by the constructor and must be assigned before
 * AddAndField or AddOrField runs.
 */
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using System.CodeDom;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.Filters
{
    public abstract class BaseFilterGenerator
    {
        /// <summary>
        /// These names appear in generated lambdas. The query bodies below write "link =&gt;" as a literal, so
        /// LinkedVariable must stay "link" for the predicate and the lambda parameter to match.
        /// </summary>
        private const string OwnerVariable = "owner";
        private const string LinkedVariable = "link";
        /// <summary>
        /// Name of the data-context parameter in every generated method; generated bodies read it
        /// back through parameterExpression.Name, so renaming it here stays consistent.
        /// </summary>
        private const string DataContextVariable = "dataContext";

        protected CodeNamespace CodeNamespace { get; set; }
        protected TypeWithPropertiesAdapter Type { get; set; }
        /// <summary>
        /// Public and left null by the constructor; AddAndField and AddOrField dereference it, so a
        /// subclass must assign it before calling either.
        /// </summary>
        public CodeTypeDeclaration ResultType { get; set; }

        protected BaseFilterGenerator(CodeNamespace codeNamespace, TypeWithPropertiesAdapter type)
        {
            CodeNamespace = codeNamespace;
            Type = type;
        }

        /// <summary>
        /// Entity-set case: the generated lambda takes a data context and yields owner =&gt;
        /// dataContext.&lt;Plural&gt;.Where(link =&gt; keyMatch).Where(link =&gt; discriminator
        /// test), where the second Where keeps linked rows whose cast discriminator member equals
        /// any listed value.
        /// </summary>
        protected static void GeneratePolymorphicQueryableExpression(
            EntitySetInfo propertyInfo, CodeNamespace codeNamespace,
            TypeWithPropertiesAdapter ownerAdapterType,
            TypeWithPropertiesAdapter linkedAdapterType)
        {
            var linkedEntity = propertyInfo.LinkedEntity;

            // The set's key column names select which linked-entity properties are matched against
            // the owner's key.
            var keys = propertyInfo.Set.Key.Columns.Select(c => c.name);
            var linkedProperties = linkedEntity.GetPropertiesFor(keys);

            BasePKInfo linkedPk = null;

            // With a property-ref name, the owner side is matched through an alternative key that
            // EnsureAlternativePKFor provides for that property.
            if (propertyInfo.PropertyRefName.HasValue())
            {
                linkedPk = ownerAdapterType.EnsureAlternativePKFor(propertyInfo.PropertyRefName);
            }

            // Falls back to the owner's primary key when no property-ref name is given or no
            // alternative key came back.
            linkedPk ??= ownerAdapterType.PK;

            var codeMemberMethod = new CodeMemberMethod();
            codeNamespace.GetOrAddLambdaExpressionsClass().Members.Add(codeMemberMethod);
            codeMemberMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            codeMemberMethod.ReturnType = new CodeTypeReference(
                $"Expression<Func<{ownerAdapterType.CSInterfaceName}, IEnumerable<{linkedEntity.GetInterfaceName(ownerAdapterType)}>>>");
            codeMemberMethod.Name = CSMethodNames.LinkedQueryable(propertyInfo.Name, linkedAdapterType.Name, ownerAdapterType.Name);
            var parameterExpression = new CodeParameterDeclarationExpression(
                linkedEntity.GetDataContextInterfaceName(ownerAdapterType), DataContextVariable);
            codeMemberMethod.Parameters.Add(parameterExpression);

            var predicate = linkedPk.GenerateCsConditionLinkedByPk(OwnerVariable, LinkedVariable, linkedProperties);

            var body = $"{parameterExpression.Name}.{linkedAdapterType.PluralName}.Where(link => {predicate})";

            // Each discriminator value becomes one equality test, and the tests are OR-ed; values
            // 1 and 2 give "<member> == 1 || <member> == 2".
            var discriminatorConditions =
                propertyInfo.DiscriminatorValues.Select(v => $"{propertyInfo.GetFullCastedMemberName(linkedEntity, LinkedVariable)} == {v}");

            var query = string.Join(" || ", discriminatorConditions);

            body += $".Where(link => {query})";

            codeMemberMethod.Statements.Add(
                new CodeMethodReturnStatement(new CodeSnippetExpression($"owner => {body}")));
        }

        /// <summary>
        /// Many-to-any case: the discriminator lives on the owner, so the generated query keeps all
        /// key-matching linked rows only when the owner's discriminator equals one of the values
        /// mapped to this linked entity.
        /// </summary>
        protected static void GeneratePolymorphicQueryableExpression(EntityManyToAnyInfo manyToAnyInfo,
            EntityAdapter linkedEntity, CodeNamespace codeNamespace, TypeWithPropertiesAdapter ownerAdapterType)
        {
            // At least one LinkedEntitiesInfo entry must carry this entity's name, or First below
            // throws; the property-ref comes from the first match only.
            var linkedEntityInfo = manyToAnyInfo.LinkedEntitiesInfo.Where(l => l.Item1.Name == linkedEntity.Name).ToList();
            var uniquePropertyName = linkedEntityInfo.First().Item2.propertyref;

            // A null or empty property-ref matches on the linked entity's primary key; otherwise
            // on the simple API properties, including base ones, with that name.
            var linkedProperties = string.IsNullOrEmpty(uniquePropertyName)
                ? linkedEntity.PK.Properties
                : linkedEntity.ApiPropertiesIncludingBase.OfType<EntitySimplePropertyInfo>()
                    .Where(p => p.Name == uniquePropertyName).ToList();

            var codeMemberMethod = new CodeMemberMethod();
            codeNamespace.GetOrAddLambdaExpressionsClass().Members.Add(codeMemberMethod);
            codeMemberMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            codeMemberMethod.ReturnType = new CodeTypeReference(
                $"Expression<Func<{ownerAdapterType.CSInterfaceName}, IEnumerable<{linkedEntity.GetInterfaceName(ownerAdapterType)}>>>");
            codeMemberMethod.Name = CSMethodNames.LinkedQueryable(manyToAnyInfo.Name, linkedEntity.Name, ownerAdapterType.Name);
            var parameterExpression = new CodeParameterDeclarationExpression(
                linkedEntity.GetDataContextInterfaceName(ownerAdapterType), DataContextVariable);
            codeMemberMethod.Parameters.Add(parameterExpression);

            // When the discriminator property is declared on a type other than this owner, the
            // owner is cast to that type's full interface name so the FK and discriminator members
            // resolve in the generated code.
            var predicateOwnerVariable = ownerAdapterType == manyToAnyInfo.DiscriminatorProperty.Owner ? OwnerVariable : $"(({manyToAnyInfo.DiscriminatorProperty.Owner.CSInterfaceFullName}){OwnerVariable})";

            // Argument order here is linked properties, linked variable, owner expression, then
            // the many-to-any FK properties, unlike the instance method used for entity sets.
            var predicate = PrimaryKeyCodeGenerationExtensions.GenerateCsConditionLinkedByPk(
                linkedProperties, LinkedVariable, predicateOwnerVariable, manyToAnyInfo.FKProperties);

            var body = $"{parameterExpression.Name}.{linkedEntity.PluralName}.Where(link => {predicate})";

            var discriminatorConditions =
                linkedEntityInfo.Select(m => $"{predicateOwnerVariable}.{manyToAnyInfo.DiscriminatorProperty.Name} == {m.Item2.value}");

            var query = string.Join(" || ", discriminatorConditions);

            // The discard parameter fits because the condition reads only the owner, never the
            // linked row.
            body += $".Where(_ => {query})";

            codeMemberMethod.Statements.Add(
                new CodeMethodReturnStatement(new CodeSnippetExpression($"owner => {body}")));
        }

        /// <summary>
        /// HQL case: the query text itself becomes the lambda body after rewriting; owner, when
        /// given, replaces hqlQueryInfo.Owner for the return type, data-context type and method
        /// name, while the lambda parameter still comes from the query's own owner.
        /// </summary>
        protected static void GeneratePolymorphicQueryableExpression(EntityHqlQueryInfo hqlQueryInfo, CodeNamespace codeNamespace, IHasApiProperties owner = null)
        {
            var linkedEntity = hqlQueryInfo.LinkedEntity;
            IHasApiProperties ownerAdapterType = owner ?? hqlQueryInfo.Owner;

            var codeMemberMethod = new CodeMemberMethod();
            codeNamespace.GetOrAddLambdaExpressionsClass().Members.Add(codeMemberMethod);
            codeMemberMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            codeMemberMethod.ReturnType = new CodeTypeReference(
                $"Expression<Func<{ownerAdapterType.CSInterfaceName}, IEnumerable<{linkedEntity.GetInterfaceName(ownerAdapterType)}>>>");
            // The linked-type slot is empty here, so the method name depends only on the query
            // name and the owner name.
            codeMemberMethod.Name = CSMethodNames.LinkedQueryable(hqlQueryInfo.Name, "", ownerAdapterType.Name);
            var parameterExpression = new CodeParameterDeclarationExpression(
                linkedEntity.GetDataContextInterfaceName(ownerAdapterType), DataContextVariable);
            codeMemberMethod.Parameters.Add(parameterExpression);

            // Each query argument becomes an extra generated parameter after dataContext, in the
            // order Arguments yields them.
            foreach (var (name, type) in hqlQueryInfo.Arguments)
            {
                codeMemberMethod.Parameters.Add(new CodeParameterDeclarationExpression(type.Name, name));
            }

            var ownerParameterName = hqlQueryInfo.Owner.Name.ToFirstLetterLowerCase();
            // The cast applies only when generating for a different owner and the query's owner is
            // an ExtensionAdapter, so extension members stay reachable.
            var ownerReference = ownerAdapterType.Name != hqlQueryInfo.Owner.Name && hqlQueryInfo.Owner is ExtensionAdapter ? $"(({hqlQueryInfo.Owner.CSInterfaceFullName}){ownerParameterName})" : ownerParameterName;

            // The two replacements do not overlap: "this.Items" becomes "<param>.Items", and
            // "((IX)this).Y" becomes "((IX)<param>).Y", because in the cast form "this" is
            // followed by ")" rather than ".".
            var body = hqlQueryInfo.Text
                .Replace("this.", ownerReference + ".")
                .Replace(")this).", ")" + ownerReference + ").");

            // Picks the query parameter whose type's last dotted segment is "I" plus the owner
            // mapping's context name, so "A.B.IShop" and "IShop" both match a context named
            // "Shop".
            var queryParam = hqlQueryInfo.QueryParams.FirstOrDefault(p => p.Type.Split('.').Last() == "I" + linkedEntity.OwnerMapping.context);
            if (queryParam != null)
            {
                // A qualified parameter type is compared with the full interface name and an
                // unqualified one with the short name; only an exact match renames the parameter
                // to dataContext, and string.Replace rewrites every occurrence of that text in the
                // body.
                var dataContextInterfaceName = queryParam.Type.Split('.').Length > 1
                    ? linkedEntity.DataContextInterface.FullName
                    : linkedEntity.DataContextInterface.Name;
                if (queryParam.Type == dataContextInterfaceName)
                {
                    body = body.Replace(queryParam.Name, parameterExpression.Name);
                }
            }

            codeMemberMethod.Statements.Add(
                new CodeMethodReturnStatement(new CodeSnippetExpression($"{ownerParameterName} => {body}"))
            );
        }

        protected void AddAndField()
        {
            var fieldType = new CodeTypeReference($"List<{ResultType.Name}>");
            // The property's element type is the filter type itself, so a filter can hold a list
            // of filters of its own kind.
            ResultType.AddSimpleProperty(fieldType, "And");
        }

        protected void AddOrField()
        {
            var fieldType = new CodeTypeReference($"List<{ResultType.Name}>");
            ResultType.AddSimpleProperty(fieldType, "Or");
        }

        protected void AddPropertyOwnerAttribute(CodeMemberProperty codeProperty, EntityBasePropertyInfo propertyInfo)
        {
            codeProperty.AddEFPropertyOwnerAttribute(propertyInfo, Type);
        }

        protected void AddNavigationAttribute(CodeMemberProperty codeProperty,
            ITypeWithPropertiesAdapter linkedType)
        {
            var navigationAttribute = new CodeAttributeDeclaration(
                new CodeTypeReference("NavigationProperty"));

            // ConsiderNamespace adjusts the interface name against this generator's Type, so the
            // typeof resolves from the namespace being generated.
            navigationAttribute.Arguments.Add(
                new CodeAttributeArgument(new CodeSnippetExpression($"typeof({linkedType.CSInterfaceName.ConsiderNamespace(Type, linkedType)})")));

            codeProperty.CustomAttributes.Add(navigationAttribute);
        }

        protected void AddPolymorphicAttribute(CodeMemberProperty codeProperty, TypeWithPropertiesAdapter linkedType)
        {
            // Supplies the property's own name, so the resulting method name is built from that
            // property name, the linked type name and this type's name.
            AddPolymorphicAttribute(codeProperty, Type.Name, linkedType.Name, codeProperty.Name);
        }

        protected void AddPolymorphicAttribute(CodeMemberProperty codeProperty, EntityHqlQueryInfo entityHqlQueryInfo)
        {
            // No property name is passed, so the attribute builds its method name from an empty
            // property name, the query name as the linked part, and this type's name.
            AddPolymorphicAttribute(codeProperty, Type.Name, entityHqlQueryInfo.Name, null);
        }

        /// <summary>
        /// Generates a predicate factory: given a data context and key records, it returns entity
        /// =&gt; the queryable of keys contains a record whose key fields equal the entity's.
        /// </summary>
        protected void AddLambdaExpressionByPrimaryKeys()
        {
            var pk = Type.PK;
            var codeMemberMethod = new CodeMemberMethod();
            CodeNamespace.GetOrAddLambdaExpressionsClass().Members.Add(codeMemberMethod);
            codeMemberMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            codeMemberMethod.ReturnType = new CodeTypeReference($"Expression<Func<{Type.CSInterfaceName}, bool>>");
            codeMemberMethod.Name = CSMethodNames.LambdaExpressionByPrimaryKeys(Type);
            var parameterExpression = new CodeParameterDeclarationExpression(
                Type.DataContextInterface.Name, DataContextVariable);
            codeMemberMethod.Parameters.Add(parameterExpression);

            var keyRecordsParameter = new CodeParameterDeclarationExpression(pk.KeyRecordEnumerableType(), "keyRecords");
            codeMemberMethod.Parameters.Add(keyRecordsParameter);

            // The declaration must be added before the return statement, because the returned
            // lambda captures pksAsQueryable.
            var pksAsQueryableStatement = new CodeVariableDeclarationStatement("var", "pksAsQueryable",
                new CodeSnippetExpression($"{parameterExpression.Name}.AsQueryable({keyRecordsParameter.Name})"));

            codeMemberMethod.Statements.Add(pksAsQueryableStatement);

            // The "pk" and "entity" names passed here must match the lambda parameters written in
            // the return snippet.
            var linkedConditionAsQueryable = pk.GenerateCsPrimaryKeyAndEntityDynamicExpressions(pk.Properties, "pk",
                "entity", Type.CSInterfaceFullName);

            codeMemberMethod.Statements.Add(
                new CodeMethodReturnStatement(
                    new CodeSnippetExpression($"entity => {pksAsQueryableStatement.Name}.Any(pk => {linkedConditionAsQueryable})")));

        }

        /// <summary>
        /// Emits three arguments in a fixed order: the data-context interface type, the nameof of
        /// the generated lambda method, and the _LambdaExpressions type that holds it; a null
        /// propertyName becomes an empty string in the name, and the nameof compiles only if a
        /// method by that name was generated.
        /// </summary>
        protected void AddPolymorphicAttribute(CodeMemberProperty codeProperty, string owner, string linked, string propertyName = null)
        {
            var polymorphicAttribute = new CodeAttributeDeclaration(
                new CodeTypeReference("Polymorphic"));

            polymorphicAttribute.Arguments.Add(
                new CodeAttributeArgument(new CodeSnippetExpression($"typeof({Type.DataContextInterface.Name})")));

            polymorphicAttribute.Arguments.Add(
                new CodeAttributeArgument(new CodeSnippetExpression($"nameof(_LambdaExpressions.{CSMethodNames.LinkedQueryable(propertyName ?? "", linked, owner)})")));

            polymorphicAttribute.Arguments.Add(
                new CodeAttributeArgument(new CodeSnippetExpression("typeof(_LambdaExpressions)")));

            codeProperty.CustomAttributes.Add(polymorphicAttribute);
        }
    }
}
