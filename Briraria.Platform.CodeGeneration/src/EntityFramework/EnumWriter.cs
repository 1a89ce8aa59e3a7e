/*
 * When the Interfaces flag is requested, this middleware walks each mapping and emits a public
 * CodeDOM enum for every HbmEnum. Each enum goes into the compile-unit namespace whose name equals
 * the mapping's namespace. The private visitor keeps three stacks: the current mapping, its target
 * namespace, and the enum being filled. Nested visits read their context from the tops of these
 * stacks. Each HbmValue becomes a field initialised with its value and given comments and a
 * Display attribute. The context is passed to the next middleware whether or not enums were
 * written.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class EnumWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            if (context.GenerationType.HasFlag(GenerationType.Interfaces))
            {
                foreach (HbmMapping map in context.Mappings)
                {
                    // A fresh visitor per mapping means its stacks always start empty.
                    map.Accept(new Visitor(), context);
                }
            }
            await next(context);
        }

        private class Visitor : Visitor<CodeContext>
        {
            public override CodeContext VisitHbmMapping(HbmMapping composite, CodeContext state)
            {
                _mappings.Push(composite);

                // The target namespace must already be in the compile unit; First throws when no
                // namespace has the mapping's namespace name.
                var codeNamespace = state.CompileUnit.Namespaces.Cast<CodeNamespace>().First(n => n.Name == composite.@namespace);
                _namespaces.Push(codeNamespace);
                
                foreach (HbmEnum hbmEnum in composite.Enums)
                {
                    hbmEnum.Accept(this, state);
                }

                // Pops mirror the pushes above so the stacks are empty again after each mapping.
                _namespaces.Pop();

                _mappings.Pop();
                return state;
            }

            public override bool EnterHbmEnum(HbmEnum composite, CodeContext state)
            {
                // The name check covers every type in every namespace, not just the target one, so
                // any existing type with the same name, such as a class, stops the enum from being
                // generated.
                if (state.CompileUnit.Namespaces.Cast<CodeNamespace>().Any(
                        n => n.Types.Cast<CodeTypeDeclaration>().Any(t => t.Name == composite.Name)))
                {
                    return false;
                }

                // Enums with unused names fall through to the base decision.
                return base.EnterHbmEnum(composite, state);
            }

            public override CodeContext VisitHbmEnum(HbmEnum composite, CodeContext state)
            {
                var codeNamespace = _namespaces.Peek();
                var type = state.CreateTypeDeclaration(
                    codeNamespace, name: composite.Name, _mappings.Peek());
                type.IsEnum = true;
                type.TypeAttributes = TypeAttributes.Public;

                type.AddComments(_mappings.Peek().resources, state, type.Name);

                // Mappings marked as flags get a [Flags] attribute on the generated enum.
                if (composite.flags)
                {
                    type.CustomAttributes.Add(new CodeAttributeDeclaration("Flags"));
                }

                _types.Push(type);
                // The base visit reaches the enum's values, which read the enum declaration from
                // the top of _types, so the push must come first.
                state = base.VisitHbmEnum(composite, state);
                _types.Pop();

                return state;
            }

            public override CodeContext VisitHbmValue(HbmValue leaf, CodeContext state)
            {
                var type = _types.Peek();

                // The field's type name is the enum's own name, and its initialiser is the mapped
                // value1.
                var value = new CodeMemberField(type.Name, leaf.Name)
                {
                    InitExpression = new CodePrimitiveExpression(leaf.value1),
                };
                type.Members.Add(value);

                value.AddComments(_mappings.Peek().resources, state, type.Name);
                // The Display attribute keys are built from the enum name and the field name.
                value.AddDisplayNameAttribute(_namespaces.Peek(), type, _mappings.Peek().resources, state);

                return base.VisitHbmValue(leaf, state);
            }

            /// <summary>
            /// These stacks hold the enclosing mapping, namespace and enum type for the visit
            /// methods, which only receive the node and the shared context.
            /// </summary>
            private readonly Stack<HbmMapping> _mappings = new Stack<HbmMapping>();
            private readonly Stack<CodeNamespace> _namespaces = new Stack<CodeNamespace>();
            private readonly Stack<CodeTypeDeclaration> _types = new Stack<CodeTypeDeclaration>();
        }
    }
}
