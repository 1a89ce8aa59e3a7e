/*
 * When both Classes and Context are requested, this middleware records the inheritance graph of
 * every mapped entity into the shared context. Unmapped entities are skipped. Every class and
 * subclass kind gets entries in BaseTypes, DerivedTypes and HbmMappings. Subclass, joined-subclass
 * and union-subclass entities are also linked to the entity their Extends name resolves to: that
 * entity is added as their base, and they are added to its derived set. The mapping stack gives
 * CollectBase the owning mapping and gives CollectHierarchy the mapping name used for resolving
 * Extends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class HierarchyCollector : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            // The combined flag requires both Classes and Context to be set.
            if (context.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context))
            {
                foreach (HbmMapping map in context.Mappings)
                {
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
                // Pushing around the base visit lets every entity inside this mapping see its
                // owner on the stack.
                state = base.VisitHbmMapping(composite, state);
                _mappings.Pop();
                return state;
            }

            public override bool EnterEntityMapping(IEntityMapping composite, CodeContext state)
            {
                // Entities whose Mapped is false are neither collected nor descended into.
                return composite.Mapped;
            }

            // class

            public override CodeContext VisitHbmClass(HbmClass composite, CodeContext state)
            {
                // Root classes have no Extends, so they only get empty entries.
                CollectBase(composite, state);

                return base.VisitHbmClass(composite, state);
            }

            // subclass

            public override CodeContext VisitHbmSubclass(HbmSubclass composite, CodeContext state)
            {
                CollectBase(composite, state);
                // CollectBase must run first so that BaseTypes[composite] exists for
                // CollectHierarchy.
                CollectHierarchy(composite, state);

                return base.VisitHbmSubclass(composite, state);
            }

            // joinedsubclass

            public override CodeContext VisitHbmJoinedSubclass(HbmJoinedSubclass composite, CodeContext state)
            {
                CollectBase(composite, state);
                CollectHierarchy(composite, state);

                return base.VisitHbmJoinedSubclass(composite, state);
            }

            // unionsubclass

            public override CodeContext VisitHbmUnionSubclass(HbmUnionSubclass composite, CodeContext state)
            {
                CollectBase(composite, state);
                CollectHierarchy(composite, state);

                return base.VisitHbmUnionSubclass(composite, state);
            }

            private void CollectBase(IEntityMapping composite, CodeContext state)
            {
                // Each check keeps the first entry, so visiting an entity twice adds nothing.
                if (!state.BaseTypes.ContainsKey(composite))
                {
                    state.BaseTypes.Add(composite, new HashSet<IEntityMapping>());
                }

                if (!state.DerivedTypes.ContainsKey(composite))
                {
                    state.DerivedTypes.Add(composite, new HashSet<IEntityMapping>());
                }

                if (!state.HbmMappings.ContainsKey(composite))
                {
                    state.HbmMappings.Add(composite, _mappings.Peek());
                }
            }

            private void CollectHierarchy(IEntityMapping composite, CodeContext state)
            {
                // Extends is resolved across all mappings, relative to the current mapping's name.
                var (entity, _) = composite.Extends.GetEntityMapping(state.Mappings, _mappings.Peek().Name);
                state.BaseTypes[composite].Add(entity);

                // The base entity may be visited later than its subclass, so its derived set is
                // created here; CollectBase will not replace it because it checks first.
                if (!state.DerivedTypes.ContainsKey(entity))
                {
                    state.DerivedTypes.Add(entity, new HashSet<IEntityMapping>());
                }

                // The HashSet ignores a repeated link.
                state.DerivedTypes[entity].Add(composite);
            }

            private readonly Stack<HbmMapping> _mappings = new Stack<HbmMapping>();
        }
    }
}
