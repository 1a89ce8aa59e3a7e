/*
 * Generates static extension classes whose methods build key records from generated entity
 * interfaces, when both the Interfaces and Context flags are set. The visitor walks each mapping.
 * A mapped top-level entity gets a GetPrimaryKeyRecord method built from its key properties. For
 * views without keys, those are the properties whose first column is unique. A set, many-to-one or
 * one-to-one relation with a property-ref, and a one-to-one formula that names an interface
 * property, each add a method for the referenced property. That method goes on the extension class
 * of the linked entity's mapping. A method with the same name and parameter type is added only
 * once.
 */
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.Common.Extensions;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class EntityToKeyRecordExtensionWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            if (codeContext.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context))
            {
                foreach (var mapping in codeContext.Mappings)
                {
                    mapping.Accept(new Visitor(), codeContext);
                }
            }

            await next(codeContext);
        }

        class Visitor : PropertyCodeGenerationVisitor
        {
            public override CodeContext VisitHbmMapping(Metadata.HbmMapping composite, CodeContext state)
            {
                // The extension type is named after the mapping's context class with the
                // "EntityToKeyRecordExtensions" suffix.
                var extensionName = $"{composite.context.GetClassName()}EntityToKeyRecordExtensions";
                // Lazy means the extension type is fetched or created only when a primary-key
                // method is actually written for this mapping. A new Lazy is made for every
                // HbmMapping.
                _extensionDeclaration = new Lazy<CodeTypeDeclaration>(() => state.GetOrCreateExtensionsType(composite, extensionName));

                return base.VisitHbmMapping(composite, state);
            }

            public override CodeContext VisitEntityMapping(Metadata.IEntityMapping composite, CodeContext state)
            {
                CreateKeyRecordFieldForEntity(composite, state);
                return base.VisitEntityMapping(composite, state);
            }

            public override bool EnterHbmSet(Metadata.HbmSet leaf, CodeContext state)
            {
                // For a set, the property-ref sits on the collection key, and the element
                // relationship gives the linked class.
                var propertyData = GetPropertyDataFromPropertyRef((IRelationship)leaf.ElementRelationship, leaf.Key.propertyref, state);
                if (propertyData != null)
                {
                    CreateKeyRecordFieldForLinkedEntity(propertyData.Value, state);
                }
                return base.EnterHbmSet(leaf, state);
            }
            public override bool EnterHbmManyToOne(Metadata.HbmManyToOne leaf, CodeContext state)
            {
                var propertyData = GetPropertyDataFromPropertyRef(leaf, leaf.propertyref, state);
                if (propertyData != null)
                {
                    CreateKeyRecordFieldForLinkedEntity(propertyData.Value, state);
                }
                return base.EnterHbmManyToOne(leaf, state);
            }

            public override bool EnterHbmOneToOne(HbmOneToOne leaf, CodeContext state)
            {
                // For a one-to-one, properties named by formulas and the property-ref target are
                // gathered into one list, and each gets its own method.
                List<(FoundProperty linkedProperty, IEntityMapping entityMapping, HbmMapping linkedMapping)> linkedEntityFieldsData = GetPropertyDataFromFormulas(leaf, state);

                var propertyData = GetPropertyDataFromPropertyRef(leaf, leaf.propertyref, state);
                if (propertyData != null)
                {
                    linkedEntityFieldsData.Add(propertyData.Value);
                }

                foreach (var data in linkedEntityFieldsData)
                {
                    CreateKeyRecordFieldForLinkedEntity(data, state);
                }

                return base.EnterHbmOneToOne(leaf, state);
            }

            private void CreateKeyRecordFieldForLinkedEntity((FoundProperty linkedProperty, IEntityMapping entityMapping, HbmMapping linkedMapping) propertyData, CodeContext state)
            {
                //Here, we will take a relationship between two entities, creating an extension method
                //that returns the key record for the key referenced by the linked entity.

                var (foundProperty, entityMapping, linkedMapping) = propertyData;

                // The parameter name is the entity name with its first letter lowercased, e.g.
                // "Order" becomes "order".
                var variableName = entityMapping.Name.ToFirstLetterLowerCase();

                // The method goes on the extension type of the linked entity's mapping, not the
                // mapping now being visited.
                CodeTypeDeclaration typeDeclaration = state.GetOrCreateExtensionsType(linkedMapping, linkedMapping.context.GetClassName() + "EntityToKeyRecordExtensions");

                // A component path is used only when the innermost type on the Types stack is the
                // linked entity itself; otherwise the property is read directly.
                string componentIfNeedPath = Types.Last().Name == entityMapping.Name ? GetComponentIfNeed() : "";

                CodeTypeReference keyRecordGenericType = foundProperty.Type.GetKeyRecordTypeReference();

                //Creates a method definition for entities key.
                AddMemberToTypeDeclaration(CSNames.GetEntityToPKField(foundProperty.Name), variableName, CSNames.GetCSInterfaceName(entityMapping.Name) ?? "", keyRecordGenericType, componentIfNeedPath, typeDeclaration, foundProperty);
            }

            private void CreateKeyRecordFieldForEntity(IEntityMapping entityMapping, CodeContext state)
            {
                // Nothing is written while more than one interface is on the stack, or when the
                // entity is not mapped.
                if (Interfaces.Count > 1 || !entityMapping.Mapped)
                {
                    return;
                }

                //This first line, is just set a list of names that needs to be checked to search keys
                //This property names are stored into the class mapping, because the entitymapping which
                //is not a concreted type can be different for example a hbmview where the keys maybe does not exist.

                IReadOnlyList<string> keyProperties = entityMapping.GetHbmClass(state.Mappings).GetKeyNames();

                //If does not exist any key and the map has a view, will be created with the unique properties in memory. 

                if (!keyProperties.Any() && !string.IsNullOrEmpty(entityMapping.View))
                {
                    // View fallback: a property counts as a key when its first column is marked
                    // unique; a property with no columns is not a key.
                    keyProperties = entityMapping.Children.OfType<HbmProperty>().Where(p => p.Columns.FirstOrDefault()?.unique ?? false).Select(p => p.Name).ToArray();
                }

                // Each key name is resolved to the generated property on the entity's type, in the
                // current type namespace.
                FoundProperty[] foundProperties = keyProperties
                                                    .Select(x => state.CompileUnit.FindProperty(entityMapping.Name, TypeNamespaces.Peek(), x))
                                                    .Select(x => new FoundProperty(x)).ToArray();

                // With no key properties no method is written, so the lazy extension type is not
                // created for this entity.
                if (foundProperties.Length == 0)
                {
                    return;
                }

                var variableName = entityMapping.Name.ToFirstLetterLowerCase();

                CodeTypeReference keyRecordGenericType = foundProperties.Select(x => x.Type).GetKeyRecordTypeReference();

                string componentIfNeedPath = GetComponentIfNeed();

                // A null interface name becomes an empty string.
                AddMemberToTypeDeclaration("GetPrimaryKeyRecord", variableName, CSNames.GetCSInterfaceName(entityMapping.Name.GetClassName()) ?? "", keyRecordGenericType, componentIfNeedPath, _extensionDeclaration.Value, foundProperties);
            }

            private void AddMemberToTypeDeclaration(string methodName, string variableName, string entityInterfaceName, CodeTypeReference keyRecordGenericType, string components, CodeTypeDeclaration typeDeclaration, params FoundProperty[] keyProperties)
            {
                // CodeDom has no extension-method modifier, so "this " is put into the parameter's
                // type name.
                var thisArgument = new CodeParameterDeclarationExpression($"this {entityInterfaceName}", variableName);
                // Skips the method when one with the same name already takes the same parameter
                // type. This stops repeated relationships to the same property from producing
                // duplicates.
                if (typeDeclaration.Members.OfType<CodeMemberMethod>()
                             .Any(x => x.Name == methodName && x.Parameters.OfType<CodeParameterDeclarationExpression>()
                                                                           .Any(a => a.Type.BaseType == thisArgument.Type.BaseType)))
                {
                    return;
                }

                var getMethod = new CodeMemberMethod { Name = methodName, ReturnType = keyRecordGenericType, Attributes = MemberAttributes.Static | MemberAttributes.Public };
                getMethod.Parameters.Add(thisArgument);

                // Each constructor argument reads the property through the variable and component
                // path. Nullable properties add ".Value", e.g. "order.Id.Value".
                CodeExpression[] parameters = keyProperties.Select(property => new CodeSnippetExpression(GetVariableName(variableName, components, property) + "." + property.Name + (property.IsNullable ? ".Value" : ""))).ToArray();

                var newExpression = new CodeObjectCreateExpression(keyRecordGenericType, parameters);
                string @return = newExpression.GetCode();


                // Only nullable keys join the guard. With keys Id (nullable) and Code (not
                // nullable) on "order", the condition is "order.Id.HasValue".
                string condition = string.Join(" && ", (keyProperties.Where(p => p.IsNullable).Select((property) => GetVariableName(variableName, components, property) + "." + property.Name + ".HasValue")));

                // Without nullable keys the record is returned directly. Otherwise the result is
                // "(cond) ? new …(…) : null", so a missing key value yields null instead of
                // throwing on .Value.
                string resultExpression = string.IsNullOrEmpty(condition) ? @return : "(" + condition + ") ? " + @return + " : null";

                var returnKeyRecord = new CodeSnippetExpression("return " + resultExpression);

                getMethod.Statements.Add(returnKeyRecord);

                typeDeclaration.Members.Add(getMethod);
            }

            private string GetVariableName(string variableName, string component, FoundProperty property)
            {
                // Example: variable "order", component "Address" and extension interface "Ns.IExt"
                // give "((Ns.IExt)order.Address)". Without an extension interface, the result is
                // "order.Address".
                if (!string.IsNullOrEmpty(component))
                {
                    variableName += "." + component;
                }

                if (!string.IsNullOrWhiteSpace(property.ExtensionInterface))
                {
                    var namespaceType = property.ExtensionNamespace + "." + property.ExtensionInterface;
                    return "((" + namespaceType + ")" + variableName + ")";
                }

                return variableName;
            }

            /// <summary>
            /// Joins the names of all components on the visitor's Components collection with dots;
            /// it is empty when none are open.
            /// </summary>
            private string GetComponentIfNeed() => Components.Count > 0 ? string.Join(".", Components.Select(x => x.Name))
                                                                        : "";

            private List<(FoundProperty linkedProperty, IEntityMapping entityMapping, HbmMapping linkedMapping)> GetPropertyDataFromFormulas(IFormulasMapping leaf, CodeContext state)
            {
                // Only the first text fragment of each formula is taken as a property name. Each
                // match found on the current interface or its bases is paired with the current
                // class and mapping.
                return leaf.Formulas.Where(x => x is not null)
                                    .Select(x => DeepSearchProperty(Interfaces.Peek(), x.Text[0], state))
                                    .Where(x => x is not null)
                                    .Select((x) => new ValueTuple<FoundProperty, IEntityMapping, HbmMapping>(new FoundProperty((x, null, null)), Classes.Peek(), Mappings.Peek())).ToList();
            }

            /// <summary>
            /// Depth-first search: the type's own properties are checked only when it is an
            /// interface. Then each base type is searched in turn, and the first match wins; null
            /// is returned when nothing matches.
            /// </summary>
            private CodeMemberProperty DeepSearchProperty(CodeTypeDeclaration typeDeclaration, string propertyName, CodeContext state)
            {
                if (typeDeclaration.IsInterface)
                {
                    var prop = typeDeclaration.FindProperty(propertyName);
                    if (prop is not null)
                    {
                        return prop;
                    }
                }

                CodeMemberProperty property = null;

                foreach (var baseClass in typeDeclaration.GetBaseTypes(state.CompileUnit))
                {
                    property = DeepSearchProperty(baseClass, propertyName, state);

                    if (property is not null)
                    {
                        break;
                    }
                }

                return property;
            }

            private (FoundProperty linkedProperty, IEntityMapping entityMapping, HbmMapping linkedMapping)? GetPropertyDataFromPropertyRef(IRelationship leaf, string propertyRef, CodeContext state)
            {
                // Relations without a property-ref produce no method.
                if (string.IsNullOrEmpty(propertyRef))
                {
                    return null;
                }

                (IEntityMapping linkedEntity, HbmMapping linkedMapping) = leaf.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);

                return FindProperty(linkedEntity, propertyRef, linkedMapping, state);
            }

            /// <summary>
            /// For an HbmClass, an id with the requested name takes precedence over a property of
            /// that name. An HbmSubclass checks its own properties, then recurses into the entity
            /// it extends. Any other entity kind, or a class without a match, returns null.
            /// </summary>
            private (FoundProperty propertyDefinition, IEntityMapping entityMapping, HbmMapping linkedMapping)? FindProperty(IEntityMapping entity, string propertyName, HbmMapping mapping, CodeContext state)
            {
                IProperty property = entity.Properties.OfType<IProperty>().FirstOrDefault(x => x.Name == propertyName);

                if (entity is HbmClass hbmEntity)
                {
                    if (hbmEntity.Id?.Name == propertyName)
                    {
                        property = hbmEntity.Id;
                    }

                    if (property is not null)
                    {
                        return ValueTuple.Create(GetFoundPropertyFromHbmProperty(property), entity, mapping);
                    }
                }
                else if (entity is HbmSubclass hbmSubclass)
                {
                    if (property is not null)
                    {
                        return ValueTuple.Create(GetFoundPropertyFromHbmProperty(property), entity, mapping);
                    }

                    var (parentEntity, parentMapping) = hbmSubclass.Extends.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
                    return FindProperty(parentEntity, propertyName, parentMapping, state);
                }

                return null;
            }

            private FoundProperty GetFoundPropertyFromHbmProperty(IProperty property)
            {
                string name = property.Name;
                string type = property.Type.name;
                // Type.name is used without a null check, so the property must have a type. The
                // property is nullable only when the API does not mark it not-null and its type
                // is a value type (so it is held as Nullable and read through .Value).
                bool isNullable = !property.ApiNotNull && type.GetPropertyType().IsValueType;

                // Extension namespace and interface are empty, so GetVariableName emits no cast
                // for these properties.
                return new FoundProperty(name, type, string.Empty, string.Empty, isNullable);
            }

            /// <summary>
            /// Replaced on each HbmMapping visit; it is read only by CreateKeyRecordFieldForEntity.
            /// </summary>
            Lazy<CodeTypeDeclaration> _extensionDeclaration = new();
        }
    }
}
