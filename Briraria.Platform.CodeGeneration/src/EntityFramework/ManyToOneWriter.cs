/*
 * For every many-to-one reference in each mapping, this middleware adds a property to the type
 * currently being generated. The property is typed by the referenced class's type and interface
 * names, and its second name comes from the "_"-prefixed text formatter. It then hands the context
 * to the next middleware.
 */
using System.Threading.Tasks;

using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class ManyToOneWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Middleware.Delegate<CodeContext> next)
        {
            foreach (HbmMapping map in codeContext.Mappings)
            {
                map.Accept(new Visitor(), codeContext);
            }
            await next(codeContext);
        }

        private class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitHbmManyToOne(HbmManyToOne leaf, CodeContext state)
            {
                CheckNamespaceName(leaf, leaf.Class, state);

                // The referenced class name is resolved relative to the current type namespace
                // into interface and type names.
                var (_, interfaceName, typeName) = leaf.Class.MakeInterfaceName(TypeNamespaces.Peek().Name);
                var clazz = Classes.Peek();
                var interfaceNamespace = GetInterfaceNamespace();

                // The property uses the current class, type namespace, interface, interface
                // namespace, mapping resources and mapped metadata from the top of the base
                // visitor's stacks.
                Types.Peek().AddProperty(clazz, TypeNamespaces.Peek(), Interfaces.Peek(), interfaceNamespace,
                                           leaf.Name, typeName, new Metadata.TextFormatter.PrefixedTextFormatter("_").FormatText(leaf.Name), 
                                           interfaceName, Mappings.Peek().resources, MappedMetaData.Peek(), state);

                return base.VisitHbmManyToOne(leaf, state);
            }
        }
    }
}
