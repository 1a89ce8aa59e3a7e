/*
 * Generates, through CodeDom, the public order-item class for one GraphQL type. It derives from
 * the platform OrderItem base and implements the type's order-item interface. AddClass must run
 * first: it creates the class and stores it in ResultType, which every later member-adding step
 * writes into. It then adds a default-ordering factory, sort-direction properties for key and
 * orderable simple properties, properties that point at the order-item classes of linked
 * components and entities, and, for mapped types, a full-text score property. Some steps also add
 * nested classes or lambda methods to the shared _LambdaExpressions class in the same namespace.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Reflection;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class OrderItemCodeGenerator
    {
        public CodeNamespace CodeNamespace { get; set; }
        /// <summary>
        /// Source description of the type. Its PK, properties, data context interface and names
        /// feed every generated member.
        /// </summary>
        public TypeWithPropertiesAdapter Type { get; }

        public string ClassName { get; private set; }
        /// <summary>
        /// Null until AddClass runs. The private AddField overloads, AddOrderByPKItems and
        /// AddFullTextScoreField all write into it, so they only work after AddClass has assigned
        /// it.
        /// </summary>
        public CodeTypeDeclaration ResultType { get; private set; }

        public OrderItemCodeGenerator(CodeNamespace codeNamespace, TypeWithPropertiesAdapter type)
        {
            CodeNamespace = codeNamespace;
            Type          = type;
        }

        /// <summary>
        /// Delegates to the AddEFPropertyOwnerAttribute extension, which ties the generated
        /// property back to the source property and its owning type.
        /// </summary>
        private static void AddPropertyOwnerAttribute(ITypeWithPropertiesAdapter type,
                                                      CodeMemberProperty        codeProperty,
                                                      EntityBasePropertyInfo    propertyInfo)
        {
            codeProperty.AddEFPropertyOwnerAttribute(propertyInfo, type);
        }

        /// <summary>
        /// Builds a Polymorphic attribute with four arguments. They are the owner's data context
        /// interface type, the nameof a _LambdaExpressions method, the _LambdaExpressions type and
        /// the linked type's interface. The method name comes from
        /// CSMethodNames.LinkedQueryable(propertyName, linkedName, owner.Name). A null propertyName
        /// becomes "", as in the HQL-query case, which passes only the query name as linkedName.
        /// </summary>
        private static void AddPolymorphicAttribute(CodeMemberProperty        codeProperty,
                                                    TypeWithPropertiesAdapter owner,
                                                    ITypeWithPropertiesAdapter linkedType,
                                                    string linkedName,
                                                    string propertyName = null)
        {
            CodeAttributeDeclaration polymorphicAttribute =
                new CodeAttributeDeclaration(new CodeTypeReference("Polymorphic"));

            polymorphicAttribute.Arguments.Add(
                                               new CodeAttributeArgument(
                                                                         new CodeSnippetExpression(
                                                                                                   "typeof("
                                                                                                   + owner.DataContextInterface.Name
                                                                                                   + ")")));
            polymorphicAttribute.Arguments.Add(
                                               new CodeAttributeArgument(
                                                                         new CodeSnippetExpression(
                                                                                                   "nameof(_LambdaExpressions."
                                                                                                   + CSMethodNames.LinkedQueryable(propertyName ?? "",
                                                                                                                                   linkedName,
                                                                                                                                   owner.Name) + ")")));
            polymorphicAttribute.Arguments.Add(
                                               new CodeAttributeArgument(
                                                                         new CodeSnippetExpression(
                                                                                                   "typeof(_LambdaExpressions)")));
            polymorphicAttribute.Arguments.Add(
                                               new CodeAttributeArgument(
                                                                         new CodeSnippetExpression(
                                                                                                   "typeof("
                                                                                                   + linkedType.GetInterfaceName(owner)
                                                                                                   + ")")));

            codeProperty.CustomAttributes.Add(polymorphicAttribute);
        }

        /// <summary>
        /// Bare Polymorphic attribute with no arguments. It marks the outer many-to-any property,
        /// while its nested class's properties carry the full form.
        /// </summary>
        private static void AddPolymorphicAttribute(CodeMemberProperty codeProperty)
        {
            CodeAttributeDeclaration polymorphicAttribute =
                new CodeAttributeDeclaration(new CodeTypeReference("Polymorphic"));
            codeProperty.CustomAttributes.Add(polymorphicAttribute);
        }

        private static void AddField(ITypeWithPropertiesAdapter  type,
                                     CodeTypeDeclaration         resultType,
                                     EntityBasePropertyInfo      property,
                                     ITypeWithPropertiesAdapter linkedEntity)
        {
            CodeMemberProperty codeProperty = AddField(type, resultType, property.Name, linkedEntity);
            AddPropertyOwnerAttribute(type, codeProperty, property);
        }

        /// <summary>
        /// The property's type is the linked entity's order-item class name, passed through
        /// ConsiderNamespace with the owning type. The property therefore nests another order item
        /// rather than a sort direction.
        /// </summary>
        private static CodeMemberProperty AddField(ITypeWithPropertiesAdapter  type,
                                                   CodeTypeDeclaration         resultType,
                                                   string                      propertyName,
                                                   ITypeWithPropertiesAdapter linkedEntity)
        {
            CodeTypeReference orderItemTypeReference =
                new CodeTypeReference(CSNames.OrderItemClassName(linkedEntity).ConsiderNamespace(type, linkedEntity));

            return resultType.AddSimpleProperty(orderItemTypeReference, propertyName);
        }

        private void AddPropertyOwnerAttribute(CodeMemberProperty codeProperty, EntityBasePropertyInfo propertyInfo)
        {
            AddPropertyOwnerAttribute(Type, codeProperty, propertyInfo);
        }

        /// <summary>
        /// Simple properties become nullable SortDirection properties. A null value means no
        /// ordering on that property.
        /// </summary>
        private void AddField(EntitySimplePropertyInfo property)
        {
            CodeMemberProperty codeProperty =
                ResultType.AddSimpleProperty(new CodeTypeReference("Briraria.Platform.Storage.Ordering.SortDirection?"),
                                             property.Name);

            AddPropertyOwnerAttribute(codeProperty, property);
        }

        private void AddField(EntityBasePropertyInfo property, ITypeWithPropertiesAdapter linkedEntity)
        {
            AddField(Type, ResultType, property, linkedEntity);
        }

        /// <summary>
        /// Every call adds _FtScore as a nullable SortDirection. It gets the FtScore attribute and
        /// its lambda only when the key has 1 to 3 properties. With no key or with 4 or more key
        /// properties the property is added bare.
        /// </summary>
        private void AddFullTextScoreField()
        {
            CodeMemberProperty ftScoreProperty = ResultType
               .AddSimpleProperty(
                                  new CodeTypeReference("Briraria.Platform.Storage.Ordering.SortDirection?"),
                                  "_FtScore");

            if ((Type.PK?.Properties.Any()) == true)
                if (Type.PK?.Properties.Count < 4)
                {
                    AddLambdaExpressionForFullTextRecords();
                    AddFtScoreAttribute(ftScoreProperty);
                }
        }

        private void AddFtScoreAttribute(CodeMemberProperty ftScoreProperty)
        {
            // The score sits in the key-with-score record after the key items. For example, 2 key
            // properties give Item1 and Item2 for the key and "Item3" for the score.
            int               ftItemCount = Type.PK.Properties.Count + 1;
            CodeAttributeDeclaration ftScoreAttribute = new CodeAttributeDeclaration(new CodeTypeReference("FtScore"));

            ftScoreAttribute.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression("typeof(_LambdaExpressions)")));

            // Must name the same method that AddLambdaExpressionForFullTextRecords generates. Both
            // take the name from CSMethodNames.LambdaExpressionByFullTextRecord(Type), and nameof
            // in the emitted code checks the match.
            ftScoreAttribute.Arguments.Add(
                                               new CodeAttributeArgument(new CodeSnippetExpression("nameof(_LambdaExpressions."
                                                                                                   + CSMethodNames.LambdaExpressionByFullTextRecord(Type)
                                                                                                   + ")")));

            ftScoreAttribute.Arguments.Add(
                                               new CodeAttributeArgument(new CodeSnippetExpression("typeof("
                                                                                                   + Type.DataContextInterface.Name + ")")));

            ftScoreAttribute.Arguments.Add(
                                               new CodeAttributeArgument(new CodeTypeOfExpression(Type.PK.KeyRecordWithScoreType())));

            ftScoreAttribute.Arguments.Add(
                                               new CodeAttributeArgument(new CodeSnippetExpression($"\"Item{ftItemCount}\"")));

            ftScoreProperty.CustomAttributes.Add(ftScoreAttribute);
        }

        /// <summary>
        /// Adds a static factory field that returns a new array of default order items on each
        /// call. Types without a key get no such field.
        /// </summary>
        private void AddOrderByPKItems()
        {
            if (Type.PK == null)
                return;

            CodeMemberField defaultItemsField =
                new CodeMemberField
                {
                    Attributes = MemberAttributes.Public | MemberAttributes.Static,
                    Name       = CSNames.OrderItem_OrderByDefaultItems,
                    Type = new CodeTypeReference($"readonly Func<{ResultType.Name}[]>")
                };

            string properties = null;

            // An entity's explicit OrderBy list takes precedence over the key. For OrderBy [(Name,
            // Desc)] the snippet becomes "new X() { Name = ...SortDirection.Desc }". With no
            // OrderBy, each key property gets its own item with SortDirection.Asc, in key order.
            if (Type is EntityAdapter entity && entity.OrderBy?.Any() == true)

                properties = String.Join(", ", entity.OrderBy.Select(x => $"new {ResultType.Name}() {{ {x.Item1.Name} = Briraria.Platform.Storage.Ordering.SortDirection.{x.Item2} }}"));
            else
                properties = String.Join(", ",
                                         Type.PK.Properties.Select(f =>
                                                                       $"new {ResultType.Name}() {{ {f.Name} = Briraria.Platform.Storage.Ordering.SortDirection.Asc }}"));

            defaultItemsField.InitExpression = new CodeSnippetExpression($"() => new {ResultType.Name}[] {{ {properties} }}");

            ResultType.Members.Add(defaultItemsField);
        }

        public void AddClass()
        {
            // Assigns ResultType before any member is added, because the helpers called below read
            // it. Adding the declaration to the namespace first is fine, since members are added
            // to the same object afterwards.
            var codeClass = ResultType = new CodeTypeDeclaration
                                         {
                                             IsClass        = true,
                                             TypeAttributes = TypeAttributes.Public,
                                             Name           = CSNames.OrderItemClassName(Type)
                                         };

            CodeNamespace.Types.Add(codeClass);

            var orderItemBaseType = new CodeTypeReference("Briraria.Platform.GraphQL.Services.Ordering.OrderItem");
            var orderItemInterface = new CodeTypeReference(CSNames.IOrderItemInterface(Type));

            codeClass.BaseTypes.Add(orderItemBaseType);
            codeClass.BaseTypes.Add(orderItemInterface);

            AddOrderByPKItems();

            // Key properties come first, so they get sort-direction properties even when they are
            // not listed among the API properties.
            if (Type.PK != null)
                foreach (var field in Type.PK.Properties)
                    AddField(field);

            foreach (EntityBasePropertyInfo property in Type.ApiPropertiesIncludingBase)
            {
                switch (property)
                {
                    // Simple properties that do not support ordering are skipped. The guarded case
                    // must precede the unguarded one, since the first matching case wins.
                    case EntitySimplePropertyInfo simpleProperty when !simpleProperty.IsOrderingSupported:
                        continue;
                    case EntitySimplePropertyInfo simpleProperty:
                        AddField(simpleProperty);

                        break;
                    case ComponentPropertyInfo componentProperty:
                        AddField(componentProperty, componentProperty.ComponentClass);

                        break;
                    case EntityManyToOneInfo manyToOne:
                        AddField(manyToOne, manyToOne.LinkedEntity);

                        break;
                    case EntityOneToOneInfo oneToOne:
                        AddField(oneToOne, oneToOne.LinkedEntity);

                        break;
                    // Many-to-any and HQL-query properties get a field only when they yield a
                    // single row. Their unguarded cases exist to ignore multi-row ones explicitly.
                    case EntityManyToAnyInfo manyToAny when manyToAny.SingleRow:
                        AddField(manyToAny);

                        break;
                    case EntityManyToAnyInfo _:
                        break;
                    case EntityHqlQueryInfo hqlQueryInfo when hqlQueryInfo.SingleRow:
                        AddField(hqlQueryInfo);
                        break;
                    case EntityHqlQueryInfo _:
                        break;
                }
            }

            // Unmapped types stop here and get no full-text score property.
            if (!Type.Mapped)
                return;

            AddFullTextScoreField();
        }

        /// <summary>
        /// Builds a separate order-item class for one many-to-any property. It has one property per
        /// unique linked entity, and each carries the owner and Polymorphic attributes that name
        /// the linked entity and this property.
        /// </summary>
        private void AddField(EntityManyToAnyInfo manyToAnyInfo)
        {
            var manyToAnyClass = new CodeTypeDeclaration
                                 {
                                     IsClass        = true,
                                     TypeAttributes = TypeAttributes.Public,
                                     Name           = CSNames.OrderItemClassName(Type, manyToAnyInfo),
                                     BaseTypes      = {new CodeTypeReference("Briraria.Platform.GraphQL.Services.Ordering.OrderItem")}
                                 };

            var resultClassReference = new CodeTypeReference(manyToAnyClass.Name);

            foreach (EntityAdapter linkedEntity in manyToAnyInfo.UniqueLinkedEntities)
            {
                CodeMemberProperty linkedEntityProperty = AddField(Type, manyToAnyClass, linkedEntity.Name, linkedEntity);
                AddPropertyOwnerAttribute(Type, linkedEntityProperty, manyToAnyInfo);

                AddPolymorphicAttribute(linkedEntityProperty, Type, linkedEntity, linkedEntity.Name, manyToAnyInfo.Name);
            }

            // With no linked entities the nested class stays empty, and neither it nor the outer
            // property is emitted.
            if (manyToAnyClass.Members.Count == 0)
                return;

            CodeMemberProperty codeProperty = ResultType.AddSimpleProperty(resultClassReference, manyToAnyInfo.Name);

            AddPolymorphicAttribute(codeProperty);

            CodeNamespace.Types.Add(manyToAnyClass);
        }

        /// <summary>
        /// Generates a static method in the namespace's shared _LambdaExpressions class, which is
        /// fetched or created once. The method takes the data context and the key records with
        /// scores. It turns the records into a queryable through dataContext.AsQueryable and
        /// returns an expression "entity =&gt; pksAsQueryable.Where(filter)". The filter compares
        /// each key record's items with the entity's key properties, as built by
        /// GenerateCsPrimaryKeyAndEntityDynamicExpressions.
        /// </summary>
        private void AddLambdaExpressionForFullTextRecords()
        {
            var keyRecordWithScoreEnumerableType = Type.PK.KeyRecordWithScoreEnumerableType();

            var codeMethod = new CodeMemberMethod();
            var lambdaExpressionClass = CodeNamespace.GetOrAddLambdaExpressionsClass();
            lambdaExpressionClass.Members.Add(codeMethod);

            codeMethod.Attributes = MemberAttributes.Public | MemberAttributes.Static;

            codeMethod.ReturnType = new CodeTypeReference("Expression",
                                                           new CodeTypeReference("Func",
                                                                                 new CodeTypeReference(Type.CSInterfaceName),
                                                                                 keyRecordWithScoreEnumerableType));

            codeMethod.Name = CSMethodNames.LambdaExpressionByFullTextRecord(Type);
            CodeParameterDeclarationExpression dataContextParameter =
                new CodeParameterDeclarationExpression(Type.DataContextInterface.Name, "dataContext");

            codeMethod.Parameters.Add(dataContextParameter);

            CodeParameterDeclarationExpression keyParameter =
                new CodeParameterDeclarationExpression(keyRecordWithScoreEnumerableType, "keyRecordsWithScore");

            codeMethod.Parameters.Add(keyParameter);

            CodeVariableDeclarationStatement pksAsQueryableStatement =
                new CodeVariableDeclarationStatement("var", "pksAsQueryable",
                                                     new CodeSnippetExpression(
                                                                               $"{dataContextParameter.Name}.AsQueryable({keyParameter.Name})"));

            codeMethod.Statements.Add(pksAsQueryableStatement);

            string filter = PrimaryKeyCodeGenerationExtensions.GenerateCsPrimaryKeyAndEntityDynamicExpressions(Type.PK, "pk", "entity", Type.CSInterfaceFullName, true);

            var linqFilterStatement = new CodeMethodReturnStatement(
                                                                   new CodeSnippetExpression(
                                                                                             $"entity => {pksAsQueryableStatement.Name}.Where({filter})"));

            codeMethod.Statements.Add(linqFilterStatement);
        }

        /// <summary>
        /// An HQL query behaves like a many-to-one here: it gets a property of the linked entity's
        /// order-item type. Its Polymorphic attribute passes the query name as linkedName and no
        /// propertyName.
        /// </summary>
        private void AddField(EntityHqlQueryInfo hqlQueryInfo)
        {
            CodeMemberProperty codeProperty = AddField(Type, ResultType, hqlQueryInfo.Name, hqlQueryInfo.LinkedEntity);
            AddPropertyOwnerAttribute(Type, codeProperty, hqlQueryInfo);

            AddPolymorphicAttribute(codeProperty, Type, hqlQueryInfo.LinkedEntity, hqlQueryInfo.Name);
        }
    }
}
