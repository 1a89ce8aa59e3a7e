/*
 * Base for every adapter built from a mapping. It keeps the owning mapping document, from which
 * the namespace, data-context name and resource type are read, and derives full and C# interface
 * names once a subclass has set Name. Its entity factory walks the Classes, Subclasses,
 * JoinedSubclasses and UnionSubclasses lists, which default to empty and are overridden by
 * containers. It recurses through each created adapter to flatten a whole hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public abstract class TypePartAdapter : ITypePartAdapter
    {
        public abstract bool SupportsName { get; }
        public abstract bool SupportsCSInterface { get; }

        public string Name { get; protected set; }
        public string FullName { get; protected set; }

        public List<EntityBasePropertyInfo> ApiProperties { get; protected set; }

        /// <summary>
        /// Stays empty for adapters whose SupportsCSInterface is false.
        /// </summary>
        public string CSInterfaceName { get; protected set; } = string.Empty;
        public string CSInterfaceFullName { get; protected set; } = string.Empty;

        public HbmMapping OwnerMapping { get; private set; }

        public string ResourceType => OwnerMapping.resources;

        public virtual string Namespace => OwnerMapping.@namespace;

        public string DataContextSourceName => OwnerMapping.context;

        /// <summary>
        /// These default to empty arrays, so the factory methods yield nothing unless an override
        /// supplies nested mappings.
        /// </summary>
        public virtual IEnumerable<HbmClass> Classes { get; } = new HbmClass[0];
        public virtual IEnumerable<HbmSubclass> Subclasses { get; } = new HbmSubclass[0];
        public virtual IEnumerable<HbmJoinedSubclass> JoinedSubclasses { get; } = new HbmJoinedSubclass[0];
        public virtual IEnumerable<HbmUnionSubclass> UnionSubclasses { get; } = new HbmUnionSubclass[0];

        public TypePartAdapter(HbmMapping ownerMapping)
        {
            OwnerMapping = ownerMapping;
        }

        /// <summary>
        /// Derived constructors call this after assigning Name. FullName uses the short-format
        /// naming, while the interface full name uses the ordinary one.
        /// </summary>
        protected virtual void CalculatePropertiesOnCreating()
        {
            // NOTE full name is not full in theory but it is enough for us currently
            if (SupportsName)
            {
                FullName = MetadataNaming.GetTypeFullNameForShortFormat(Namespace, Name);
            }

            if (SupportsCSInterface)
            {
                CSInterfaceName = CSNames.GetCSInterfaceName(Name);
                CSInterfaceFullName = MetadataNaming.GetTypeFullName(Namespace, CSInterfaceName);
            }
        }


        /// <summary>
        /// Empty by default. MetadataAdapter.Build calls it on entities, enums and extensions, and
        /// overrides fill ApiProperties.
        /// </summary>
        public virtual void EnsurePropertiesAndFTGroupsDeep(TypesRegistry registry)
        {
        }


        private IEnumerable<ClassAdapter> CreateClassAdapters()
        {
            return Classes.Select(c => new ClassAdapter(c, OwnerMapping));
        }

        private IEnumerable<SubclassAdapter> CreateSubclassAdapters()
        {
            return Subclasses.Select(c => new SubclassAdapter(c, OwnerMapping));
        }

        public IEnumerable<JoinedSubclassAdapter> CreateJoinedSubclassAdapters()
        {
            return JoinedSubclasses.Select(c => new JoinedSubclassAdapter(c, OwnerMapping));
        }

        public IEnumerable<UnionSubclassAdapter> CreateUnionSubclassAdapters()
        {
            return UnionSubclasses.Select(c => new UnionSubclassAdapter(c, OwnerMapping));
        }
        /// <summary>
        /// The concatenation keeps the order classes, subclasses, joined subclasses, union
        /// subclasses, and is evaluated lazily.
        /// </summary>
        public IEnumerable<EntityAdapter> CreateCurrentLevelEntityHolders()
        {
            return
                CreateClassAdapters()
                    .Concat<EntityAdapter>(CreateSubclassAdapters())
                        .Concat(CreateJoinedSubclassAdapters())
                            .Concat(CreateUnionSubclassAdapters());
        }

        /// <summary>
        /// Walks depth-first, yielding each adapter before its descendants. For example, class A
        /// with subclass B, which has subclass C, followed by class D, yields A, B, C, D.
        /// </summary>
        public IEnumerable<EntityAdapter> CreateAllLevelsEntities()
        {
            foreach (var entityHolder in CreateCurrentLevelEntityHolders())
            {
                yield return entityHolder;
                foreach (var child in entityHolder.CreateAllLevelsEntities())
                {
                    yield return child;
                }
            }
        }
    }
}
