/*
 * Adapts a mapped component, a value type described inside an owner mapping, into the
 * type-with-properties model, with no key, no base type, no derived types and no full-text groups.
 * The constructor splits the component's class string into namespace and name, installs a NoPKInfo
 * and runs the shared creation step. Properties are built only on the first
 * EnsurePropertiesAndFTGroupsDeep call, which also creates the lazy nullability flag. That call
 * must therefore happen before IsApiNullable is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class ComponentClassAdapter : TypeWithPropertiesAdapter
    {
        private readonly IPropertiesContainerMapping _source;
        private readonly string _overriddenNamespace;

        /// <summary>
        /// Uses the namespace taken from the component's class string when it has a value,
        /// otherwise the namespace the base class derives from the owner mapping.
        /// </summary>
        public override string Namespace => !_overriddenNamespace.HasValue() ? base.Namespace : _overriddenNamespace;

        public override string PluralName => null;
        public override bool SupportsPluralName => false;

        public IGqlComponentClassAdapter GqlComponentClass { get; set; }

        public bool IsApiNullable => _isApiNullable.Value;

        /// <summary>
        /// One shared empty array, so every component reports no derived types without allocating.
        /// </summary>
        private static readonly TypeWithPropertiesAdapter[] _derivedTypes = new TypeWithPropertiesAdapter[0];

        /// <summary>
        /// A component has no base type, so the including-base list is the very same list instance
        /// as ApiProperties.
        /// </summary>
        public override List<EntityBasePropertyInfo> ApiPropertiesIncludingBase => ApiProperties;

        private static readonly List<FTGroupInfo> FTGroupEmptyList = new List<FTGroupInfo>();

        /// <summary>
        /// The getter always returns the shared empty list and the setter discards any assignment,
        /// so components never gain full-text groups.
        /// </summary>
        public override List<FTGroupInfo> FTGroupsIncludingBase
        {
            get => FTGroupEmptyList;
            protected set { }
        }

        public override bool ParticipatesInMutations => true;

        public override TypeWithPropertiesAdapter BaseType => null;

        public override IEnumerable<TypeWithPropertiesAdapter> DerivedTypes => _derivedTypes;

        public override bool LoadsFromDbSeparately => false;

        private Lazy<bool> _isApiNullable;

        public ComponentClassAdapter(HbmComponent hbmComponent, HbmMapping ownerMapping) : base(ownerMapping)
        {
            (var @namespace, var name) = StringExtension.Deconstruct(hbmComponent.Class);
            _source = hbmComponent;
            Name = name;
            _overriddenNamespace = @namespace;

            PK = new NoPKInfo(this);
            CalculatePropertiesOnCreating();
        }

        private void CreateProperties(TypesRegistry registry)
        {
            // Property infos that PropertyInfoManager.Create returns as null are dropped rather
            // than kept as gaps.
            ApiProperties = _source.Properties.Select(p => PropertyInfoManager.Create(p, this, registry)).Where(p => p != null).ToList();

            foreach (var property in ApiProperties)
            {
                property.EnsureLinkedEntity(registry);
            }

            // An empty component counts as nullable; otherwise only when every property is
            // nullable. With one nullable and one non-nullable property the result is false.
            _isApiNullable = new Lazy<bool>(() => ApiProperties.Count == 0 || ApiProperties.All(p => p.IsApiNullable));
        }

        public override void EnsurePropertiesAndFTGroupsDeep(TypesRegistry registry)
        {
            // A non-null ApiProperties marks the work as done, so repeated calls do not rebuild or
            // relink properties.
            if (ApiProperties != null)
                return;

            CreateProperties(registry);
        }

        public override string ToString()
        {
            return $"Component: {Name}";
        }
    }
}
