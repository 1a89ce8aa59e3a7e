/*
 * Rewrites polymorphic sets whose elements form a one-to-many relationship into named queries. For
 * each such set, the visitor builds the text of a LINQ filter that joins the set's key columns to
 * matching properties of the target entity and limits the target's discriminator to the listed
 * values. It wraps that filter in a method body over the data context and replaces the set on its
 * parent with an HbmQuery carrying the body. A new Visitor is made for each mapping, and the
 * context is passed on only after all mappings are walked.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    internal sealed class PolymorphicCollectionToQueryConverter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            foreach (var mapping in codeContext.Mappings)
            {
                mapping.Accept(new Visitor(), codeContext);
            }

            await next(codeContext);
        }

        private class Visitor : CodeGenerationVisitor
        {
            /// <summary>
            /// Answers the base visitor's enter check with the set's IsPolymorphic flag alone.
            /// </summary>
            public override bool EnterHbmSet(HbmSet leaf, CodeContext state)
            {
                return leaf.IsPolymorphic;
            }

            public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
            {
                var parent = Parents.Peek();
                var relationship = (IRelationship)leaf.ElementRelationship;
                CheckNamespaceName(leaf, relationship.Class, state);

                // Sets whose element relationship is not HbmOneToMany fall through unchanged to
                // the base visitor.
                if (relationship is HbmOneToMany oneToMany)
                {
                    var expression = "c => ";
                    // By default the owner's type mappings supply the left-hand properties. A key
                    // property-ref narrows them to the named mapping, and when that finds nothing,
                    // to the parent's HbmProperty with that name.
                    var properties = Owners.Peek().GetTypeMappings(state.Mappings, TypeNamespaces.Peek());

                    if (!string.IsNullOrWhiteSpace(leaf.Key.propertyref))
                    {
                        properties = Owners.Peek().GetTypeMappings(leaf.Key.propertyref, state.Mappings, TypeNamespaces.Peek());
                        if (!properties.Any())
                        {
                            foreach (var property in parent.Children.OfType<HbmProperty>())
                            {
                                if (property.name == leaf.Key.propertyref)
                                {
                                    properties = new ITypeMapping[] { property };
                                    break;
                                }
                            }
                        }

                    }

                    var columns = leaf.Key.Columns.ToArray();

                    var (targetEntity, targetMapping) = oneToMany.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
                    var targetProperties = targetEntity.GetChildren(state.Mappings, true, true).OfType<IProperty>().ToArray();

                    // Each key column is matched to the target property whose first column has the
                    // same name. Columns with no match are dropped, and the remaining matches are
                    // paired by position with the entries of properties in the loop below.
                    var matchingProperties =
                        columns.Select(
                            c => targetProperties.FirstOrDefault(p => p.Columns.First().name == c.name))
                            .Where(p => p != null)
                            .ToArray();

                    for (var i = 0; i < matchingProperties.Length; i++)
                    {
                        var property = (IProperty)properties[i];
                        var matchingProperty = matchingProperties[i];
                        var rightSide = "c." + matchingProperty.Name;
                        if(matchingProperty.Parent is HbmExtensionSubclass)
                        {
                            // A member of an extension subclass is reached by casting to the
                            // extension's interface, e.g. "((Order.IExt)c).Id".
                            rightSide = "((" + matchingProperty.Parent.Parent.Name + ".I" + matchingProperty.Parent.Name + ")c)." + matchingProperty.Name;
                        }
                        if (i > 0)
                            expression += " && ";
                        // When the set itself lives in an extension subclass, the owner's side is
                        // reached through that extension's interface, e.g.
                        // "((Order.IExt)this).Id".
                        if (!(leaf.Parent is HbmExtensionSubclass))
                        {
                            expression += rightSide + " == this." + property.Name;
                        }
                        else
                        {
                            expression += rightSide + " == ((" + parent.Parent.Name + ".I" + parent.Name + ")this)." + property.Name;
                        }
                    }

                    var discriminatorpropertyrefExpression = "c." + oneToMany.discriminatorpropertyref;
                    var discriminatorpropertyref = targetProperties.FirstOrDefault(p => p.Name == oneToMany.discriminatorpropertyref);
                    if (discriminatorpropertyref?.Parent is HbmExtensionSubclass)
                    {
                        discriminatorpropertyrefExpression = "((" + discriminatorpropertyref.Parent.Parent.Name + ".I" + discriminatorpropertyref.Parent.Name + ")c)." + oneToMany.discriminatorpropertyref;
                    }
                    // Values are split on commas, with empty entries skipped, and inserted
                    // verbatim. With values "1,2" and property-ref Kind this gives "c.Kind == 1 ||
                    // c.Kind == 2", so with key column OwnerId matched to owner property Id the
                    // full filter reads "c => c.OwnerId == this.Id && (c.Kind == 1 || c.Kind ==
                    // 2)".
                    var types = oneToMany.discriminatorvalues.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(v => discriminatorpropertyrefExpression + " == " + v);
                    var constraints = string.Join(" || ", types);

                    expression = expression + " && (" + constraints + ")";

                    var body = $"return context.{targetEntity.PluralName}.Where({expression})";

                    // The context parameter's type stays unqualified when the target mapping
                    // shares the current namespace; otherwise it is prefixed with that namespace
                    // and a dot, e.g. "Sales.".
                    var targetNamespace = targetMapping.@namespace;
                    if (targetNamespace == TypeNamespaces.Peek().Name)
                        targetNamespace = null;
                    else
                        targetNamespace += ".";

                    var type = state.GetOrCreateDataContextInterfaceType(targetMapping);

                    var contextQueryParam = new HbmQueryParam
                    {
                        name = "context",
                        type = targetNamespace + type.Name,
                    };

                    var returnValue = new HbmReturn
                    {
                        @class = relationship.Class,
                    };

                    // The query takes the set's name and id so it stands in for the set under the
                    // same identity, and it returns the related class.
                    var query = new HbmQuery
                    {
                        name = leaf.Name,
                        id = leaf.id,
                        Items = new object[] { contextQueryParam, returnValue },
                        Text = new[] { body }
                    };

                    leaf.Parent.ReplacePropertyWithQuery(leaf, query);
                }

                return base.VisitHbmSet(leaf, state);
            }
        }
    }
}
