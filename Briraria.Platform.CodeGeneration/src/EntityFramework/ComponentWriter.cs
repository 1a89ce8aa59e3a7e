/*
 * Pipeline step that gives mapped classes a factory method for each component they embed, named
 * Create followed by the component type name. The method is declared on the class's interface and
 * implemented on the class by constructing the component with the owner as argument. A fresh
 * Visitor walks each mapping, and the base visit runs after the method is added.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.Threading.Tasks;
using Briraria.Platform.Metadata.ComponentModel;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class ComponentWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            foreach (HbmMapping mapping in context.Mappings)
            {
                mapping.Accept(new Visitor(), context);
            }

            await next(context);
        }

        private class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitHbmComponent(HbmComponent composite, CodeContext state)
            {
                // A component class without a namespace falls back to the current mapping's name.
                string namespaceName = composite.Class.GetNamespaceName() ?? Mappings.Peek().Name;

                // Looks the component up in the compile unit, returning its namespace, interface
                // and class declarations.
                var (compositeNamespace, componentInterface, compositeType) = state
                        .CompileUnit
                        .GetTypeDeclaration(composite.Class, state
                                .CompileUnit
                                .Namespaces
                                .OfType<CodeNamespace>()
                                .FirstOrDefault(n => n.Name == namespaceName));

                // Only mapped classes get the factory; other classes still reach the base visit.
                if (Classes.Peek().Mapped)
                {
                    CodeTypeReference referenceType = new CodeTypeReference($"{compositeNamespace.Name}.{compositeType.Name}");
                    CodeTypeReference embeddableType = new CodeTypeReference($"{compositeNamespace.Name}.{componentInterface.Name}");
                    // Names are fully qualified unless the component lives in the current type's
                    // namespace. Example: component Address in Shop.Model, used from Shop.Orders,
                    // gives a method that returns Shop.Model plus the interface name and
                    // constructs Shop.Model.Address.
                    if (compositeNamespace.Name == Types.Peek().GetNamespace().Name)
                    {
                        referenceType = new CodeTypeReference(compositeType.Name);
                        embeddableType = new CodeTypeReference(componentInterface.Name);
                    }
                    string methodName = $"Create{compositeType.Name}";
                    var interfaceType = Interfaces.Peek();
                    // Checking by name keeps a single method when the same component type appears
                    // more than once on a class.
                    if (interfaceType.Members.OfType<CodeMemberMethod>().All(m => m.Name != methodName))
                    {
                        var method = new CodeMemberMethod
                        {
                            Name = methodName,
                            ReturnType = embeddableType,
                        };
                        interfaceType.Members.Add(method);
                    }

                    var classType = Types.Peek();
                    if (classType.Members.OfType<CodeMemberMethod>().All(m => m.Name != methodName))
                    {
                        var method = new CodeMemberMethod
                        {
                            Name = methodName,
                            ReturnType = embeddableType,
                            Attributes = MemberAttributes.Public | MemberAttributes.Final
                        };
                        // The body passes this, so the component class needs a constructor that
                        // takes the owner.
                        method.Statements.Add(new CodeSnippetExpression($"return new {referenceType.BaseType}(this)"));
                        classType.Members.Add(method);
                    }
                }

                return base.VisitHbmComponent(composite, state);
            }
        }
    }
}
