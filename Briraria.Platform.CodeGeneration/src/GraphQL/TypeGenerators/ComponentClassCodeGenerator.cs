/*
 * Emits the GraphQL support code for a component class according to the requested content flags.
 * ResolversAndOther adds an order-item class, a linked-entity resolver class with its methods, and
 * mutation types. Filters adds a filter class. Imports, State, the linked-entity generator field
 * and GenerateLinkedEntityMethods come from BaseTypeCodeGenerator.
 */
using System;
using System.CodeDom;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.Filters;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators
{
    public class ComponentClassCodeGenerator : BaseTypeCodeGenerator
    {
        /// <summary>
        /// The constructor passes a ComponentClassAdapter as the base Type, so this cast holds.
        /// </summary>
        public ComponentClassAdapter ComponentClass => (ComponentClassAdapter)Type;

        public ComponentClassCodeGenerator(ComponentClassAdapter componentClass, CodeCompileUnit unit, CodeContext state)
            : base (unit, componentClass, state)
        {
        }

        public override void Generate(GenerationContentType contentType, CodeNamespace codeNamespace, QueryCodeGenerator queryGeneratorIfNeeded = null)
        {
            bool includeWithFilters = contentType.HasFlag(GenerationContentType.Filters);
            bool includeWithResolvers = contentType.HasFlag(GenerationContentType.ResolversAndOther);

            this.EnsureUsings(codeNamespace, contentType);

            if (includeWithResolvers)
            {
                var orderItemGenerator = new OrderItemCodeGenerator(codeNamespace, ComponentClass);
                orderItemGenerator.AddClass();
            }

            if (includeWithFilters)
            {
                var filterGenerator = new FilterCodeGenerator(codeNamespace, ComponentClass);
                filterGenerator.AddClass();
            }

            if (includeWithResolvers)
            {
                // The base-class field is assigned here, just before GenerateLinkedEntityMethods
                // runs.
                _linkedEntitiesResolverGenerator = new LinkedEntityResolverCodeGenerator(codeNamespace, ComponentClass, State);
                _linkedEntitiesResolverGenerator.EnsureClass();

                GenerateLinkedEntityMethods(queryGeneratorIfNeeded);

                var mutationGenerator = new MutationTypesGenerator(codeNamespace, ComponentClass);
                mutationGenerator.GenerateAll();
            }
        }
    }
}
