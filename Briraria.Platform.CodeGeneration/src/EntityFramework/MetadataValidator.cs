/*
 * Walks every mapping and checks that each MetaId is unique across the whole compile unit. It
 * records where each id was first seen in the compile unit's UserData and, when an execution
 * context is present, logs a build-stopping error for any later repeat. A fresh Visitor is used
 * per mapping, but the UserData dictionary is shared, so a duplicate in two different mappings is
 * still caught. The visitor keeps stacks of the enclosing mapping and class so each id's location
 * can be written as Mapping.Entity.Property. Scalar properties carrying collection access flags
 * get a warning, and the context then passes to the next middleware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class MetadataValidator : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Middleware.Delegate<CodeContext> next)
        {
            foreach (var mapping in codeContext.Mappings)
                mapping.Accept(new Visitor(), codeContext);

            await next(codeContext);
        }

        class Visitor : Visitor<CodeContext>
        {
            /// <summary>
            /// The push and pop pairs in the visit methods keep these stacks matching the current
            /// nesting, so a child always sees its innermost enclosing mapping and class.
            /// </summary>
            readonly Stack<IEntityMapping> _classes = new Stack<IEntityMapping>();
            readonly Stack<IComponent> _components = new Stack<IComponent>();
            readonly Stack<HbmMapping> _mappings = new Stack<HbmMapping>();

            public override CodeContext VisitHbmMapping(HbmMapping composite, CodeContext state)
            {
                _mappings.Push(composite);
                Validate(composite, state);
                state = base.VisitHbmMapping(composite, state);
                _mappings.Pop();
                return state;
            }

            public override CodeContext VisitHbmExtensionSubclass(HbmExtensionSubclass composite, CodeContext state)
            {
                _classes.Push(composite);
                Validate(composite, state);
                state = base.VisitHbmExtensionSubclass(composite, state);
                _classes.Pop();
                return state;
            }

            public override CodeContext VisitEntityMapping(IEntityMapping composite, CodeContext state)
            {
                _classes.Push(composite);
                Validate(composite, state);
                state = base.VisitEntityMapping(composite, state);
                _classes.Pop();
                return state;
            }

            public override CodeContext VisitHbmComponent(HbmComponent composite, CodeContext state)
            {
                _components.Push(composite);
                Validate(composite, state);
                state = base.VisitHbmComponent(composite, state);
                _components.Pop();
                return state;
            }

            public override CodeContext VisitProperty(IProperty leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitProperty(leaf, state);
            }

            public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmSet(leaf, state);
            }

            public override CodeContext VisitHbmAny(HbmAny leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmAny(leaf, state);
            }

            public override CodeContext VisitHbmManyToOne(HbmManyToOne leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmManyToOne(leaf, state);
            }

            public override CodeContext VisitHbmQuery(HbmQuery leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmQuery(leaf, state);
            }

            public override CodeContext VisitHbmOneToOne(HbmOneToOne leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmOneToOne(leaf, state);
            }

            public override CodeContext VisitHbmEnum(HbmEnum leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmEnum(leaf, state);
            }

            public override CodeContext VisitHbmSqlQuery(HbmSqlQuery leaf, CodeContext state)
            {
                Validate(leaf, state);
                return base.VisitHbmSqlQuery(leaf, state);
            }

            /// <summary>
            /// A mapping's location is just its namespace, with no entity or property part.
            /// </summary>
            private static void Validate(HbmMapping composite, CodeContext state)
            {
                Validate(composite.MetaId, new IdLocation { Mapping = composite.@namespace }, state);
            }

            private void Validate(IEntityMapping composite, CodeContext state)
            {
                // Takes the innermost mapping being visited, which supplies the namespace part of
                // the location.
                _mappings.TryPeek(out var metaMapping);

                Validate(composite.MetaId, new IdLocation { Mapping = metaMapping.@namespace, Entity = composite.Name }, state);
            }

            private void Validate(IComponent component, CodeContext state)
            {
                _mappings.TryPeek(out var metaMapping);
                _classes.TryPeek(out var metaClass);

                // Entity is null when no class encloses the component, and ToString then drops
                // that segment: Sales.Total instead of Sales.Order.Total.
                var current = new IdLocation { Mapping = metaMapping.@namespace, Entity = metaClass?.Name, Property = component.Name };

                Validate(component.MetaId, current, state);

                // Runs after the id check, so a duplicate id and a bad access flag are both
                // reported for the same component.
                ValidatePropertyApiAccess(component, state, current);
            }

            /// <summary>
            /// Example: the first object with id A is stored under key A, and a second with id A
            /// finds that entry and the message names both locations. The stored location is never
            /// replaced, so a third repeat is also reported against the first.
            /// </summary>
            private static void Validate(string id, IdLocation current, CodeContext state)
            {
                // The dictionary indexer yields null for an unknown key, which marks the first
                // sighting.
                var firstLocation = (IdLocation)state.CompileUnit.UserData[id];
                if (firstLocation == null)
                {
                    state.CompileUnit.UserData.Add(id, current);
                    return;
                }

                var message = $"The \"id\" attribute with value {id} is not unique, it is repeated in {firstLocation} and {current}.";

                // Without an execution context the duplicate goes unreported and the walk
                // continues.
                state.GeneratorExecutionContext?.LogErrorAndStopBuild(message);
            }

            private static void ValidatePropertyApiAccess(IComponent component, CodeContext state, IdLocation location)
            {
                // Only objects that are both API-accessible and scalar properties are checked. Any
                // one of the Add, Remove, Update or Query flags is enough for the warning, which
                // does not stop the build.
                if (component is IApiAccessibleProperty apiAccessibleProperty && component is IProperty)
                {
                    if (apiAccessibleProperty.ApiAccess.HasFlag(HbmPropertyApiAccess.Add) ||
                        apiAccessibleProperty.ApiAccess.HasFlag(HbmPropertyApiAccess.Remove) ||
                        apiAccessibleProperty.ApiAccess.HasFlag(HbmPropertyApiAccess.Update) ||
                        apiAccessibleProperty.ApiAccess.HasFlag(HbmPropertyApiAccess.Query))
                    {
                        var message = $"The scalar property '{location}' contains the access flags '{apiAccessibleProperty.ApiAccess}' of the collection property.";

                        state.GeneratorExecutionContext?.LogWarning(message, Warning.Validation);
                    }
                }
            }
        }

        /// <summary>
        /// Describes where an id occurs; it is only used to build messages through ToString.
        /// </summary>
        class IdLocation
        {
            public string Mapping { get; set; }
            public string Entity { get; set; }
            public string Property { get; set; }

            public override string ToString()
            {
                // Each dot is added only when the following part is non-null, and appending null
                // adds nothing. Mapping Sales, Entity Order, Property Total gives
                // Sales.Order.Total, and Mapping alone gives Sales.
                var builder = new StringBuilder();

                builder.Append(Mapping);

                if (Entity != null)
                    builder.Append(".");

                builder.Append(Entity);

                if (Property != null)
                    builder.Append(".");

                builder.Append(Property);

                return builder.ToString();
            }
        }
    }
}
