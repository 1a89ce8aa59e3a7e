/*
 * When interface generation is requested, visits every mapping and, for each entity mapping, makes
 * sure the namespace on top of the visitor's TypeNamespaces stack holds a class named MetaIds.
 * That class gets one public static Guid field per entity name, initialised from that entity's
 * MetaId. Both the class and each field are created only when no member of that name exists yet,
 * so a second entity with the same name keeps the first field's value. The context is always
 * passed to the next middleware afterwards.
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
    public class MetaIdWriter : IMiddleware<CodeContext>
    {
        private const string MetaIds = "MetaIds";

        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            if (context.GenerationType.HasFlag(GenerationType.Interfaces))
            {
                foreach (var mapping in context.Mappings)
                    mapping.Accept(new Visitor(), context);
            }

            await next(context);
        }

        class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitEntityMapping(IEntityMapping composite, CodeContext state)
            {
                var metaNamespace = TypeNamespaces.Peek();

                // Looked up by name on every visit, so all entities in one namespace share a
                // single MetaIds class.
                var metaClass = metaNamespace.Types.OfType<CodeTypeDeclaration>().FirstOrDefault(t => t.Name == MetaIds);

                if (metaClass == null)
                {
                    metaClass = new CodeTypeDeclaration(MetaIds);
                    metaClass.SetNamespace(metaNamespace);
                    metaClass.AddSharedAttribute();
                    metaClass.AddStaticAttribute();

                    metaNamespace.Types.Add(metaClass);
                }

                var metaField = metaClass.Members.OfType<CodeMemberField>().FirstOrDefault(f => f.Name == composite.Name);

                if (metaField == null)
                {
                    // The MetaId text is pasted into a Guid string literal, so the generated code
                    // fails at run time if that text is not a valid Guid.
                    metaField = new CodeMemberField(typeof(Guid), composite.Name)
                    {
                        Attributes = MemberAttributes.Public | MemberAttributes.Static,
                        InitExpression = new CodeSnippetExpression($"new Guid(\"{composite.MetaId}\")"),
                    };

                    metaClass.Members.Add(metaField);
                }

                return base.VisitEntityMapping(composite, state);
            }
        }
    }
}
