/*
 * Generates, through CodeDom, the C# source of a mutation data class for one entity or extension
 * type and adds it to the given namespace. Generate creates the class declaration, stores it in
 * ResultType and picks a base class. It then adds the key properties, the override members and one
 * property per API property, chosen by the kind of property. Each generated property setter calls
 * a base-class node method built by PropertyToWasSetExpression or
 * PolymorphicPropertyToWasSetExpression, whose arguments are C# snippet lambdas that read, write,
 * create or collect values. CastIfNeed is shared by these builders to cast the lambda parameter
 * where needed, and Generate must run first because every other builder writes into ResultType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using static Briraria.Platform.GraphQL.StringExtenions;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class MutationEntityDataGenerator
    {
        /// <summary>
        /// Type name written for the db parameter of the generated CreateEntity and FindEntity
        /// overrides; AddGetLinkedEntityMethod writes the same name as a literal.
        /// </summary>
        private static string DbContextType => "IDbContext";
        /// <summary>
        /// Created on the first many-to-any property by EnsurePolymorphicContainerGenerator and
        /// reused for later ones; stays null when the type has none.
        /// </summary>
        private MutationPolymorphicDataContainerGenerator _polymorphicContainerGenerator;

        private CodeNamespace CodeNamespace { get; }
        private ITypeWithPropertiesAdapter Type { get; }
        /// <summary>
        /// The class declaration under construction; null until Generate assigns it, and every Add*
        /// helper appends members to it, so none of them may run before Generate.
        /// </summary>
        private CodeTypeDeclaration ResultType { get; set; }

        public MutationEntityDataGenerator(CodeNamespace codeNamespace, ITypeWithPropertiesAdapter type)
        {
            CodeNamespace = codeNamespace;
            Type = type;
        }

        /// <summary>
        /// Builds the expression placed in a generated property setter: a base.&lt;method&gt;(args)
        /// call whose first argument looks up the property's PropertyInfo on its declaring
        /// interface by name, followed by snippet arguments chosen by the kind of property.
        /// isNullable tells whether the property was given a nullable C# type, which decides
        /// whether the raw value must be unwrapped.
        /// </summary>
        private CodeExpression PropertyToWasSetExpression(EntityBasePropertyInfo propertyInfo, bool isNullable = false)
        {
            var parameters = new List<CodeExpression>()
            {
                new CodeSnippetExpression($"typeof({propertyInfo.GetCSInterfaceName(Type)}).GetRequiredProperty(nameof({ propertyInfo.GetCSInterfaceName(Type)}.{propertyInfo.Name}))"),
            };

            string methodName;
            switch (propertyInfo)
            {
                case EntitySimplePropertyInfo simplePropInfo:
                    // Handle properties pass the value and a getter lambda that reads the handle
                    // from the entity, with no save lambda.
                    if (simplePropInfo.IsHandle)
                    {
                        var parameterName = Type.Name.ToLower();
                        var castedHandleProperty = CastIfNeed(simplePropInfo, parameterName);
                        parameters.Add(new CodeSnippetExpression("value"));
                        parameters.Add(new CodeSnippetExpression($"({parameterName}) => {castedHandleProperty}." + simplePropInfo.Name));
                        methodName = CSMethodNames.MutationEntityData_AddHandlePropertyNode;
                    }
                    else
                    {
                        // Unwraps with .Value only when the property was widened to nullable but
                        // its API type is neither nullable nor a string. Example: an int property
                        // added with isNullable true and IsApiNullable false gives value.Value,
                        // while a string, or a type already nullable in the API, gives plain
                        // value.
                        var valueNullableProperty = (isNullable && !simplePropInfo.IsApiNullable && !simplePropInfo.IsStringType) ? ".Value" : "";
                        parameters.Add(new CodeSnippetExpression("value" + valueNullableProperty));

                        // The node method is made generic over the full CLR type of the property,
                        // so the call reads AddPropertyNode<T>(...).
                        methodName = $"{CSMethodNames.MutationEntityData_AddPropertyNode}<{simplePropInfo.CSType.FullName}>";
                        AddParameterSaveMethod(parameters, simplePropInfo);
                    }
                    break;
                // Case order matters: HQL queries returning several rows fall through to the
                // collection branch together with entity sets, while single-row ones are caught by
                // the later EntityHqlQueryInfo case.
                case EntityHqlQueryInfo entityHqlQueryInfo when !entityHqlQueryInfo.SingleRow:
                case EntitySetInfo _:
                    var querySet = ((IReferenceEntity)propertyInfo);
                    parameters.Add(new CodeSnippetExpression("value"));
                    var linkedEntity = querySet.LinkedEntity;

                    var linkedMutationEntityType = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
                    var typeRefInterfaceName = $"<{linkedMutationEntityType}>";

                    methodName = CSMethodNames.MutationEntityData_AddCollectionPropertyNode + typeRefInterfaceName;

                    // The lambdas below name their parameter with the lowercased type name, so the
                    // casted receiver is built with that same name.
                    var castedProperty = CastIfNeed(propertyInfo, Type.Name.ToLower() ?? "");

                    // Adder lambda that appends one linked entity, whose parameter has an
                    // underscore prefix. Example: owner Order, linked Line and property Lines give
                    // (order, _line) => { <receiver>.Lines.Add(_line); }.
                    parameters.Add(new CodeSnippetExpression($"({Type.Name.ToLower()}, _{linkedEntity.Name.ToLower()}) => " +
                        $"{{ {castedProperty}.{propertyInfo.Name}.Add(_{linkedEntity.Name.ToLower()}); }}"));

                    var dbContextInterface = linkedEntity.DataContextInterface.Name.ConsiderNamespace(Type, linkedEntity);

                    // Set accessor lambda: casts the runtime context to the linked entity's data
                    // context interface and reads the set named by the linked entity's plural
                    // name.
                    parameters.Add(new CodeSnippetExpression($"dbContext => (dbContext as {dbContextInterface}).{linkedEntity.PluralName}"));
                    parameters.Add(new CodeSnippetExpression($"{Type.Name.ToLower()} => {castedProperty}.{propertyInfo.Name}"));

                    // Polymorphic sets are read through a static method in the owner's Queries
                    // class, called with the current entity cast to the owner interface; other
                    // collections pass a plain lambda that reads the property from x.
                    if (propertyInfo is EntitySetInfo entitySetInfo && entitySetInfo.IsPolymorphic)
                    {
                        parameters.Add(new CodeSnippetExpression(
                            $"(currentEntity, dbContext) => {entitySetInfo.Owner.Namespace}.Queries.{entitySetInfo.Name}(({entitySetInfo.Owner.CSInterfaceFullName})currentEntity, dbContext as {dbContextInterface})"));
                    }
                    else
                    {
                        var castedQueryedEntity = CastIfNeed(propertyInfo, "x");
                        parameters.Add(new CodeSnippetExpression($"x => {propertyInfo.CastedObjectDotPropertyName(castedQueryedEntity, Type.CSInterfaceFullName)}"));
                    }

                    break;
                // Components pass the value, a factory lambda calling Create<ComponentClassName>()
                // on the owner, the save lambda and a getter lambda, in that order.
                case ComponentPropertyInfo compPropInfo:
                    parameters.Add(new CodeSnippetExpression("value"));
                    var componentClass = compPropInfo.ComponentClass.CSInterfaceFullName;
                    methodName = $"{CSMethodNames.MutationEntityData_AddComponentPropertyNode}<{componentClass}>";
                    parameters.Add(new CodeSnippetExpression($"({Type.Name.ToLower()}) => {{ return {CastIfNeed(compPropInfo, Type.Name.ToLower())}.Create{compPropInfo.ComponentClass?.Name}(); }}"));
                    AddParameterSaveMethod(parameters, compPropInfo);
                    parameters.Add(new CodeSnippetExpression($"{Type.Name.ToLower()} => {CastIfNeed(compPropInfo, Type.Name.ToLower())}.{compPropInfo.Name}"));
                    break;
                // Single-row HQL queries and foreign-key links pass only the value and a save
                // lambda that assigns it to the property.
                case EntityHqlQueryInfo _:
                case EntityFKLinkInfo _:
                    var querySingle = ((IReferenceEntity)propertyInfo);
                    parameters.Add(new CodeSnippetExpression("value"));
                    var linkedEntitySingle = querySingle.LinkedEntity;
                    AddParameterSaveMethod(parameters, propertyInfo);
                    var linkedMutationEntityTypeSingle = linkedEntitySingle.CSInterfaceName.ConsiderNamespace(Type, linkedEntitySingle);
                    methodName = $"{CSMethodNames.MutationEntityData_AddActionMutationPropertyNode}<{linkedMutationEntityTypeSingle}>";

                    break;
                // Any other property kind has no node method, so generation fails with an
                // exception that names the property.
                default: throw new Exception($"Условие для типа {propertyInfo} не определено.");
            }

            // A base reference target makes CodeDom emit base.Method(...), so each method name
            // must exist in the generated class's base class chain.
            return new CodeMethodInvokeExpression(
                new CodeBaseReferenceExpression(),
                methodName,
                parameters.ToArray());
        }

        /// <summary>
        /// Appends the save lambda (owner, value) =&gt; { &lt;owner&gt;.Name = value; }; valueCast
        /// is written verbatim before value, and every caller here leaves it empty.
        /// </summary>
        private void AddParameterSaveMethod(List<CodeExpression> parameters, EntityBasePropertyInfo entityInfo, string valueCast = "")
        {
            parameters.Add(new CodeSnippetExpression($"({Type.Name.ToLower()}, value) => {{ "
                    + $"{CastIfNeed(entityInfo, Type.Name.ToLower())}.{entityInfo.Name} = {valueCast}value; " +
                    "}"));
        }

        /// <summary>
        /// Returns the lambda parameter name, wrapped in a cast in two cases: properties owned by
        /// an extension are cast to their own interface, and properties declared on this type when
        /// it has a base type are cast to this type's interface. Example: for type Order with a
        /// base type and interface name X, order becomes ((X)order); a root type's own property
        /// keeps the bare name.
        /// </summary>
        private string CastIfNeed(EntityBasePropertyInfo entityInfo, string name)
        {
            var res = name;
            if (entityInfo.Owner is ExtensionAdapter)
                res = $"(({entityInfo.GetCSInterfaceName(Type)}){res})";
            else if (entityInfo.Owner == Type && Type.BaseType != null)
            {
                res = $"(({Type.CSInterfaceName}){res})";
            }
            return res;
        }

        /// <summary>
        /// Builds the setter call for a many-to-any property: the property's PropertyInfo, the
        /// discriminator's PropertyInfo through GetProperty, the value, and a writer lambda.
        /// Single-row links assign the value, collections Add it, and the call is generic over the
        /// property's interface name.
        /// </summary>
        private CodeExpression PolymorphicPropertyToWasSetExpression(EntityManyToAnyInfo propertyInfo,
            EntitySimplePropertyInfo discriminatorInfo = null)
        {
            var parameters = new List<CodeExpression>()
            {
                new CodeSnippetExpression($"typeof({propertyInfo.GetCSInterfaceName(Type)}).GetRequiredProperty(nameof({ propertyInfo.GetCSInterfaceName(Type)}.{propertyInfo.Name}))"),
                new CodeSnippetExpression($"typeof({discriminatorInfo.GetCSInterfaceName(Type)}).GetProperty(nameof({ discriminatorInfo.GetCSInterfaceName(Type)}.{discriminatorInfo.Name}))"),
                new CodeSnippetExpression("value")
            };

            if (propertyInfo.SingleRow)
            {
                AddParameterSaveMethod(parameters, propertyInfo);
            }
            else
            {
                parameters.Add(new CodeSnippetExpression($"({Type.Name.ToLower()}, value) => {{ " +
                        $"{CastIfNeed(propertyInfo, Type.Name.ToLower())}.{propertyInfo.Name}.Add(value); " +
                        $"}}"));
            }


            return new CodeMethodInvokeExpression(
                new CodeBaseReferenceExpression(),
                $"{CSMethodNames.MutationEntityData_AddPolymorphPropertyNode}<{propertyInfo.GetCSInterfaceName(Type)}>",
                parameters.ToArray());
        }

        #region CodeGenerator

        /// <summary>
        /// Adds a scalar property whose setter registers a node through PropertyToWasSetExpression.
        /// makeNullable selects the nullable mutation type and, passed on as isNullable, the .Value
        /// unwrapping in the setter.
        /// </summary>
        private void AddSimpleProperty(EntitySimplePropertyInfo propertyInfo, bool makeNullable)
        {
            // Properties unsupported by the API or by generated code are left out entirely, with
            // no property and no node.
            if (!propertyInfo.IsSupportedInGraphQLAPI || !propertyInfo.IsSupportedInGeneratedCode)
                return;

            var csType = makeNullable ? propertyInfo.CSNullableMutationType : propertyInfo.CSMutationType;

            var isHandle = propertyInfo.IsHandle;

            // The type name is resolved against the property's namespace before it becomes a type
            // reference.
            var typeRef = new CodeTypeReference(csType.GetFinalName(propertyInfo.Namespace));
            var wasSetExpression = PropertyToWasSetExpression(propertyInfo, makeNullable);

            var property = ResultType.AddSimpleProperty(typeRef, 
                propertyInfo.Name,
                setStatements => setStatements.Add(wasSetExpression));

            // Handle properties are marked with MutationPropertyInfoAttribute(false,
            // MutationPropertyTypeCategory.Handle), where false is the partOfRepresentation
            // argument.
            if (isHandle)
            {
                var attribute = new CodeAttributeDeclaration(new CodeTypeReference("MutationPropertyInfoAttribute"));
                var partOfRepresentation = false;
                var kind = "Handle";
                attribute.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(partOfRepresentation)));
                attribute.Arguments.Add(
                    new CodeAttributeArgument(new CodeSnippetExpression($"MutationPropertyTypeCategory.{kind}")));

                property.CustomAttributes.Add(attribute);
            }
        }

        /// <summary>
        /// Emits public override object CreateEntity(IDbContext db). For an EntityAdapter the body
        /// casts db to the entity's data context interface and calls Create&lt;Name&gt;() on it;
        /// any other adapter gets a body that returns null.
        /// </summary>
        private void AddCreateMethod()
        {
            var createResultMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = CSMethodNames.MutationEntityData_CreateEntity,
                ReturnType = new CodeTypeReference(typeof(object))
            };

            ResultType.Members.Add(createResultMethod);

            createResultMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(DbContextType), "db"));
            var type = Type as EntityAdapter;


            if (type != null)
                createResultMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"(({type.DataContextInterface.Name})db).Create{Type.Name}()")));
            else
                createResultMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("null")));
        }

        /// <summary>
        /// Emits a protected override property of type Type that returns typeof of the adapter's
        /// type name.
        /// </summary>
        private void AddEntityTypeProp()
        {
            var entityTypeProperty = new CodeMemberProperty()
            {
                Type = new CodeTypeReference("Type"),
                Attributes = MemberAttributes.Family | MemberAttributes.Override,
                Name = CSNames.MutationEntityData_EntityType_PropertyName
            };

            entityTypeProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"typeof({Type.Name})")));

            ResultType.Members.Add(entityTypeProperty);
        }

        /// <summary>
        /// Emits public override FindEntity(IDbContext db, plus the middleware parameters).
        /// xInterfaceMatchesCurrentPkCondition is a boolean expression over a lambda parameter x
        /// and is used only when the type has key properties.
        /// </summary>
        private void AddFindMethod(string xInterfaceMatchesCurrentPkCondition)
        {
            var findResultMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = CSMethodNames.MutationEntityData_FindEntity
            };
            ResultType.Members.Add(findResultMethod);

            findResultMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(DbContextType), "db"));
            VariousCodeGenerator.AddMiddlewareParameters(findResultMethod);

            var taskbase = "Task<object>";
            // A null PK makes the lifted comparison null, which counts as false, so a type without
            // a key and a key with zero properties both take the else branch.
            if (Type.PK?.Properties.Count > 0)
            {
                // The async modifier is written into the return type string, so the emitted
                // signature reads async Task<object> and the body may use await.
                findResultMethod.ReturnType = new CodeTypeReference($"async {taskbase}");

                var middlewareArgsVar = VariousCodeGenerator.GenerateMiddlewareArgs(Type.CSInterfaceName);

                var dataContextInterface = GetDataContextInterface().Name;

                // Queries the entity's set on the data context with the key match condition built
                // in AddOverrides and returns the first match or null; GetDataContextInterface
                // throws here for a non-EntityAdapter or for one without a data context interface.
                findResultMethod.Statements.Add(new CodeMethodReturnStatement(new
                    CodeSnippetExpression($"await (({dataContextInterface})db).{Type.PluralName}.FirstOrDefaultAsync(x => {xInterfaceMatchesCurrentPkCondition}, {middlewareArgsVar})")));
            }
            else
            {
                // Without key properties the method is not async and its body is return null.
                findResultMethod.ReturnType = new CodeTypeReference(taskbase);
                findResultMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("null")));
            }
        }

        /// <summary>
        /// Emits public override object[] KeyValues returning new object[] { this.K1, this.K2, ...
        /// } in the order keyNames yields them; an empty sequence gives an empty array.
        /// </summary>
        private void AddKeyValues(IEnumerable<string> keyNames )
        {
            var initializer = new CodeArrayCreateExpression(
                typeof(object), keyNames.Select(k => new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), k)).ToArray());

            var keyValues = new CodeMemberProperty()
            {
                Name = "KeyValues",
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Type = new CodeTypeReference("object []")
            };

            keyValues.GetStatements.Add(new CodeMethodReturnStatement(initializer));
            ResultType.Members.Add(keyValues);
        }

        /// <summary>
        /// Emits public override PKComparerExpression, an Expression&lt;Func&lt;Interface,
        /// bool&gt;&gt; whose parameter is the lowercased interface name and whose body is the key
        /// match condition built for that name.
        /// </summary>
        private void AddPKComparerExpression()
        {
            var pkComparer = new CodeMemberProperty()
            {
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = "PKComparerExpression",
                Type = new CodeTypeReference($"Expression<Func<{Type.CSInterfaceName}, bool>>")
            };

            pkComparer.GetStatements.Add(new CodeMethodReturnStatement()
            {
                Expression =
                    new CodeSnippetExpression($"{Type.CSInterfaceName.ToLower()} => {Type.PK.GenerateInterfacePKMatchesAllFieldsHolder(Type.CSInterfaceName.ToLower())}")
            });

            ResultType.Members.Add(pkComparer);
        }

        /// <summary>
        /// Returns an EntityAdapter's data context interface, throws when it has none, and throws
        /// NotImplementedException naming the runtime type for any other adapter kind.
        /// </summary>
        private CSTypeInfo GetDataContextInterface()
        {
            var type = Type as EntityAdapter;
            if (type != null)
            {
                if (type.DataContextInterface != null)
                    return type.DataContextInterface;
                else
                    throw new Exception("Свойство DataContextInterface пусто.");
            }
            throw new NotImplementedException("Тип контекста данных доступен только у EntityAdapter сейчас. " +
                                              $"Предоставлен же тип {Type.GetType().Name}.");
        }

        /// <summary>
        /// Emits the override members in a fixed order: entity type, create, find, key values and,
        /// for root non-extension types with a key, the key comparer.
        /// </summary>
        private void AddOverrides()
        {
            // Null when the type has no PK; AddFindMethod does not use it then.
            string matchesAllPkFieldsCondition = Type.PK?.GenerateInterfacePKMatchesAllFieldsHolder("x");

            AddEntityTypeProp();
            AddCreateMethod();
            AddFindMethod(matchesAllPkFieldsCondition);
            // A missing PK gives an empty key list, so KeyValues is still emitted and returns an
            // empty array.
            IEnumerable<string> keyNames = Type.PK?.GeneratePKKeysList() ?? Enumerable.Empty<string>();
            AddKeyValues(keyNames);

            // Derived types, extensions and types without a key get no comparer.
            if (!(Type is ExtensionAdapter) && Type.BaseType == null && Type.HasPK)
                AddPKComparerExpression();
        }

        /// <summary>
        /// Emits a public non-virtual async method, named from the property, that returns the
        /// linked entity when it matches the given linked mutation data. Its parameters are db, the
        /// owner entity, the linked data, the middleware parameters and loadAsReferenced.
        /// </summary>
        private void AddGetLinkedEntityMethod(EntityBasePropertyInfo propertyInfo, ITypeWithPropertiesAdapter linkedEntity)
        {
            var linkedMutationEntityType = linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity);
            var method = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
                Name = CSMethodNames.MutationEntityData_GetLinkedEntityIfMatchesPK(propertyInfo.Name),
                ReturnType = new CodeTypeReference($"async System.Threading.Tasks.Task<{linkedMutationEntityType}>"),
            };

            ResultType.Members.Add(method);

            method.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("IDbContext"), "db"));

            string entityArgName = "entity";
            method.Parameters.Add(new CodeParameterDeclarationExpression(
                new CodeTypeReference(Type.CSInterfaceName), entityArgName));

            // The linked data parameter is typed as the linked entity's mutation class, with a
            // namespace when needed.
            var linkedMetadataEntityName = CSNames.MutationEntityTypeName
                (linkedEntity).ConsiderNamespace(Type, linkedEntity);

            string linkedEntityArgName = "linkedEntityData";
            method.Parameters.Add(new CodeParameterDeclarationExpression(
                new CodeTypeReference(linkedMetadataEntityName), linkedEntityArgName));

            VariousCodeGenerator.AddMiddlewareParameters(method);

            string loadAsReferencedParamName = "loadAsReferenced";
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), loadAsReferencedParamName));

            // Receiver expression for the property on the entity parameter; the body both reads
            // and assigns it.
            var castedProperty = propertyInfo.CastedObjectDotPropertyName(entityArgName, Type.CSInterfaceFullName);

            // For linked entities loaded from the database separately, the property is filled
            // first and then checked against the linked data's key; otherwise its current value is
            // returned as is.
            if (linkedEntity.LoadsFromDbSeparately)
            {
                var queryName = "query";
                var middlewareArgsVar = VariousCodeGenerator.GenerateMiddlewareArgs(linkedMutationEntityType);

                // When loadAsReferenced is true the navigation property is loaded through
                // db.Entry(entity).Reference<T>(name).Query().LoadAsync; otherwise it is set to
                // FindEntity on the linked data. That call passes serviceProvider and
                // baseContextData, so those identifiers must resolve in the generated method.
                method.Statements.Add(new CodeSnippetStatement($"if ({loadAsReferencedParamName})\r\n{{\r\n    var {queryName} = " +
                                                               $"db.Entry({entityArgName}).Reference<{linkedMutationEntityType}>(\"{propertyInfo.Name}\").Query();\r\n" +
                                                               $"    await {queryName}.LoadAsync({middlewareArgsVar});\r\n}}\r\n" +
                                                               $"else\r\n    {castedProperty} = ({linkedMutationEntityType})await {linkedEntityArgName}.{CSMethodNames.MutationEntityData_FindEntity}(db, serviceProvider, baseContextData);\r\n"));


                // Each key field of the linked entity is compared through ?., so a null property
                // compares as null instead of throwing. Example: key fields Id and Code give
                // (P?.Id == linkedEntityData.Id) && (P?.Code == linkedEntityData.Code), with P the
                // property access.
                var condition = String.Join(" && ", linkedEntity.PK.Properties.Select(f => $"({castedProperty}?.{f.Name} == {linkedEntityArgName}.{f.Name})"));

                // Returns the property when every key field matches, otherwise null.
                method.Statements.Add(new CodeConditionStatement(new CodeSnippetExpression(condition),
                   new CodeStatement[]
                   {
                           new CodeMethodReturnStatement (
                               new CodeSnippetExpression(castedProperty))
                   },
                   new CodeStatement[]
                   {
                           new CodeMethodReturnStatement (
                               new CodePrimitiveExpression(null))
                   }));

            }
            else
            {
                // The method is declared async, so an awaited completed task is emitted to give it
                // an await; the property is then returned with no key check.
                method.Statements.Add(new CodeSnippetExpression("await System.Threading.Tasks.Task.CompletedTask"));
                method.Statements.Add(new CodeMethodReturnStatement(
                   new CodeSnippetExpression(castedProperty)));

            }
        }

        /// <summary>
        /// Adds a property holding mutation data for a linked entity or component, wrapped in
        /// List&lt;&gt; for collections, with a setter that registers the node through
        /// PropertyToWasSetExpression; the property kind must match a case there, otherwise
        /// generation throws.
        /// </summary>
        private void AddComplexProperty(EntityBasePropertyInfo propertyInfo, ITypeWithPropertiesAdapter linkedEntity, bool isCollection)
        {
            // Components use the linked type's mutation class name, prefixed with its namespace
            // when it differs from this type's; all other links use the linked entity's container
            // type name.
            string mutEntityName = (propertyInfo is ComponentPropertyInfo)
                ? linkedEntity.Namespace != Type.Namespace 
                    ? $"{linkedEntity.Namespace}.{CSNames.MutationEntityTypeName(linkedEntity)}" 
                    : CSNames.MutationEntityTypeName(linkedEntity)
                : CSNames.MutationEntityContainerTypeName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

            var typeRef = new CodeTypeReference(isCollection ? $"List<{mutEntityName}>" : mutEntityName);

            var wasSetExpression = PropertyToWasSetExpression(propertyInfo);
            ResultType.AddSimpleProperty(typeRef, propertyInfo.Name, setStatements => setStatements.Add(wasSetExpression));
        }

        /// <summary>
        /// Creates the polymorphic container generator on first use and keeps it for later calls.
        /// </summary>
        private void EnsurePolymorphicContainerGenerator()
        {
            _polymorphicContainerGenerator ??= 
                new MutationPolymorphicDataContainerGenerator(CodeNamespace, Type);
        }

        /// <summary>
        /// Adds a property typed as a container class generated for this many-to-any link, with a
        /// setter built by PolymorphicPropertyToWasSetExpression from the link's discriminator
        /// property.
        /// </summary>
        private void AddManyToAnyProperty(EntityManyToAnyInfo propertyInfo)
        {
            // Skipped when no linked entity takes part in mutations; All is true on an empty list,
            // so a link without linked entities is skipped as well.
            if (propertyInfo.LinkedEntities.All(e => !e.ParticipatesInMutations))
                return;
            EnsurePolymorphicContainerGenerator();

            // Generate emits the container type, and only its name is kept here.
            var containerTypeName = _polymorphicContainerGenerator.Generate(propertyInfo)
                .Name;

            var typeRef = new CodeTypeReference(containerTypeName);
            var wasSetExpression = PolymorphicPropertyToWasSetExpression(propertyInfo, propertyInfo.DiscriminatorProperty);
            ResultType.AddSimpleProperty(typeRef, propertyInfo.Name, setStatements => setStatements.Add(wasSetExpression));
        }

        private void ConsiderAddCollectionProperty(EntityBasePropertyInfo propertyInfo, EntityAdapter linkedEntity)
        {
            if (propertyInfo is EntitySetInfo setInfo && setInfo.IsPolymorphic)
            {
                var typeRef = new CodeTypeReference($"IEnumerable<{linkedEntity.CSInterfaceName.ConsiderNamespace(Type, linkedEntity)}>");
                ResultType.AddSimpleProperty(typeRef, CSNames.MutationEntityData_LinkedPolymorphicCollection_PropertyName(propertyInfo.Name));
            }
        }
        #endregion

        /// <summary>
        /// Entry point: creates the mutation class, registers it in the namespace and fills it; it
        /// must be called before any other builder, since ResultType is set here.
        /// </summary>
        public void Generate()
        {
            var entityType = new CodeTypeDeclaration
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.MutationEntityTypeName(Type)
            };

            ResultType = entityType;
            CodeNamespace.Types.Add(entityType);

            // Derived types inherit their base type's mutation class; root types inherit
            // MutationEntityData<Interface>.
            if (Type.BaseType != null)
            {
                entityType.BaseTypes.Add(new CodeTypeReference(
                    CSNames.MutationEntityTypeName(Type.BaseType).ConsiderNamespace(Type, Type.BaseType)));
            }
            else
            {
                entityType.BaseTypes.Add(new CodeTypeReference($"MutationEntityData<{Type.CSInterfaceName}>"));
            }

            // Only root types declare the key properties, so derived classes inherit them; each
            // one is nullable exactly when its API type is.
            if (Type.BaseType == null && Type.PK != null)
                foreach (var pkProperty in Type.PK.Properties)
                {
                    AddSimpleProperty(pkProperty, pkProperty.IsApiNullable);
                }

            // Overrides go in after the key properties and before the API properties.
            AddOverrides();

            foreach (var propertyInfo in Type.ApiProperties)
            {
                // Properties whose kind or guard matches no case are left out of the class.
                switch (propertyInfo)
                {
                    // Простые типы.
                    case EntityHbmPropertyInfo hbmProp:
                        // Plain mapped properties always request the nullable mutation type, so a
                        // non-nullable, non-string one unwraps value.Value in its setter.
                        AddSimpleProperty(hbmProp, true);
                        break;

                    // Вычисляемые поля.
                    case EntityHqlQueryInfo hqlQuery when hqlQuery.LinkedEntity.Mapped
                                        && hqlQuery.LinkedEntity.ParticipatesInMutations:
                        AddComplexProperty(propertyInfo, hqlQuery.LinkedEntity, !hqlQuery.SingleRow);
                        // Included only when the queried entity is mapped and takes part in
                        // mutations; multi-row queries become List<> properties.
                        break;

                    // Составные поля.
                    case ComponentPropertyInfo compProp:
                        // Components get a GetLinkedEntity method as well as the property.
                        AddGetLinkedEntityMethod(compProp, compProp.ComponentClass);
                        AddComplexProperty(compProp, compProp.ComponentClass, false);
                        break;

                    // Связи 1:М.
                    case EntitySetInfo entitySetInfo when (entitySetInfo.Set.Item is HbmOneToMany || entitySetInfo.Set.Item is HbmManyToMany)
                                      && entitySetInfo.LinkedEntity.ParticipatesInMutations:
                        AddComplexProperty(propertyInfo, entitySetInfo.LinkedEntity, true);
                        // Entity sets reach this case only for one-to-many or many-to-many
                        // mappings whose linked entity takes part in mutations, and always become
                        // List<> properties.
                        break;
                    // Связи М:1.
                    case EntityManyToOneInfo manyToOne 
                        when manyToOne.LinkedEntity.ParticipatesInMutations:
                        AddGetLinkedEntityMethod(manyToOne, manyToOne.LinkedEntity);
                        // Many-to-one links, like one-to-one links below, get the lookup method
                        // before the property.
                        AddComplexProperty(manyToOne, manyToOne.LinkedEntity, false);
                        break;
                    // Полиморфные связи.
                    case EntityManyToAnyInfo manyToAny:
                        AddManyToAnyProperty(manyToAny);
                        break;
                    // Связи 1:1.
                    case EntityOneToOneInfo oneToOne:
                        // The one-to-one check sits inside the case, so a non-participating link
                        // still matches this case and adds nothing.
                        if(oneToOne.LinkedEntity.ParticipatesInMutations)
                        {
                            AddGetLinkedEntityMethod(oneToOne, oneToOne.LinkedEntity);
                            AddComplexProperty(oneToOne, oneToOne.LinkedEntity, false);
                        }
                        break;
                }
            }
        }
    }
}
