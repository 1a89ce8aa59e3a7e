/*
 * Builds the full adapter model from mapping documents, given as a ready list, as files, as the
 * .hbm.xml content files of a package, or as assembly resources; the constructors only store the
 * mappings. Build must then run once to fill the collections in phases: entity, extension and enum
 * adapters for each document, a registry of entities and enums by full name, links to base
 * entities and extension targets, properties, component classes, key passes, HQL queries,
 * data-context interfaces, root entities and routes. LimitToNamespaces belongs before Build, and
 * GetAllQueryTypes needs ResolversAssembly set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using Briraria.Platform.Common.NuGet;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class MetadataAdapter
    {
        #region Properties

        public IList<HbmMapping> RootMappings { get; private set; }

        /// <summary>
        /// contains classes and subclasses
        /// </summary>
        public List<EntityAdapter> AllEntities { get; private set; }
        public List<ExtensionAdapter> AllExtensions { get; private set; }
        public List<ComponentClassAdapter> AllComponents { get; private set; }
        public List<EnumAdapter> AllEnums { get; private set; }

        public List<HqlQueryAdapter> HqlQueries { get; private set; }

        /// <summary>
        /// Lists entities first, then components; it throws until Build has set both lists.
        /// </summary>
        public IEnumerable<TypeWithPropertiesAdapter> AllTypesWithProperties
        {
            get { return AllEntities.Cast<TypeWithPropertiesAdapter>().Concat(AllComponents); }
        }

        public TypesRegistry Registry { get; private set; }

        public EntityAdapter[] RootEntities { get; private set; }

        public bool WillBeUsedForSchemaGeneration { get; set; } = true;

        /// <summary>
        /// GetAllQueryTypes searches this assembly, so it must be assigned, directly or through
        /// SetResolversAssembly, before that call.
        /// </summary>
        public Assembly ResolversAssembly { get; set; }

        #endregion

        #region Constructors

        public MetadataAdapter(IList<HbmMapping> roots)
        {
            Init(roots);
        }

        public MetadataAdapter(string[] files)
        {
            Init(files);
        }

        public MetadataAdapter(string packageName, string packageVersion)
        {
            var files = ContentFilesProvider.GetContentFiles(packageName, packageVersion, ".hbm.xml");
            Init(files);
        }

        public MetadataAdapter(List<Tuple<Assembly, string>> resources)
        {
            var docAggregator = new MappingDocumentAggregator();

            // Each tuple pairs an assembly with the name of a resource inside it.
            foreach (var item in resources)
            {
                docAggregator.Add(item.Item1, item.Item2);
            }

            var mappings = docAggregator.List();
            Init(mappings);
        }
        void Init(string[] files)
        {
            //Make MetadataAdapter from HbmMapping collection
            var docAggregator = new MappingDocumentAggregator();

            foreach (var file in files)
            {
                docAggregator.Add(file);
            }

            var mappings = docAggregator.List();

            Init(mappings);
        }

        /// <summary>
        /// Only stores the mappings; no adapters exist until Build runs.
        /// </summary>
        void Init(IList<HbmMapping> rootMappings)
        {
            RootMappings = rootMappings;
        }

        #endregion


        private void CreateAndSetDataContextInterfaces()
        {
            // HQL queries are included, so this must run after CreateHqlQueries; a null
            // data-context name would make ToDictionary throw.
            foreach (var grouppedByNamespaceTypes in AllTypesWithProperties.Concat(HqlQueries).GroupBy(t => t.Namespace))
            {
                // Types in one namespace that share a data-context name get the same CSTypeInfo
                // instance. For example, three types with contexts X, X and Y produce two
                // interfaces.
                var distinctInterfaceDefinitions =
                    grouppedByNamespaceTypes.Select(t => t.DataContextSourceName).Distinct();
                
                var interfaceByDataContextName = distinctInterfaceDefinitions.ToDictionary(
                    dataContextSrcName => dataContextSrcName,
                    dataContextSrcName => new CSTypeInfo(
                        CSNames.GetCSInterfaceName(dataContextSrcName),
                        grouppedByNamespaceTypes.Key,
                        false
                    )
                    {
                        DefaultVariableName = dataContextSrcName.ToFLLC()
                    } 
                );

                foreach (var item in grouppedByNamespaceTypes)
                {
                    item.DataContextInterface = interfaceByDataContextName[item.DataContextSourceName];
                }
            }
        }

        private void CreateAllTypeAdaptersExceptComponents()
        {
            // The lists are collected locally and assigned together, so the properties change only
            // after every document succeeds.
            var allEntities = new List<EntityAdapter>();
            var allExtensions = new List<ExtensionAdapter>();
            var allEnums = new List<EnumAdapter>();

            foreach (var mapping in RootMappings)
            {
                var rootContainer = new RootContainer(mapping);

                allEntities.AddRange(rootContainer.CreateAllLevelsEntities());
                allExtensions.AddRange(rootContainer.CreateExtensionAdaptersDeep());
                allEnums.AddRange(rootContainer.CreateEnums());
            }

            AllEntities = allEntities;
            AllExtensions = allExtensions;
            AllEnums = allEnums;
        }

        private void CreateComponentClassAdapters()
        {
            AllComponents = new List<ComponentClassAdapter>();
            // AllComponents is still empty at this point, so the seed list holds only the
            // component properties of entities.
            var componentPIs =
                AllEntities.SelectMany(e => e.ApiProperties)
                    .Concat(AllComponents.SelectMany(c => c.ApiProperties))
                    .OfType<ComponentPropertyInfo>().ToList();

            // Count is re-read on each pass because the list grows: a new component's own
            // component properties are appended, so nested components are reached. For example,
            // Address inside Order is found first, then Geo inside Address.
            for (var i = 0; i < componentPIs.Count; i++)
            {
                var prop = componentPIs[i];

                if (prop.ComponentClass == null)
                {
                    // Components are shared by full class name, so a second property of the same
                    // class reuses the existing adapter.
                    var componentClass = AllComponents.FirstOrDefault(p => p.FullName == prop.FullClassName);

                    if (componentClass == null)
                    {
                        componentClass = new ComponentClassAdapter(prop.Raw, prop.Owner.OwnerMapping);
                        // Properties must be computed before they are scanned for nested
                        // components.
                        componentClass.EnsurePropertiesAndFTGroupsDeep(Registry);
                        componentPIs.AddRange(componentClass.ApiProperties.OfType<ComponentPropertyInfo>());
                        AllComponents.Add(componentClass);
                    }

                    prop.ComponentClass = componentClass;
                }

            }
        }

        private void CreateHqlQueries()
        {
            var hqlQueries = new List<HqlQueryAdapter>();
            foreach (var mapping in RootMappings)
            {
                var rootContainer = new RootContainer(mapping);
                // Query adapters look up their return entity, so Registry must already exist.
                hqlQueries.AddRange(rootContainer.CreateQueries(Registry));
            }
            HqlQueries = hqlQueries;
        }

        public void LimitToNamespaces(params string[] namespaces)
        {
            // Call this before Build; with no arguments every mapping is removed.
            RootMappings = RootMappings.Where(rm => namespaces.Contains(rm.@namespace)).ToList();
        }


        /// <summary>
        /// Call Build before starting using MetadataAdapter
        /// </summary>
        public void Build()
        {
            CreateAllTypeAdaptersExceptComponents();

            // Only entities and enums enter the registry, and two of them sharing a full name make
            // ToDictionary throw.
            IList<TypePartAdapter> allTypeAdaptersWithProperties =
                AllEntities.Cast<TypePartAdapter>().Concat(AllEnums).ToList();
            var allTAsDictionary =
                allTypeAdaptersWithProperties.ToDictionary(t => t.FullName, t => t);
            Registry = new TypesRegistry(allTAsDictionary);

            AllEntities.ForEach(e => e.EnsureBaseEntity(Registry));

            // Besides resolving targets, this adds each extension to its targets' Extensions
            // lists.
            foreach (var e in AllExtensions)
                e.EnsureTargets(Registry);

            foreach (var typeAdapter in allTypeAdaptersWithProperties.Concat(AllExtensions))
                typeAdapter.EnsurePropertiesAndFTGroupsDeep(Registry);

            // Needs the entity ApiProperties filled by the previous loop.
            CreateComponentClassAdapters();

            // Each key pass runs over every entity and component before the next pass starts.
            foreach (var typeWithPA in AllTypesWithProperties)
                typeWithPA.FindAndEnsureAlternativePKs();

            foreach (var typeWithPA in AllTypesWithProperties)
                typeWithPA.EnsureXToOneUsedKeysAndFKProps();

            foreach (var typeWithPA in AllTypesWithProperties)
                typeWithPA.EnsureOneToOneLinkedEntityUsedKey();

            CreateHqlQueries();

            CreateAndSetDataContextInterfaces();

            // Relies on the BaseEntity values set by EnsureBaseEntity above.
            RootEntities = AllEntities.Where(e => e.BaseEntity == null).ToArray();

            foreach (var ent in AllEntities)
                ent.EnsureHandleRoutesDeep();
        }

        public IEnumerable<Type> GetAllQueryTypes()
        {
            // For a root mapping named Sales, the type Sales._Query is looked up. Names without
            // such a type are skipped, and duplicate names are checked only once.
            foreach (var resolverRootClassName in RootMappings.Select(cl => cl.Name)
                .Distinct())
            {
                var queryResolverTypeName = $"{resolverRootClassName}._Query";
                var queryResolverType = ResolversAssembly.GetType(queryResolverTypeName);
                if (queryResolverType != null)
                    yield return queryResolverType;
            }
        }

        public void SetResolversAssembly<T>()
        {
            ResolversAssembly = typeof(T).Assembly;
        }

        /// <summary>
        /// Requires Build. Throws on the first loader name seen twice and names both entities,
        /// including when one entity lists the same name twice.
        /// </summary>
        public void CheckLoaderNameDuplicates()
        {
            //LoaderName -> root class
            var entityByLoaderName = new Dictionary<string, EntityAdapter>();
            foreach (var entity in AllEntities)
            {
                foreach (var loaderConfigName in entity.DataLoaderConfigNames)
                {
                    if (entityByLoaderName.ContainsKey(loaderConfigName))
                        throw new BuildSchemaException(Resources.LoaderNameAlreadyExists.F(loaderConfigName, entityByLoaderName[loaderConfigName].Name + ", " + entity.Name));
                    
                    entityByLoaderName.Add(loaderConfigName, entity);
                }
            }
        }

    }
}
