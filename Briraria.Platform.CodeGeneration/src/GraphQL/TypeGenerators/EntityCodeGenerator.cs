/*
 * Emits the GraphQL code for one entity. The order-item and filter classes are generated according
 * to the content flags for every entity. Only mapped entities with resolvers requested go on to
 * get primary-key comparers, list and connection query methods on the shared QueryCodeGenerator,
 * list and by-PK resolvers, linked-entity resolvers and mutation types.
 */
using System;
using System.CodeDom;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.Filters;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;

namespace Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators
{
    public class EntityCodeGenerator : BaseTypeCodeGenerator
    {
        /// <summary>
        /// Kept on the instance after Generate. The filter and order-item generators are created
        /// only when their flags are set, so either field stays null otherwise.
        /// </summary>
        private OrderItemCodeGenerator _orderByItemCodeGenerator;
        private FilterCodeGenerator _filterCodeGenerator;

        public EntityAdapter Entity => (EntityAdapter)Type;

        public EntityCodeGenerator(EntityAdapter entity, CodeCompileUnit unit, CodeContext state) : base(unit, entity, state)
        {
        }

        /// <summary>
        /// The order-item and filter classes and the imports are added before the Mapped check, so
        /// unmapped entities still get them and then return early.
        /// </summary>
        public override void Generate(GenerationContentType contentType, CodeNamespace codeNamespace, QueryCodeGenerator queryGeneratorIfNeeded = null)
        {
            bool includeWithFilters = contentType.HasFlag(GenerationContentType.Filters);
            bool includeWithResolvers = contentType.HasFlag(GenerationContentType.ResolversAndOther);


            if (includeWithResolvers)
            {
                _orderByItemCodeGenerator = new OrderItemCodeGenerator(codeNamespace, Entity);
                _orderByItemCodeGenerator.AddClass();
            }

            if (includeWithFilters)
            {
                _filterCodeGenerator = new FilterCodeGenerator(codeNamespace, Entity);
                _filterCodeGenerator.AddClass();
            }

            EnsureUsings(codeNamespace, contentType);

            if (!Entity.Mapped)
                return;

            if (includeWithResolvers)
            {
                // One comparer generator per primary key. EnsureTypeIfNeeded lets keys that need
                // no new type, or already have one, add nothing.
                foreach (BasePKInfo pk in Entity.AllPKs)
                {
                    var pkComparerGen = new PrimaryKeyComparerGenerator(codeNamespace, pk);
                    pkComparerGen.EnsureTypeIfNeeded();
                }
            }

            if (includeWithResolvers)
            {
                // A query generator is required only for a mapped entity with resolvers requested.
                // Other calls return earlier or skip this block, so they may pass null.
                if (queryGeneratorIfNeeded == null)
                    throw new ArgumentNullException(nameof(queryGeneratorIfNeeded));

                queryGeneratorIfNeeded.AddGetEntitiesMethod(Entity);
                queryGeneratorIfNeeded.AddGetEntitiesConnectionMethod(Entity);

                // One by-PK method is ensured per key. The Ensure call lets several keys or
                // entities share an existing method.
                foreach (BasePKInfo pk in Entity.AllPKs)
                    queryGeneratorIfNeeded.EnsureGetEntitiesByPKsMethod(pk);

                var listResolverGen = new EntityListResolverCodeGenerator(codeNamespace, Entity, State);
                listResolverGen.EnsureClass();
                listResolverGen.AddMethodsForEntity();

                var itemResolverGen = new EntityByPKResolverCodeGenerator(codeNamespace, Entity, State);
                itemResolverGen.EnsureClass();
                itemResolverGen.AddResolveEntityByPKMethod();

                _linkedEntitiesResolverGenerator = new LinkedEntityResolverCodeGenerator(codeNamespace, Entity, State);
                _linkedEntitiesResolverGenerator.EnsureClass();

                GenerateLinkedEntityMethods(queryGeneratorIfNeeded);

                var mutationGenerator = new MutationTypesGenerator(codeNamespace, Entity);
                mutationGenerator.GenerateAll();
            }
        }
    }
}
