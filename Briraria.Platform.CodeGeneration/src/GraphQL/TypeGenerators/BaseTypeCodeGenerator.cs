/*
 * Abstract base for generators that emit CodeDom code for one type adapter, holding the target
 * compile unit, the type and the shared CodeContext. EnsureUsings adds the namespace imports that
 * match the requested content flags. GenerateLinkedEntityMethods walks the type's API properties
 * and, for each relation kind, emits data-access methods through the passed QueryCodeGenerator. It
 * emits resolver methods through _linkedEntitiesResolverGenerator, which a derived class must
 * assign before that call.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL.Mutations;
using static Briraria.Platform.CodeGeneration.GraphQL.Constants;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;

namespace Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators
{
	public abstract class BaseTypeCodeGenerator : ITypeCodeGenerator
	{
		public CodeCompileUnit Unit { get; set; }

		public TypeWithPropertiesAdapter Type { get; protected set; }

		/// <summary>
		/// The constructor does not set this, and every relation branch below uses it, so it has to
		/// be assigned before GenerateLinkedEntityMethods runs.
		/// </summary>
		protected LinkedEntityResolverCodeGenerator _linkedEntitiesResolverGenerator;

		protected CodeContext State;

		public BaseTypeCodeGenerator(CodeCompileUnit unit, TypeWithPropertiesAdapter type, CodeContext state)
		{
			State = state;
			Unit = unit;
			Type = type;
		}

		/// <summary>
		/// Dispatches on the runtime kind of the property: sets split into one-to-many and
		/// many-to-many, followed by many-to-one, many-to-any, one-to-one and HQL-query properties.
		/// Any other kind, or a set with another item kind, emits nothing.
		/// </summary>
		private void GenerateLinkedEntityMethods(EntityBasePropertyInfo propInfo, QueryCodeGenerator queryGenerator)
		{
			if (propInfo is EntitySetInfo)
			{
				var set = ((EntitySetInfo)propInfo).Set;
				if (((EntitySetInfo)propInfo).Set.Item is HbmOneToMany)
				{
					var linkedEntity = ((EntitySetInfo)propInfo).LinkedEntity;
					// The set's key column names are resolved to the linked entity's properties,
					// and those form the foreign key back to this type.
					var entityFKs = set.Key.Columns.Select(c => c.name);

					var FKProperties = linkedEntity.GetPropertiesFor(entityFKs);

					AltPKInfo parentAltPK = null;

					// When the set names a referenced property, an alternative key for it is
					// ensured on this type and passed to the generated methods; otherwise null is
					// passed.
					if (((EntitySetInfo)propInfo).PropertyRefName.HasValue())
					{
						parentAltPK = Type.EnsureAlternativePKFor(((EntitySetInfo)propInfo).PropertyRefName);
					}

					queryGenerator.AddGetLinkedEntitiesByParentPkQueryable(Type, propInfo, linkedEntity, FKProperties, parentAltPK);

					queryGenerator.AddGetLinkedEntitiesByParentPKsMethod(Type, propInfo, linkedEntity, FKProperties, parentAltPK, true);

					queryGenerator.AddGetLinkedEntitiesLookupByParentPKsMethod(Type, propInfo, linkedEntity, FKProperties, parentAltPK);

					queryGenerator.AddGetLinkedEntitiesConnectionByParentPKMethod(Type, propInfo, linkedEntity, parentAltPK);

					queryGenerator.AddGetSelectManyEntitiesByFk(Type, propInfo, linkedEntity, FKProperties, parentAltPK);

					queryGenerator.AddGetLinkedEntitiesBatchingConnectionByParentPKMethod(Type, propInfo, linkedEntity, FKProperties, parentAltPK);

					_linkedEntitiesResolverGenerator.AddGetOneToManyEntitiesResolverMethod(propInfo, linkedEntity, parentAltPK);
				}
				else if (((EntitySetInfo)propInfo).Set.Item is HbmManyToMany)
				{
					var linkedEntity = ((EntitySetInfo)propInfo).LinkedEntity;

					AltPKInfo parentAltPK = null;

					if (((EntitySetInfo)propInfo).PropertyRefName.HasValue())
					{
						parentAltPK = Type.EnsureAlternativePKFor(((EntitySetInfo)propInfo).PropertyRefName);
					}

					queryGenerator.AddGetLinkedEntitiesByPksForManyToManyConnection(Type, propInfo, linkedEntity, parentAltPK);
					// This batched loader always keys on this type's own primary key and gets no
					// alternative key, unlike the other many-to-many methods.
					queryGenerator.AddGetLinkedEntitiesByParentPKsMethod(Type, propInfo, linkedEntity, Type.PK.Properties, null, true);
					queryGenerator.AddGetLinkedEntitiesLookupByOwnerEntitiesPKsMethod(Type, propInfo, linkedEntity, parentAltPK);
					queryGenerator.AddGetLinkedEntitiesByOwnerPksDictionaryPKMethod(Type, propInfo, linkedEntity, parentAltPK);
					// Many-to-many reuses the one-to-many resolver method, so only the query
					// methods differ between the two set kinds.
					_linkedEntitiesResolverGenerator.AddGetOneToManyEntitiesResolverMethod(propInfo, linkedEntity, parentAltPK);
				}
			}
			else if (propInfo is EntityManyToOneInfo)
			{
				_linkedEntitiesResolverGenerator.AddResolveManyToOneMethod((EntityManyToOneInfo)propInfo);
			}
			else if (propInfo is EntityManyToAnyInfo)
			{
				queryGenerator.AddGetOwnerByUniqueProperty((EntityManyToAnyInfo)propInfo);
				_linkedEntitiesResolverGenerator.AddResolveManyToAnyMethod((EntityManyToAnyInfo)propInfo);
			}
			else if (propInfo is EntityOneToOneInfo)
			{
				_linkedEntitiesResolverGenerator.AddResolveOneToOneMethod((EntityOneToOneInfo)propInfo);
			}
			else if (propInfo is EntityHqlQueryInfo)
			{
				var hql = (EntityHqlQueryInfo)propInfo;

				// Multi-row HQL gets collection loaders and the one-to-many resolver. Single-row
				// HQL passes false as the last flag, adds a single-result method and uses the
				// one-to-one resolver.
				if (!hql.SingleRow)
				{
					queryGenerator.AddGetLinkedEntitiesByParentPKsMethod(Type, hql, hql.LinkedEntity, Type.PK.Properties, null, true);
					queryGenerator.AddGetLinkedEntitiesByParentPkQueryable(Type, hql);
					queryGenerator.AddGetLinkedEntitiesLookupByParentPKsMethod(Type, hql);
					queryGenerator.AddGetLinkedEntitiesBatchingConnectionByParentPkMethod(Type, hql);
					_linkedEntitiesResolverGenerator.AddGetOneToManyEntitiesResolverMethod(hql);
				}
				else
				{
					queryGenerator.AddGetLinkedEntitiesByParentPKsMethod(Type, hql, hql.LinkedEntity, Type.PK.Properties, null, false);
					queryGenerator.AddGetLinkedEntitiesByParentPkQueryable(Type, hql);
					queryGenerator.AddGetLinkedEntitiesForHqlQuerySingle(Type, hql);
					_linkedEntitiesResolverGenerator.AddResolveOneToOneMethod(hql);
				}
			}
		}

		/// <summary>
		/// The query generator is optional, but GenerateLinkedEntityMethods dereferences it for
		/// sets, many-to-any and HQL properties, so it must be non-null before that call when such
		/// properties exist.
		/// </summary>
		public abstract void Generate(GenerationContentType contentType, CodeNamespace codeNamespace, QueryCodeGenerator queryGeneratorIfNeeded = null);

		protected void EnsureUsings(CodeNamespace codeNamespace, GenerationContentType contentType)
		{
			// Flags are tested with bitwise AND, so a combined value selects each optional group
			// whose bits it contains.
			var generateFilters = (contentType & GenerationContentType.Filters) != 0;

			var generateResolvers = (contentType & GenerationContentType.ResolversAndOther) != 0;

			// These are imported whatever the content type.
			var ordinaryUsings = new List<String>
			{
				"System",
				"System.Collections.Generic",
				"Briraria.Platform.Storage.Attributes",
			};

			var resolversUsings = new List<string>
			{
				"System.Linq",
				"System.Threading",
				"System.Threading.Tasks",
				"Microsoft.Extensions.DependencyInjection",
				"Microsoft.EntityFrameworkCore",
				"global::GraphQL",
				"global::GraphQL.Resolvers",
				"global::GraphQL.DataLoader",
				"Briraria.Platform.GraphQL.Connections",
				"Briraria.Platform.Storage",
				"Briraria.Platform.Storage.Extensions",
				"Briraria.Platform.Storage.Filters",
				"Briraria.Platform.Storage.Middleware",
				"Briraria.Platform.GraphQL.Mutations",
				"Briraria.Platform.GraphQL.Services.Common",
				"Briraria.Platform.GraphQL.Services.DataLoaders",
				"Briraria.Platform.GraphQL.Services.Extensions",
				"Briraria.Platform.GraphQL.Services.Queries",
				"Briraria.Platform.GraphQL.Services.ResolveFieldContexts",
				"Briraria.Platform.GraphQL.Services.Resolvers",
				"Briraria.Platform.GraphQL.Services.Mutations",
				"Briraria.Platform.GraphQL.Services.Types.PagingTypes.DataObjects",
				"Briraria.Platform.GraphQL.Services.Interfaces",
				"Briraria.Platform.GraphQL.Services.Types",
				"Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations",
				"Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions",
			};

			var filtersUsings = new List<String>
			{
				"Briraria.Platform.Storage.Filters.Attributes",
				"Briraria.Platform.Storage.Filters.Abstractions",
				"Briraria.Platform.Storage.Filters.OperationSets",
				"System.Linq.Expressions",
			};

			var usingsToEnsure = new List<String>(ordinaryUsings);

			if (generateFilters)
			{
				usingsToEnsure.AddRange(filtersUsings);
			}

			if (generateResolvers)
			{
				usingsToEnsure.AddRange(resolversUsings);
			}

			// Sorting keeps the import order stable regardless of which groups were added, and the
			// lists as shown share no entries.
			usingsToEnsure.Sort();

			usingsToEnsure.ForEach(n =>
			{
				codeNamespace.Imports.Add(new CodeNamespaceImport(n));
			});
		}

		/// <summary>
		/// Runs the per-property dispatch for each API property, in the order the adapter yields
		/// them.
		/// </summary>
		protected void GenerateLinkedEntityMethods(QueryCodeGenerator queryGenerator)
		{
			foreach (var propInfo in Type.ApiProperties)
			{
				GenerateLinkedEntityMethods(propInfo, queryGenerator);
			}
		}
	}
}
