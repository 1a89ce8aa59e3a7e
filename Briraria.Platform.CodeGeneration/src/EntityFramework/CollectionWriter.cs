/*
 * Pipeline step that turns each mapped set into a collection property. The entity class gets an
 * ICollection of the element class, and its interface gets an IEnumerable of the element
 * interface. When classes are generated, the class constructor also fills the collection with an
 * empty HashSet. A new Visitor walks each mapping before the next middleware runs.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    using Metadata.TextFormatter;

    public class CollectionWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            foreach (HbmMapping mapping in codeContext.Mappings)
            {
                mapping.Accept(new Visitor(), codeContext);
            }

            await next(codeContext);
        }

        class Visitor : CodeGenerationVisitor
        {
            public override bool EnterHbmSet(HbmSet leaf, CodeContext state)
            {
                // With an empty component stack, component stays default, so only sets that sit
                // directly on a class, outside any component, and are not polymorphic are visited.
                Components.TryPeek(out HbmComponent component);
                return component == default(HbmComponent) && !leaf.IsPolymorphic;
            }

            public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
            {
                var relationship = ((IRelationship)leaf.ElementRelationship);
                CheckNamespaceName(leaf, relationship.Class, state);
                var (_, interfaceName, typeName) = relationship.Class.MakeInterfaceName(TypeNamespaces.Peek().Name);

                PrefixedTextFormatter formatter = new PrefixedTextFormatter("_");

                CodeNamespace interfaceNamespace = GetInterfaceNamespace();

                Types.Peek()
                    .AddProperty(Classes.Peek(), TypeNamespaces.Peek(), Interfaces.Peek(), interfaceNamespace, leaf.Name,
                        $"ICollection<{typeName}>", formatter.FormatText(leaf.Name), $"IEnumerable<{interfaceName}>",
                        Mappings.Peek().resources, MappedMetaData.Peek(), state);

                // constructor
                if (state.GenerationType.HasFlag(GenerationType.Classes))
                {
                    // First() throws if the class has no constructor yet, so a constructor must
                    // already have been added to the current type.
                    var ctor = Types.Peek().Members.OfType<CodeConstructor>().First();

                    var collectionReference = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), formatter.FormatText(leaf.Name));

                    // The assignment targets the formatted name, the same one passed to
                    // AddProperty, and creates the set with the element class type.
                    ctor.Statements.Add(new CodeAssignStatement(collectionReference, new CodeSnippetExpression($"new HashSet<{typeName}>()")));
                }

                return base.VisitHbmSet(leaf, state);
            }
        }
    }
}
