/*
 * For each extension subclass in every mapping, emits a partial interface named "I" plus the
 * subclass name into the current interface namespace, with comments and external interfaces. Each
 * listed target type then gets that interface as a base type. When both Classes and Context are
 * generated, a statement is also appended to the target's configure method. It stores a model
 * annotation keyed by the interface's full name whose value is the target's full type name.
 */
using System.CodeDom;
using System.Threading.Tasks;

using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class ExtensionSubclassWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            foreach (HbmMapping map in context.Mappings)
            {
                map.Accept(new Visitor(), context);
            }
            await next(context);
        }

        private class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitHbmExtensionSubclass(HbmExtensionSubclass composite, CodeContext state)
            {
                var interfaceNamespace = InterfaceNamespaces.Peek();
                var type = state.CreateTypeDeclaration(
                    interfaceNamespace, name: "I" + composite.Name, Mappings.Peek());
                type.IsInterface = true;
                type.IsPartial = true;

                type.AddComments(Mappings.Peek().resources, state, composite.Name);
                type.AddExternalInterfaces(composite, state);

                foreach (HbmTarget target in composite.Targets)
                {
                    // Each target is resolved by name relative to the current type namespace,
                    // giving both its namespace and its declaration.
                    var (targetNamespace, _, targetType) = 
                        state.CompileUnit.GetTypeDeclaration(target.name, TypeNamespaces.Peek());

                    // For example, interface namespace "Ns" and subclass "Foo" give "Ns.IFoo",
                    // which serves both as the base-type reference and as the annotation key.
                    string interfaceName = interfaceNamespace.Name + "." + type.Name;

                    targetType.BaseTypes.Add(
                        new CodeTypeReference(interfaceName));

                    // Both flags must be set because the configure method belongs to generated
                    // classes that have a data context.
                    if (state.GenerationType.HasFlag(GenerationType.Classes) && state.GenerationType.HasFlag(GenerationType.Context))
                    {
                        targetNamespace.GetConfigureMethod(targetType).Statements.Add(
                            new CodeSnippetExpression($"builder.Metadata.Model.SetAnnotation(\"{interfaceName}\", typeof({targetType.Name}).FullName)"));
                    }
                }

                return base.VisitHbmExtensionSubclass(composite, state);
            }
        }
    }
}
