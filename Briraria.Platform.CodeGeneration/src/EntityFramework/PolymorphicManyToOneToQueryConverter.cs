/*
 * Turns each any association into a named query that picks the related object at run time. The
 * visitor finds the owner properties mapped to the association's first and last columns, one
 * holding the type code and one holding the reference. It then writes a method body with one if
 * block per meta value, each returning the matching entity set filtered on the target's key, and
 * ends the body in a throw for unknown codes. Finally, the association is replaced on its parent
 * by an HbmQuery returning System.Object.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class PolymorphicManyToOneToQueryConverter : IMiddleware<CodeContext>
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
            public override CodeContext VisitHbmAny(HbmAny leaf, CodeContext state)
            {
                var properties = Parents.Peek().GetChildren(state.Mappings, true, true).OfType<IProperty>().ToArray();

                // Both lookups compare only each property's first column; if either column has no
                // matching property, the conversion stops with an ArgumentOutOfRangeException
                // naming column[0] or column[1].
                var leftProp = properties.FirstOrDefault(p => p.Columns.First().name == leaf.Columns.First().name);
                if (leftProp is null)
                    throw new ArgumentOutOfRangeException("column[0]", leaf.Columns.First().name, null);
                var rightProp = properties.FirstOrDefault(p => p.Columns.First().name == leaf.Columns.Last().name);
                if (rightProp is null)
                    throw new ArgumentOutOfRangeException("column[1]", leaf.Columns.Last().name, null);

                var contextQueryNamespace = Mappings.Peek().Name;
                if (contextQueryNamespace == TypeNamespaces.Peek().Name)
                    contextQueryNamespace = null;
                else
                    contextQueryNamespace += ".";

                var contextType = state.GetOrCreateDataContextInterfaceType(Mappings.Peek());

                var left = "this." + leftProp.Name;
                // A member of an extension subclass, or any member when the association itself
                // sits in one, is read through the extension interface cast, e.g.
                // "((Order.IExt)this).TypeCode".
                if (leaf.Parent is HbmExtensionSubclass || leftProp.Parent is HbmExtensionSubclass)
                {
                    left = "((" + leftProp.Parent.Parent.Name + ".I" + leftProp.Parent.Name + ")this)." + leftProp.Name;
                }
                var right = "this." + rightProp.Name;
                if (leaf.Parent is HbmExtensionSubclass || rightProp.Parent is HbmExtensionSubclass)
                {
                    right = "((" + rightProp.Parent.Parent.Name + ".I" + rightProp.Parent.Name + ")this)." + rightProp.Name;
                }
                var expression = new StringBuilder();
                foreach (var metaValue in leaf.MetaValues)
                {
                    CheckNamespaceName(leaf, metaValue.@class, state);

                    var (targetEntity, targetMapping) = metaValue.@class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);

                    var entitySetName = targetEntity.PluralName;

                    var targetClass = targetEntity.GetHbmClass(state.Mappings);

                    // The key is chosen in this order: the class's HbmId, then the property named
                    // by propertyref when one is given, and, if the key is still null, the single
                    // HbmProperty whose first column is unique. SingleOrDefault throws when more
                    // than one property qualifies.
                    IProperty key = targetClass.GetTypeMappings().OfType<HbmId>().FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(metaValue.propertyref))
                    {
                        key = targetClass.Children.OfType<HbmProperty>().SingleOrDefault(p => p.Name == metaValue.propertyref);
                    }
                    if (key is null)
                    {
                        key = targetClass.Children.OfType<HbmProperty>().SingleOrDefault(p => p.Columns.First().unique);
                        if (key is null)
                            throw new ArgumentOutOfRangeException(nameof(metaValue.@class), metaValue.@class, "has neither a key nor a single unique column");
                    }

                    // For meta value 1 targeting Orders with key Id, this emits "if (this.TypeCode
                    // == 1) { return context.Orders.Where(x => x.Id == this.RefId); }", with
                    // .Take(1) appended when the association is single-row.
                    expression.Indent(3).AppendFormat("if ({0})\n", left + " == " + metaValue.value);
                    expression.Indent(3).AppendLine("{");

                    var contextQueryName = "context";
                    // When the target belongs to another mapping, the shared context is cast to
                    // that mapping's context interface, e.g. "((Billing.IBillingContext)context)".
                    if (Mappings.Peek().Name != targetMapping.Name)
                        contextQueryName = "((" + targetMapping.Name + ".I" + targetMapping.context + ")" + contextQueryName + ")";
                    expression.Indent(4).Append("return " + contextQueryName + "." + entitySetName + ".Where(x => x." + key.Name + " == " + right + ")");

                    if (leaf.singlerow)
                        expression.Append(".Take(1)");

                    expression.AppendLine(";");
                    expression.Indent(3).AppendLine("}");
                }

                // This line is reached only when the type code matches none of the meta values,
                // and it reports the code's property name and value.
                expression.Indent(3).AppendLine("throw new ArgumentOutOfRangeException(\"" + leftProp.Name + "\", " + left + ", null)");

                var body = expression.ToString();

                var contextQueryParam = new HbmQueryParam
                {
                    name = "context",
                    type = contextQueryNamespace + contextType.Name,
                };

                var returnValue = new HbmReturn
                {
                    @class = "System.Object",
                };

                var query = new HbmQuery
                {
                    name = leaf.Name,
                    id = leaf.id,
                    Items = new object[] { contextQueryParam, returnValue },
                    Text = new[] { body },
                    singlerow = leaf.singlerow,
                };

                leaf.Parent.ReplacePropertyWithQuery(leaf, query);

                return base.VisitHbmAny(leaf, state);
            }
        }
    }
}
