/*
 * Generates static query extension methods for mapped entities, but only when both interface and
 * context generation are requested, by walking each HbmMapping with a nested visitor. On entering
 * an entity, the visitor makes sure a lookup exists that filters the context's entity set by a
 * sequence of key records: the primary key, or the unique properties of a keyless view. Set,
 * one-to-one, many-to-one and any associations each get a "_Queryable_Of" method that turns a
 * sequence of parent objects into key records and passes them to such a lookup. Named queries with
 * a single context parameter become join-based methods. Lookups are shared by name: before one is
 * built, the mapping's GeneratedExtensions type and the current extension type are searched, so
 * later associations reuse earlier methods. Every generated method is added to the extension type
 * on top of ExtensionTypes.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.Common.Extensions;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Acts as one step of a CodeContext middleware pipeline; its only effect is on the compile
    /// unit, and it always passes control on.
    /// </summary>
    public class DataContextExtensionWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            // HasFlag with the combined value is true only when both Interfaces and Context are
            // set; with just one of them no extension methods are written.
            if (context.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context))
            {
                foreach (HbmMapping mapping in context.Mappings)
                {
                    // Each mapping gets its own Visitor instance, so the visitor's instance state
                    // is not shared between mappings.
                    mapping.Accept<CodeContext>(new Visitor(), context);
                }
            }

            // next runs after every mapping has been visited, so later pipeline steps see the
            // added extension methods.
            await next.Invoke(context);
        }

        /// <summary>
        /// Reads the base visitor's stacks (TypeNamespaces, Types, TypeInterfaces, Classes,
        /// Parents, Components, Mappings, ExtensionTypes) with Peek to find the entity, component
        /// path and extension type being visited; every method it generates goes into
        /// ExtensionTypes.Peek().
        /// </summary>
        private class Visitor : PropertyCodeGenerationVisitor
        {
            protected override CodeContext StartVisitEntityMapping(IEntityMapping composite, CodeContext state)
            {
                // Creating the key lookup when the entity is entered lets associations visited
                // later find it through FindExistedMethodByPk instead of building a duplicate;
                // unmapped or keyless entities get nothing here.
                GetOrCreateMethodByPkOrUniqueProperty(composite, state);

                return base.StartVisitEntityMapping(composite, state);
            }

            public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
            {
                // The cast requires the set's element to be a one-to-many; any other element
                // relationship throws InvalidCastException.
                var oneToMany = (HbmOneToMany) leaf.ElementRelationship;

                var hbmSetEntityMapping = StringExtension.GetEntityMapping(oneToMany.Class, state.Mappings, TypeNamespaces.Peek().Name).entityMapping;

                var discriminatorClause = "";
                // A polymorphic set is narrowed to its discriminator values: property Kind with
                // values "1,2" gives c.Kind == 1 || c.Kind == 2. Values are split on commas and
                // empty entries dropped, but they are not trimmed.
                if (leaf.IsPolymorphic)
                {
                    var discriminatorpropertyrefExpression = "c." + oneToMany.discriminatorpropertyref;

                    var discriminatorProperty = hbmSetEntityMapping
                        .GetChildren(state.Mappings, true, true)
                        .OfType<IProperty>()
                        .FirstOrDefault(p => p.Name == oneToMany.discriminatorpropertyref);
                    if (discriminatorProperty?.Parent is HbmExtensionSubclass)
                    {
                        // if source is also extension, it goes to somewhere
                        discriminatorpropertyrefExpression =
                            $"(({discriminatorProperty.Parent.Parent.Name}.I{discriminatorProperty.Parent.Name})c)." + oneToMany.discriminatorpropertyref;
                    }

                    var discriminatorExpressions = oneToMany.discriminatorvalues
                        .Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => discriminatorpropertyrefExpression + " == " + v);
                    discriminatorClause = string.Join(" || ", discriminatorExpressions);
                }

                // Each key column of the set is matched by column name to a property of the
                // element class; these are the properties the generated lookup compares against
                // the incoming key records.
                var hbmColumnsFoundProperties = leaf.Key
                    .Columns
                    .Select(c => CodeCompileUnitExtension.FindProperty(state.CompileUnit, oneToMany.Class, TypeNamespaces.Peek(), null, null, c.name))
                    .Select(p => new FoundProperty(p))
                    .ToArray()
                    ;

                var currentKeyProperties = GetCurrentKeyProperties(leaf, state);
                // With an empty discriminator clause, CreateMethodByKeyRecords takes the by-PK
                // naming path and may reuse an existing method. With a clause, it builds a new
                // method named after the set and the current class's key properties.
                CodeMemberMethod baseMethod = CreateMethodByKeyRecords(oneToMany.Class, hbmColumnsFoundProperties, leaf.name, state, discriminatorClause, false, currentKeyProperties.Select(f => f.Name).ToArray());

                // The collection method turns parents into key records and calls baseMethod with
                // them.
                CreateMethodByEntityCollection(oneToMany.Class, leaf.name, state, baseMethod, currentKeyProperties);

                return base.VisitHbmSet(leaf, state);
            }

            public override CodeContext VisitHbmOneToOne(HbmOneToOne leaf, CodeContext state)
            {
                var keyOfOne = new HashSet<string>();

                // A one-to-one without a property-ref, or whose property-ref is exactly the
                // target's key, reuses the target's key lookup. Otherwise the lookup compares the
                // property-ref property instead.
                var entityMapping = StringExtension.GetEntityMapping(leaf.Class, state.Mappings, TypeNamespaces.Peek().Name).entityMapping;

                var pkKeyNames = entityMapping.GetHbmClass(state.Mappings).GetKeyNames();
                if (!string.IsNullOrEmpty(leaf.propertyref))
                {
                    keyOfOne.Add(leaf.propertyref);
                }

                var currentKeyProperties = GetCurrentKeyProperties(leaf, state);
                CodeMemberMethod baseMethod;
                // SequenceEqual is order-sensitive, and keyOfOne holds at most one name, so this
                // branch also matches a single-column key of that same name.
                if (keyOfOne.Count == 0 || keyOfOne.SequenceEqual(pkKeyNames))
                {
                    // variants of ByPk
                    baseMethod = GetOrCreateMethodByPkOrUniqueProperty(entityMapping, state);
                }
                else
                {
                    var hbmOneFoundProperties = keyOfOne
                        .Select(keyName => CodeCompileUnitExtension.FindProperty(state.CompileUnit, leaf.Class, TypeNamespaces.Peek(), keyName, null, null))
                        .Select(p => new FoundProperty(p))
                        .ToArray()
                        ;

                    // leaf.constrained selects the by-FK naming variant; the current class's key
                    // property names go into the method name.
                    baseMethod = CreateMethodByKeyRecords(
                        leaf.Class,
                        hbmOneFoundProperties.ToArray(), 
                        leaf.Name, state, 
                        null, 
                        leaf.constrained, 
                        currentKeyProperties.Select(c => c.Name).ToArray()
                );
                }

                CreateMethodByEntityCollection(leaf.Class, leaf.name, state, baseMethod, currentKeyProperties);

                return base.VisitHbmOneToOne(leaf, state);
            }

            public override CodeContext VisitHbmManyToOne(HbmManyToOne leaf, CodeContext state)
            {
                var keyOfMany = new HashSet<string>();
                var entityMapping = StringExtension.GetEntityMapping(leaf.Class, state.Mappings, TypeNamespaces.Peek().Name).entityMapping;

                // Looks in the target entity for a set whose one-to-many points back to the class
                // being visited. If that set's key names a property-ref, the many-to-one must
                // match on the same property.
                var inverseSet = entityMapping.Properties
                    .OfType<HbmSet>()
                    .FirstOrDefault(o => o.ElementRelationship is HbmOneToMany r && r.Class.GetClassName() == Types.Peek().Name);
                if (!string.IsNullOrWhiteSpace(inverseSet?.Key.propertyref))
                {
                    // manyToOne with manyToMany, use propertyref
                    keyOfMany.Add(inverseSet.Key.propertyref);
                }
                
                // The many-to-one's own property-ref is used only when the inverse set supplied
                // none.
                if (keyOfMany.Count == 0 && !string.IsNullOrEmpty(leaf.propertyref))
                {
                    keyOfMany.Add(leaf.propertyref);
                }

                var pkKeyNames = entityMapping.GetHbmClass(state.Mappings).GetKeyNames();
                var currentKeyProperties = GetCurrentKeyProperties(leaf, state);
                CodeMemberMethod baseMethod;
                // keyOfMany holds at most one name, so this reuses the key lookup when there is no
                // property-ref or when that name equals a single-column primary key.
                if (keyOfMany.Count == 0 || keyOfMany.SequenceEqual(pkKeyNames))
                {
                    // variants of ByPk
                    baseMethod = GetOrCreateMethodByPkOrUniqueProperty(entityMapping, state);
                }
                else
                {
                    var hbmManyFoundProperties = keyOfMany
                        .Select(keyName => CodeCompileUnitExtension.FindProperty(state.CompileUnit, leaf.Class, TypeNamespaces.Peek(), keyName, null, null))
                        .Select(p => new FoundProperty(p))
                        .ToArray()
                        ;

                    // With no where clause and no FK flag, the method is named as a by-PK variant
                    // over the chosen properties and is reused if one of that name already exists.
                    baseMethod = CreateMethodByKeyRecords(leaf.Class, hbmManyFoundProperties.ToArray(), leaf.Name, state);
                }

                CreateMethodByEntityCollection(leaf.Class, leaf.name, state, baseMethod, currentKeyProperties);

                return base.VisitHbmManyToOne(leaf, state);
            }

            public override CodeContext VisitHbmAny(HbmAny leaf, CodeContext state)
            {
                // Candidate properties come from the entity on top of Parents. The any's first
                // column is treated as its type column and its last column as its id column, and
                // each is matched to the property whose first column has the same name.
                var properties = Parents
                    .Peek()
                    .GetChildren(state.Mappings, true, true)
                    .OfType<IProperty>()
                    .ToArray()
                    ;
                var componentPathExpression = "";
                if (Components.Count > 0)
                {
                    componentPathExpression = string.Join(".", Components.Select(c => c.Name));
                }

                var keyTypeProperty = properties.FirstOrDefault(p => p.Columns.First().name == leaf.Columns.First().name);
                // The type column must resolve to a member of the current type, otherwise
                // ArgumentOutOfRangeException names the column. The id column's member is looked
                // up the same way but is not checked for null.
                var keyTypeMember = Types.Peek().FindProperty(keyTypeProperty?.Name, null, leaf.Columns.First().name)
                    ?? throw new ArgumentOutOfRangeException("column[0]", leaf.Columns.First().name, null);

                var keyValueProperty = properties.FirstOrDefault(p => p.Columns.First().name == leaf.Columns.Last().name);
                var keyValuePropertyMember =
                    Types.Peek().FindProperty(keyValueProperty?.Name, null, leaf.Columns.Last().name);

                // Meta values are grouped by target class, so each target gets one method. For
                // example, meta values 1 and 2 both mapped to Order give one method, named from
                // the any's name and the class name, whose filter tests both values.
                foreach (var metaValues in leaf.MetaValues.ToLookup(m => m.@class))
                {
                    // any can make polymorphic
                    var (targetEntity, hbmMapping) = StringExtension.GetEntityMapping(metaValues.Key, state.Mappings, TypeNamespaces.Peek().Name);
                    var (_, targetInterface, _) = CodeCompileUnitExtension.GetTypeDeclaration(state.CompileUnit, metaValues.Key, TypeNamespaces.Peek());
                    // The first meta value that has a property-ref decides the target's lookup
                    // key; without one, the target's primary or unique key is used.
                    var propertyRef = metaValues.FirstOrDefault(meta => !string.IsNullOrEmpty(meta.propertyref))?.propertyref;
                    CodeMemberMethod baseMethod = GetOrCreateMethodByPkOrUniqueProperty(targetEntity, state, propertyRef);
                    // A target without a lookup method (unmapped, or with no key) gets no method.
                    if (baseMethod == null)
                    {
                        continue;
                    }
                    var childClassName = metaValues.Key.GetClassName();
                    var childPropertyName = targetInterface.Name;
                    // When the target is declared in another mapping, the returned interface name
                    // is qualified with that mapping's name.
                    if (Mappings.Peek().Name != hbmMapping.Name)
                    {
                        childPropertyName = hbmMapping.Name + "." + targetInterface.Name;
                    }
                    var method = CreateNewMethodByCollection(leaf.Name + "_" + childClassName, childPropertyName);
                    //add Method above class
                    ExtensionTypes.Peek().Value.Members.Add(method);

                    var contextParam =
                        new CodeParameterDeclarationExpression("this " + targetInterface.GetContextInterfaceFullName(), "context");
                    method.Parameters.Add(contextParam);

                    var nsName = TypeNamespaces.Peek().Name;
                    // The parents element type is prefixed with its namespace only when that
                    // namespace differs from the current mapping's namespace.
                    nsName = nsName != Mappings.Peek().@namespace ? nsName + "." : "";
                    var childInterfaceTypeRef =
                        new CodeTypeReference(nsName + TypeInterfaces.Peek().Name).AsEnumerableType();
                    var parentInstanceParam =
                        new CodeParameterDeclarationExpression(childInterfaceTypeRef, "parents");
                    method.Parameters.Add(parentInstanceParam);

                    var keyBaseExpressions = new StringBuilder();
                    // For type member OwnerType and meta values 1 and 2, this builds
                    // parents.Where(p => p.OwnerType == 1 || p.OwnerType == 2). The component path
                    // and any extension-interface cast are inserted before the member name.
                    keyBaseExpressions.Append($"{parentInstanceParam.Name}.Where(p =>");
                    foreach (var meta in metaValues)
                    {
                        var keyBaseExpression = "p";
                        if (!string.IsNullOrEmpty(componentPathExpression))
                        {
                            keyBaseExpression = keyBaseExpression + "." + componentPathExpression;
                        }
                        if (keyTypeProperty?.Parent != null)
                        {
                            if (keyTypeProperty.Parent is IEntityMapping ext)
                            {
                                var prefix = "I" + ext.Name;
                                if (ext.Parent != null)
                                {
                                    if (ext.Parent is HbmMapping extensionMapping)
                                    {
                                        prefix = extensionMapping.@namespace + "." + prefix;
                                    }
                                }
                                keyBaseExpression = "((" + prefix + ")" + keyBaseExpression + ")";
                            }
                        }

                        keyBaseExpression += ".";

                        keyBaseExpressions.Append($" {keyBaseExpression}{keyTypeMember.Name} == {meta.value} ||");
                    }
                    // Removes the trailing " ||". Each lookup group holds at least one meta value,
                    // so there is always one to remove.
                    keyBaseExpressions.Length -= 3;
                    // GetExpression appends the Select that turns each matching parent into a key
                    // record of its id property, after a HasValue filter when that property is
                    // nullable.
                    keyBaseExpressions.Append(")" + GetExpression(new[] {new FoundProperty((keyValuePropertyMember, null, null))}));

                    var keyRecordsDeclaration = new CodeVariableDeclarationStatement("var", "keyRecords",
                        new CodeSnippetExpression(keyBaseExpressions.ToString()));

                    method.Statements.Add(keyRecordsDeclaration);

                    // The method returns the target lookup applied to those key records.
                    method.Statements.Add(new CodeMethodReturnStatement(
                        new CodeMethodInvokeExpression(
                            new CodeVariableReferenceExpression(contextParam.Name), 
                            baseMethod.Name,
                            new CodeVariableReferenceExpression(keyRecordsDeclaration.Name))
                        ));
                }

                return base.VisitHbmAny(leaf, state);
            }

            public override CodeContext VisitHbmQuery(HbmQuery leaf, CodeContext state)
            {
                var queryReturn = leaf.Items.OfType<HbmReturn>().SingleOrDefault();
                if (queryReturn == null)
                {
                    return base.VisitHbmQuery(leaf, state);
                }

                var hbmQueryParams = leaf.Items.OfType<HbmQueryParam>().ToArray();
                if (hbmQueryParams.Length != 1)
                {
                    return base.VisitHbmQuery(leaf, state);
                }

                if (hbmQueryParams[0].type != "I" + Mappings.Peek().context)
                {
                    return base.VisitHbmQuery(leaf, state);
                }

                var childInterface = TypeNamespaces.Peek().GetInterfaceByName(queryReturn.@class);
                if (childInterface == null)
                {
                    return base.VisitHbmQuery(leaf, state);
                }

                var method = CreateNewMethodHbmQuery(leaf.Name, childInterface.Name, state);
                //add Method above class
                ExtensionTypes.Peek().Value.Members.Add(method);

                // This is the key record type of the class being visited; callers of the generated
                // method pass its primary keys.
                var pkKeyType = Classes.Peek().GetKeyRecordTypeReference(state.Mappings, TypeNamespaces.Peek().Name);

                var contextParam = new CodeParameterDeclarationExpression("this " + hbmQueryParams[0].type, hbmQueryParams[0].name);
                method.Parameters.Add(contextParam);

                var pksParam = new CodeParameterDeclarationExpression(pkKeyType.AsEnumerableType(), Types.Peek().Name.ToFirstLetterLowerCase() + "PkRecords");
                method.Parameters.Add(pksParam);

                var pksAsQueryable = new CodeVariableDeclarationStatement("var", "pksAsQueryable", new CodeSnippetExpression($"{contextParam.Name}.AsQueryable({pksParam.Name})"));

                method.Statements.Add(pksAsQueryable);

                var joinToChild = leaf.Text.JoinString().Trim();
                // The query text is rewritten to run inside SelectMany, where "this" (plain or in
                // its cast form) becomes the right side of the join result.
                joinToChild = joinToChild.Replace("this.", "joinResult.Right.").Replace(")this).", ")joinResult.Right).");

                // Stripping a leading return and trailing semicolons turns the body into an
                // expression. For example, "return this.Items.Where(i => i.Active);" becomes "
                // joinResult.Right.Items.Where(i => i.Active)".
                if (joinToChild.StartsWith("return"))
                {
                    joinToChild = joinToChild.Substring("return".Length);
                }

                joinToChild = joinToChild.Trim(new[] { ';' });

                // The join result built here is what the rewritten query text reads from as
                // joinResult.
                var resultSelector = pkKeyType.CreateJoinResultInSelectMany(TypeInterfaces.Peek().Name, "keyRecord", "attached");
                var entityEqualExpression = Classes.Peek().GenerateCsPrimaryKeyAndEntityDynamicExpressions(state.Mappings, TypeNamespaces.Peek().Name, "pk", "entity");
                // The generated body joins each key record to the matching entities of the class's
                // set, then flattens the rewritten query over each join result.
                method.Statements.Add(
                    new CodeMethodReturnStatement(
                        new CodeSnippetExpression($"{pksAsQueryable.Name}.SelectMany(pk => {contextParam.Name}.{Classes.Peek().PluralName}.Where(entity => {entityEqualExpression}), {resultSelector} ).SelectMany(joinResult => {joinToChild})")));

                return base.VisitHbmQuery(leaf, state);
            }

            /// <summary>
            /// Emits a "_Queryable_Of" method that takes the context and a sequence of parents. It
            /// builds key records from the parents with GetExpression and returns baseMethod called
            /// on them, so the record's values must line up by position with baseMethod's key
            /// items.
            /// </summary>
            private void CreateMethodByEntityCollection(string childClassName, string propertyName, CodeContext state, CodeMemberMethod baseMethod, IReadOnlyCollection<FoundProperty> keyProperties)
            {
                // baseMethod is null for unmapped targets and keyless views, which get no method.
                if (baseMethod == null)
                {
                    // Without a lookup to forward to, no collection method is generated.
                    return;
                }

                var (childNamespace, childInterface, _) =
                    CodeCompileUnitExtension.GetTypeDeclaration(state.CompileUnit, childClassName, TypeNamespaces.Peek());
                var childNamespaceName = childNamespace.Name;
                // The child interface is prefixed with its namespace only when it lives outside
                // the current mapping's namespace.
                childNamespaceName = childNamespaceName != Mappings.Peek().@namespace ? childNamespaceName + "." : "";
                var collectionMethod = CreateNewMethodByCollection(propertyName, childNamespaceName + childInterface.Name);
                //add Method above class
                ExtensionTypes.Peek().Value.Members.Add(collectionMethod);


                var contextParam = new CodeParameterDeclarationExpression("this " + childInterface.GetContextInterfaceFullName(), "context");
                collectionMethod.Parameters.Add(contextParam);

                var parent = TypeInterfaces.Peek();
                var parentNamespace = parent.GetNamespace();

                // The parents element type is the interface on top of TypeInterfaces, qualified
                // the same way.
                var parentParam =
                    new CodeParameterDeclarationExpression(
                        new CodeTypeReference((Mappings.Peek().@namespace != parentNamespace.Name ? parentNamespace.Name + "." : "") + parent.Name).AsEnumerableType(), "parents");
                collectionMethod.Parameters.Add(parentParam);

                // For a nullable key CustomerId, this gives parents.Where(entity =>
                // entity.CustomerId.HasValue).Select(entity => new <key
                // record>(entity.CustomerId.Value)).
                var keyRecordsDeclaration = new CodeVariableDeclarationStatement("var", "keyRecords",
                    new CodeSnippetExpression($"{parentParam.Name}{GetExpression(keyProperties)}"));

                collectionMethod.Statements.Add(keyRecordsDeclaration);

                collectionMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(contextParam.Name), baseMethod.Name, new CodeVariableReferenceExpression(keyRecordsDeclaration.Name))));
            }

            private IReadOnlyList<string> GetKeyNames(IEntityMapping entityMapping, CodeContext state)
            {
                var pkKeyNames = entityMapping.GetHbmClass(state.Mappings).GetKeyNames();
                // A view without a primary key falls back to the properties whose first column is
                // unique. An entity that has neither yields an empty list, which callers treat as
                // having no lookup.
                if (!pkKeyNames.Any() && !string.IsNullOrEmpty(entityMapping.View))
                {
                    // it's view, so get key by unique property
                    pkKeyNames = entityMapping
                        .Children
                        .OfType<HbmProperty>()
                        .Where(p => p.Columns.FirstOrDefault()?.unique ?? false)
                        .Select(p => p.Name)
                        .ToArray();
                }

                return pkKeyNames;
            }





            /// <summary>
            /// Returns the shared lookup for an entity: keyed by propertyRef when one is given,
            /// otherwise by its primary or unique key. It returns null when the entity is unmapped
            /// or has no key.
            /// </summary>
            private CodeMemberMethod GetOrCreateMethodByPkOrUniqueProperty(IEntityMapping entityMapping, CodeContext state, string propertyRef = null)
            {
                if (!entityMapping.Mapped)
                {
                    return null;
                }
                IReadOnlyList<string> keyNames = string.IsNullOrEmpty(propertyRef) ? GetKeyNames(entityMapping, state) : new[] {propertyRef};
                if (!keyNames.Any())
                {
                    return null;
                }
                // Sorting makes the method name and the key record's item order independent of
                // declaration order. TenantId and Id become Id, TenantId, so Item1 is compared
                // with Id and Item2 with TenantId.
                keyNames = keyNames.OrderBy(k => k).ToArray();

                var methodName = GetMethodNameByKeyRecords(entityMapping.Name, keyNames, false, false);

                var mapping = entityMapping.GetMapping(state.Mappings);
                // Reusing a method by name means each lookup is generated once.
                var foundMethod = FindExistedMethodByPk(methodName, state, mapping);
                if (foundMethod != null)
                {
                    return foundMethod;
                }

                // First throws if the compile unit has no namespace for the mapping.
                var codeNamespace = state.CompileUnit.Namespaces.OfType<CodeNamespace>().First(n => n.Name == mapping.@namespace);

                var keyProperties = keyNames
                    .Select(n => CodeCompileUnitExtension.FindProperty(state.CompileUnit, entityMapping.Name, codeNamespace, n, null, null))
                    .Select(m => new FoundProperty(m))
                    .OrderBy(m => m.Name)
                    .ToArray()
                    ;


                // The return type is qualified only for entities from another mapping namespace.
                var ns = mapping.@namespace + ".";
                if (Mappings.Peek().@namespace == mapping.@namespace)
                {
                    ns = null;
                }

                var method = new CodeMemberMethod
                {
                    Name = methodName,
                    Attributes = MemberAttributes.Static | MemberAttributes.Public,
                    ReturnType = new CodeTypeReference(ns + "I" + entityMapping.Name).AsQueryableType(),
                };
                // The method is added before its body is built; being in the extension type is
                // what lets later FindExistedMethodByPk calls return it.
                ExtensionTypes.Peek().Value.Members.Add(method);

                string firstExpression = "c => ";

                var pkKeyType = keyProperties.Select(p => p.Type).GetKeyRecordTypeReference();

                var (_, _, childImpl) = CodeCompileUnitExtension.GetTypeDeclaration(state.CompileUnit, entityMapping.Name, codeNamespace);
                var contextParam = new CodeParameterDeclarationExpression("this " + childImpl.GetContextInterfaceFullName(), "context");
                method.Parameters.Add(contextParam);
                var pkParam = new CodeParameterDeclarationExpression(pkKeyType.AsEnumerableType(), entityMapping.Name.ToFirstLetterLowerCase() + "PkRecords");
                method.Parameters.Add(pkParam);
                var pksAsQueryable = new CodeVariableDeclarationStatement("var", "pksAsQueryable", new CodeSnippetExpression($"{contextParam.Name}.AsQueryable({pkParam.Name})"));

                method.Statements.Add(pksAsQueryable);


                // The generated body is context.<Plural>.Where(c => pksAsQueryable.Any(k => c.Id
                // == k.Item1 && c.TenantId == k.Item2)), where pksAsQueryable is the key records
                // passed through context.AsQueryable. The literal "context" matches the parameter
                // name.
                var expression = keyProperties.Select((property, index) => string.Format("c.{0} == k.Item{1}", property.Name, index + 1));
                firstExpression += pksAsQueryable.Name + ".Any(k => " + string.Join(" && ", expression) + ")";

                method.Statements.Add(
                    new CodeMethodReturnStatement(
                        new CodeSnippetExpression($"context.{entityMapping.PluralName}.Where({firstExpression})")));
                return method;
            }

            /// <summary>
            /// Builds a lookup on fullClassName's entity set that matches the given properties
            /// against incoming key records, optionally ANDed with addWhereExpression. The method
            /// name depends on the variant chosen below.
            /// </summary>
            private CodeMemberMethod CreateMethodByKeyRecords(string fullClassName, IReadOnlyList<FoundProperty> keyProperties, string propertyName, CodeContext state, string addWhereExpression = null, bool byFkKeys = false, IReadOnlyCollection<string> sourceKeyPropertyNames = null)
            {

                // Properties are compared in name order: item N of the key record is compared
                // against the N-th property by name.
                var columnProperties = keyProperties.OrderBy(f => f.Name).ToArray();
                var childClassName = fullClassName;

                var (entityMapping, hbmMapping) = StringExtension.GetEntityMapping(fullClassName, state.Mappings, TypeNamespaces.Peek().Name);

                string methodName;
                // There are three naming variants. Plain by-PK is reused when a method of that
                // name exists. Where-filtered is named after propertyName, the source key names,
                // the base type and the component path. By-FK uses the source key names with the
                // base type.
                if (!byFkKeys)
                {
                    if (string.IsNullOrEmpty(addWhereExpression))
                    {
                        // variants of ByPk
                        methodName = GetMethodNameByKeyRecords(entityMapping.Name, columnProperties.Select(f => f.Name), false, false);

                        var foundMethodByPk = FindExistedMethodByPk(methodName, state, hbmMapping);
                        if (foundMethodByPk != null)
                        {
                            return foundMethodByPk;
                        }
                    }
                    else
                    {
                        methodName = GetMethodNameByKeyRecords(propertyName, sourceKeyPropertyNames, true, true);
                    }
                }
                else
                {
                    // variants of ByFk
                    if (sourceKeyPropertyNames != null && sourceKeyPropertyNames.Any())
                    {
                        methodName = GetMethodNameByKeyRecords(propertyName, sourceKeyPropertyNames, true);
                    }
                    else
                    {
                        // With no source key names, the by-FK name falls back to the key names of
                        // the class on top of Classes, with the component path included.
                        methodName = GetMethodNameByKeyRecords(propertyName, state);
                    }
                }

                string firstExpression = "c => ";

                var (childNamespace, childInterface, childImpl) = CodeCompileUnitExtension.GetTypeDeclaration(state.CompileUnit, childClassName, TypeNamespaces.Peek());
                var childNamespaceName = childNamespace.Name;
                childNamespaceName = childNamespaceName != Mappings.Peek().@namespace ? childNamespaceName + "." : "";
                var pkKeyType = columnProperties.Select(p => p.Type).GetKeyRecordTypeReference();


                var method = new CodeMemberMethod
                {
                    Name = methodName,
                    Attributes = MemberAttributes.Static | MemberAttributes.Public,
                    ReturnType = new CodeTypeReference(childNamespaceName + childInterface.Name).AsQueryableType(),
                };
                ExtensionTypes.Peek().Value.Members.Add(method);

                var contextParam = new CodeParameterDeclarationExpression("this " + childInterface.GetContextInterfaceFullName(), "context");
                method.Parameters.Add(contextParam);

                // The parameter name comes from the type being visited: orderFkRecords when
                // byFkKeys is set, otherwise orderPkRecords.
                var pkParam = new CodeParameterDeclarationExpression(pkKeyType.AsEnumerableType(), Types.Peek().Name.ToFirstLetterLowerCase() + (byFkKeys ? "Fk" : "Pk") + "Records");
                method.Parameters.Add(pkParam);

                var pksAsQueryable = new CodeVariableDeclarationStatement("var", "pksAsQueryable", new CodeSnippetExpression($"{contextParam.Name}.AsQueryable({pkParam.Name})"));

                method.Statements.Add(pksAsQueryable);

                // Properties from an extension are read through a cast to their extension
                // interface, for example ((Ns.IExt)c).Code == k.Item1.
                var expression = columnProperties.Select((property, index) => $"{(string.IsNullOrEmpty(property.ExtensionInterface) ? "c" : $"(({property.ExtensionNamespace}.{property.ExtensionInterface})c)")}.{property.Name} == k.Item{index + 1}");

                firstExpression += pksAsQueryable.Name + ".Any(k => " + string.Join(" && ", expression) + ")";

                // for filter by Type in polymorphic situation
                if (!string.IsNullOrEmpty(addWhereExpression))
                {
                    // The parentheses stop an || discriminator clause from binding only to the
                    // last key comparison, since && binds tighter than ||.
                    firstExpression += " && (" + addWhereExpression + ")";
                }

                method.Statements.Add(
                    new CodeMethodReturnStatement(
                        new CodeSnippetExpression($"{contextParam.Name}.{entityMapping.PluralName}.Where({firstExpression})")));
                return method;
            }

            /// <summary>
            /// Returns the LINQ suffix that maps a sequence of entities to key records. It adds an
            /// optional Where on nullable properties, then a Select that creates the key record in
            /// property-name order, both reading through the current component path.
            /// </summary>
            private string GetExpression(IReadOnlyCollection<FoundProperty> foundProperties)
            {
                var componentPath = "";
                if (Components.Count > 0)
                {
                    componentPath = "." + string.Join(".", Components.Select(c => c.Name));
                }

                var columnProperties = foundProperties.OrderBy(f => f.Name).ToArray();
                var mapToExpression = new StringBuilder();
                // Nullable properties get a HasValue filter so the .Value read below never sees
                // null. Nullable A and B give .Where(entity => entity.A.HasValue &&
                // entity.B.HasValue).
                var whereExpressionProperties = foundProperties.Where(f => f.IsNullable).ToArray();
                if (whereExpressionProperties.Any())
                {
                    mapToExpression.Append(".Where(entity =>");
                    foreach (var property in whereExpressionProperties)
                    {
                        mapToExpression.Append(" " + GetPropertyName(property, "entity", componentPath) + ".HasValue");
                        mapToExpression.Append(" &&");
                    }
                    // Drops the final " &&".
                    mapToExpression.Length -= " &&".Length;
                    mapToExpression.Append(")");
                }

                // Arguments in name order match the items of the key record type built from the
                // same order.
                var selectArguments = columnProperties
                    .Select(p => new CodeSnippetExpression(GetPropertyName(p, "entity", componentPath) + (p.IsNullable ? ".Value" : "")))
                    .ToArray();

                var selectExpression = new CodeObjectCreateExpression(
                    columnProperties.Select(f => f.Type).GetKeyRecordTypeReference(),
                    selectArguments);

                mapToExpression.Append(".Select(entity => ");
                mapToExpression.Append(selectExpression.GetCode());

                mapToExpression.Append(")");

                return mapToExpression.ToString();
            }

            private static string GetPropertyName(FoundProperty foundProperty, string entityNameVariable, string componentPath)
            {
                // componentPath carries its leading dot, giving for example entity.Address.Zip, or
                // ((Ns.IExt)entity.Address).Zip when the property comes from an extension
                // interface.
                return string.IsNullOrEmpty(foundProperty.ExtensionInterface)
                    ? entityNameVariable + componentPath + "." + foundProperty.Name
                    : "((" + foundProperty.ExtensionNamespace + "." + foundProperty.ExtensionInterface + ")" + entityNameVariable + componentPath + ")." + foundProperty.Name;
            }

            private CodeMemberMethod CreateNewMethodHbmQuery(string propertyName, string childInterface,
                CodeContext state)
            {
                // Query methods are named like key-record methods, from the current class's keys,
                // the base type and the component path.
                return new CodeMemberMethod
                {
                    Name = GetMethodNameByKeyRecords(propertyName,state),
                    Attributes = MemberAttributes.Static | MemberAttributes.Public,
                    ReturnType = new CodeTypeReference(childInterface).AsQueryableType(),
                };
            }
            private CodeMemberMethod CreateNewMethodByCollection(string propertyName, string childInterface)
            {
                var componentPath = "";
                if (Components.Count > 0)
                {
                    // Component names are joined with underscores before the property: components
                    // Address and Geo with property Country give Address_Geo_Country_Queryable_Of.
                    componentPath = string.Join("_", Components.Select(c => c.Name)) + "_";
                }
                return new CodeMemberMethod
                {
                    Name = GetMethodNameOf(componentPath + propertyName),
                    Attributes = MemberAttributes.Static | MemberAttributes.Public,
                    ReturnType = new CodeTypeReference(childInterface).AsQueryableType(),
                };
            }

            private string GetMethodNameByKeyRecords(string propertyName, CodeContext state)
            {
                var pkKeyNames = GetKeyNames(Classes.Peek(), state);
                // Names methods that start from the class being visited, using its primary or
                // unique key names.
                return GetMethodNameByKeyRecords(propertyName, pkKeyNames, true, true);
            }
            private string GetMethodNameByKeyRecords(string name, IEnumerable<string> keyPropertyNames, bool isBaseType = false, bool withComponent = false)
            {
                var componentPath = "";
                // The component prefix is added only when withComponent is set, and the base type
                // name is taken from Parents only when isBaseType is set. The final format comes
                // from CSMethodNames.
                if (withComponent && Components.Count > 0)
                {
                    componentPath = string.Join("_", Components.Select(c => c.Name)) + "_";
                }

                return CSMethodNames.QueryableByKeyPropertyNames(componentPath + name, isBaseType ? Parents.Peek().Name : "", keyPropertyNames.ToArray());
            }

            private string GetMethodNameOf(string name)
            {
                return name + "_Queryable_Of";
            }

            /// <summary>
            ///     check is existed method is in HbmMapping GeneratedExtensions
            /// </summary>
            private CodeMemberMethod FindExistedMethodByPk(string methodName, CodeContext codeContext, HbmMapping hbmMapping)
            {
                // Lookups for a mapping live in the extension type named after its context class
                // plus GeneratedExtensions, which is created here if it is missing.
                var extensionName = hbmMapping.context.GetClassName() + "GeneratedExtensions";

                var existedMethod = codeContext.GetOrCreateExtensionsType(hbmMapping, extensionName)
                    .Members
                    .OfType<CodeMemberMethod>()
                    .FirstOrDefault(m => m.Name == methodName);
                // Whatever the outcome, the namespace at TypeNamespaces.Last() gets an import of
                // the mapping's namespace when the two differ, so generated code in it can refer
                // to that mapping's types.
                var ns = TypeNamespaces.Last();
                if (ns.Name != hbmMapping.@namespace)
                {
                    ns.Imports.Add(new CodeNamespaceImport(hbmMapping.@namespace));
                }
                if (existedMethod != null)
                {
                    return existedMethod;
                }

                // Otherwise the search falls back to the extension type currently being filled,
                // where methods created earlier in this visit are stored.
                return ExtensionTypes.Peek().Value.Members.OfType<CodeMemberMethod>().FirstOrDefault(m => m.Name == methodName);
            }
        }
    }
}
