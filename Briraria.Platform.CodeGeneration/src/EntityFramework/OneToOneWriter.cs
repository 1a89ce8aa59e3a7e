/*
 * Walks every mapping with a fresh visitor and, for each one-to-one association it meets, adds a
 * property to the type on top of the visitor's type stack, then passes the context on.
 */
using System;
using System.CodeDom;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Metadata.TextFormatter;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class OneToOneWriter : IMiddleware<CodeContext>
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
            public override CodeContext VisitHbmOneToOne(HbmOneToOne leaf, CodeContext state)
            {
                CheckNamespaceName(leaf, leaf.Class, state);

                // The target class name is resolved against the namespace on top of the stack,
                // which yields the interface name and type name used for the generated member.
                var (_, interfaceName, typeName) = leaf.Class.MakeInterfaceName(TypeNamespaces.Peek().Name);
                var interfaceNamespace = GetInterfaceNamespace();

                // The backing field name is the association name run through a
                // PrefixedTextFormatter with "_"; every other argument is read from the tops of
                // the visitor's stacks.
                Types.Peek().AddProperty(
                    Classes.Peek(),
                    TypeNamespaces.Peek(),
                    Interfaces.Peek(),
                    interfaceNamespace,
                    leaf.Name,
                    typeName,
                    new PrefixedTextFormatter("_").FormatText(leaf.Name),
                    interfaceName,
                    Mappings.Peek().resources,
                    MappedMetaData.Peek(),
                    state);

                return base.VisitHbmOneToOne(leaf, state);
            }
        }
    }
}
