/*
 * Adds entity configuration code to generated types when both the Classes and Context generation
 * flags are set. For each mapping it first runs an EntityConfigurationGenerator pass and then a
 * Visitor pass. The Visitor reads the code stored in the context for each mapped entity, or for
 * each target of an extension subclass. It appends that code as a snippet to the Configure method
 * of the matching type and then removes the entry.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System.CodeDom;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class EntityConfigurationWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            // HasFlag with a combined value is true only when both Classes and Context are set.
            if (codeContext.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context))
            {                
                foreach (var mapping in codeContext.Mappings)
                {                    
                    // This pass runs first because the Visitor below reads the per-entity code
                    // held in the context.
                    mapping.Accept(new EntityConfigurationGenerator(), codeContext);
                    mapping.Accept(new Visitor(), codeContext);
                }
            }

            await next(codeContext);
        }

        class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitHbmExtensionSubclass(Metadata.HbmExtensionSubclass composite, CodeContext state)
            {
                foreach (var target in composite.Targets)
                {
                    // The target name is resolved against the mapping on top of the visitor's
                    // Mappings stack.
                    var (targetedEntityMapping, _) = target.name.GetEntityMapping(state.Mappings, Mappings.Peek().Name);
                    var (@namespace, _, declaration) = state.CompileUnit.GetTypeDeclaration(target.name, TypeNamespaces.Peek());

                    CodeMemberMethod configureMethod = @namespace.GetConfigureMethod(declaration);

                    var code = state[targetedEntityMapping].ToString();
                    configureMethod.Statements.Add(new CodeSnippetStatement(code));
                    // Removing the entry after copying it means each stored piece of code is added
                    // to a Configure method only once.
                    state.Remove(targetedEntityMapping);
                }

                // The base walks the children once for every target itself.
                return base.VisitHbmExtensionSubclass(composite, state);
            }

            public override bool EnterEntityMapping(Metadata.IEntityMapping composite, CodeContext state)
            {
                // Unmapped entities are not entered, so no configuration code is copied for them.
                return composite.Mapped;
            }

            public override CodeContext VisitEntityMapping(Metadata.IEntityMapping composite, CodeContext state)
            {
                var (@namespace, _, declaration) = state.CompileUnit.GetTypeDeclaration(composite.Name, TypeNamespaces.Peek());

                CodeMemberMethod configureMethod = @namespace.GetConfigureMethod(declaration);

                var code = state[composite].ToString();
                configureMethod.Statements.Add(new CodeSnippetStatement(code));
                state.Remove(composite);
                // The base visit runs after this entity's code has been added, so children are
                // handled later.
                state = base.VisitEntityMapping(composite, state);

                return state;
            }
        }
    }
}
