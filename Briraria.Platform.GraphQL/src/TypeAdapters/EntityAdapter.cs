/*
 * Base for adapters that describe a mapped entity: it links the entity to its parent, gathers its
 * own and inherited properties and full-text groups, and settles its key and default sort order.
 * EnsureBaseEntity has to run first, because it resolves the Extends name through the registry and
 * registers this entity as derived. Without it, EnsurePropertiesAndFTGroupsDeep treats the entity
 * as a root. That method builds own properties and merges extensions, then recurses into the base
 * so the including-base lists, key and order are built base-first. Every cached list uses null as
 * "not yet computed", so repeated calls are cheap and each base entity is built once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public abstract class EntityAdapter : TypeWithPropertiesAdapter
    {
        public List<EntityAdapter> DerivedEntities { get; protected set; } = new List<EntityAdapter>();
        public List<HbmKeyProperty> CompositeKeyProperties { get; protected set; } = new List<HbmKeyProperty>();
        /// <summary>
        /// Each parsed sort item pairs a property with "Asc" or "Desc". Stays null when the mapping
        /// has no order string.
        /// </summary>
        public List<(EntityBasePropertyInfo property, string direction)> OrderBy;
        private const string Asc = "Asc";
        private const string Desc = "Desc";

        public abstract IEntityMapping RawEntity { get; }
        public abstract string Extends { get; }

        public const string DefaultFTGroupName = "Default";
        public const bool AddFullTextSupportToProperties = true;

        public override bool SupportsPluralName => true;

        public string ExtendsFullName { get; private set; }

        public EntityAdapter BaseEntity { get; protected set; }

        public IGqlEntityAdapter GqlEntity { get; set; }

        public bool IsRoot => BaseEntity == null;

        /// <summary>
        /// Follows BaseEntity up to the entity that has no base. For C extends B extends A, the
        /// result is A for all three.
        /// </summary>
        public EntityAdapter RootEntity => BaseEntity?.RootEntity ?? this;

        public List<PropertyRoute> HandleRoutesIncludingBase { get; set; }

        public List<FTGroupInfo> FTGroups { get; private set; }

        public HbmId Id { get; protected set; }

        /// <summary>
        /// Only entities that have a key and are not views take part in mutations.
        /// </summary>
        public override bool ParticipatesInMutations => HasPK && !IsView;

        public override TypeWithPropertiesAdapter BaseType => BaseEntity;

        public override IEnumerable<TypeWithPropertiesAdapter> DerivedTypes => DerivedEntities;

        public override bool LoadsFromDbSeparately => true;

        public HbmClassApiAccess ApiAccess => RawEntity.ApiAccess;

        public EntityAdapter(HbmMapping relatedMapping) : base(relatedMapping)
        {
        }

        /// <summary>
        /// Parses RawEntity.OrderBy as a comma-separated list of "Property [Direction]". "Name
        /// desc, Id" gives [(Name, "Desc"), (Id, "Asc")]. Names are looked up among key and
        /// including-base properties, so this must run after both are built. An unknown property, a
        /// direction other than Asc/Desc, or more than two tokens in an item throws
        /// ArgumentException.
        /// </summary>
        private void EnsureOrderBy()
        {
            var allProperties = GetAllProperties();

            var orderBy = RawEntity.OrderBy;
            if (orderBy == null)
                return;

            OrderBy = new List<(EntityBasePropertyInfo property, string direction)>();

            var orderItems = orderBy.Split(',').Select(x => x.Trim());
            foreach (var orderItem in orderItems)
            {
                var rawOrderItem = orderItem.Split(' ').Select(x => x.Trim()).ToArray();
                var propInfo = allProperties.FirstOrDefault(x => x.Name == rawOrderItem[0]);
                if (propInfo == null)
                    throw new ArgumentException($"Expected property {rawOrderItem[0]} not found");

                string direction;
                switch (rawOrderItem.Length)
                {
                    case 1:
                        direction = Asc;
                        break;
                    case 2:
                        // The comparison ignores case, so "desc" and "DESC" are both accepted
                        // before the text is reshaped below.
                        if (!Asc.Equals(rawOrderItem[1], StringComparison.InvariantCultureIgnoreCase) &&
                            !Desc.Equals(rawOrderItem[1], StringComparison.InvariantCultureIgnoreCase))
                            throw new ArgumentException($"{rawOrderItem[1]} is not order direction. Must be 'Asc' or 'Desc'.");
                        direction = rawOrderItem[1].ToLower().ToFirstLetterUpperCase();
                        break;
                    default:
                        throw new ArgumentException("Wrong order string. Must be <PropertyName1> <Direction1>, <PropertyName2> <Direction2>, ...");
                }

                OrderBy.Add((property: propInfo, direction));
            }
        }

        /// <summary>
        /// Key properties come before the including-base properties, so in the order lookup a key
        /// property wins over a same-named property.
        /// </summary>
        private IEnumerable<EntityBasePropertyInfo> GetAllProperties()
        {
            var allProperties = new List<EntityBasePropertyInfo>();
            foreach (var pk in AllPKs)
            {
                allProperties.AddRange(pk.Properties);
            }
            allProperties.AddRange(ApiPropertiesIncludingBase);
            return allProperties;
        }

        /// <summary>
        /// A derived entity first makes sure its base has a key, then takes a copy of that key and
        /// makes itself the owner, so one key definition runs through the hierarchy. For a root, a
        /// key that is already set is kept. Otherwise the choice goes in this order: the mapped Id,
        /// then composite key properties, then, for a view, the first unique simple property, and
        /// finally NoPKInfo.
        /// </summary>
        private void EnsurePK()
        {
            if (BaseEntity != null)
            {
                BaseEntity.EnsurePK();
                PK = BaseEntity.PK.Copy();
                PK.Owner = this;

                return;
            }

            if (PK == null)
            {
                if (Id != null)
                {
                    PK = new IdInfo(Id, this);
                }
                else if (CompositeKeyProperties?.Any() == true)
                {
                    PK = new CompositeIdInfo(CompositeKeyProperties, this);
                }
                else if (IsView)
                {
                    var firstUniqueProperty = ApiPropertiesIncludingBase.OfType<EntityHbmPropertyInfo>().FirstOrDefault(p => p.Property.IsUnique());
                    if (firstUniqueProperty != null)
                    {
                        // The unique property becomes the key, so it is taken out of both property
                        // lists and is not exposed twice.
                        ApiProperties.Remove(firstUniqueProperty);
                        ApiPropertiesIncludingBase.Remove(firstUniqueProperty);

                        PK = new UniqueFieldPKInfo(firstUniqueProperty, this);
                    }
                    else
                    {
                        PK = new NoPKInfo(this);
                    }
                }
                else
                {
                    PK = new NoPKInfo(this);
                }
            }
        }

        /// <summary>
        /// Copies Id and composite key settings down from the base, recursing to the root first.
        /// The composite key list is shared by reference, not copied.
        /// </summary>
        protected virtual void FindPK()
        {
            if (BaseEntity != null)
            {
                BaseEntity.FindPK();
                Id = BaseEntity.Id;
                CompositeKeyProperties = BaseEntity.CompositeKeyProperties;
            }
        }

        protected override void CalculatePropertiesOnCreating()
        {
            // Inflection is switched on before the base creation step runs.
            if (!Metadata.TextFormatter.Inflector.EnableInflection)
            {
                Metadata.TextFormatter.Inflector.EnableInflection = true;
            }

            Name = RawEntity.Name;

            // The parent name from Extends is resolved within this entity's own namespace.
            ExtendsFullName = MetadataNaming.GetTypeFullName(Namespace, Extends);

            base.CalculatePropertiesOnCreating();
        }

        public void EnsureBaseEntity(TypesRegistry registry)
        {
            // Does nothing when there is no parent name or the base is already resolved. The
            // second check also keeps this entity from being added twice to the base's
            // DerivedEntities.
            if (String.IsNullOrEmpty(Extends) || BaseEntity != null)
                return;

            if (!registry.TypeByFullName.ContainsKey(ExtendsFullName))
            {
                throw new BuildSchemaException(Properties.Resources.BaseEntityNotFound.F(ExtendsFullName));
            }

            // The cast throws if the registered type under that name is not an entity adapter.
            BaseEntity = (EntityAdapter)registry.TypeByFullName[ExtendsFullName];
            BaseEntity.DerivedEntities.Add(this);
        }

        public override void EnsurePropertiesAndFTGroupsDeep(TypesRegistry registry)
        {
            // Extensions are built first, so their properties and groups are complete before they
            // are merged in below.
            if (ApiProperties == null || FTGroups == null)
            {
                foreach (var extension in Extensions)
                {
                    extension.EnsurePropertiesAndFTGroupsDeep(registry);
                }
            }

            if (ApiProperties == null)
            {
                // Mapped properties come first and HQL queries are appended after them as query
                // infos.
                ApiProperties = RawEntity.Properties.Select(p => PropertyInfoManager.Create(p, this, registry)).Where(p => p != null)
                    .Concat(RawEntity.HqlQueries.Select(q => new EntityHqlQueryInfo(q, this))).ToList();

                foreach (var property in ApiProperties)
                {
                    property.EnsureLinkedEntity(registry);
                }

                foreach (var property in ApiProperties)
                {
                    if (property is EntitySimplePropertyInfo simple)
                    {
                        // Only string or long simple properties are marked for full-text search.
                        if (simple.IsStringType || simple.IsLongType)
                            simple.SupportsFullText = true;
                    }
                }

                // Extension properties are linked and appended. When an extension's many-to-any
                // matches an own many-to-any by name, its linked entities are merged into the own
                // property and no duplicate is added. If own "Target" links A and the extension's
                // "Target" links B, one "Target" property results, linking A and B.
                foreach (var extensionApiProperty in Extensions.SelectMany(extension => extension.ApiProperties))
                {
                    extensionApiProperty.EnsureLinkedEntity(registry);

                    if (extensionApiProperty is EntityManyToAnyInfo extensionM2AInfo)
                    {
                        if (ApiProperties.FirstOrDefault(p => p.Owner == this && p.Name == extensionApiProperty.Name) is EntityManyToAnyInfo ownM2AInfo)
                        {
                            ownM2AInfo.LinkedEntitiesInfo.AddRange(extensionM2AInfo.LinkedEntitiesInfo);
                            continue;
                        }
                    }

                    ApiProperties.Add(extensionApiProperty);
                }
            }

            if (FTGroups == null)
            {
                FTGroups = new List<FTGroupInfo>();
                // Only a root entity gets the Default group. Derived entities receive it through
                // FTGroupsIncludingBase.
                if (BaseEntity == null)
                {
                    FTGroups.Add(new FTGroupInfo(DefaultFTGroupName));
                }

                foreach (var extension in Extensions)
                {
                    FTGroups.AddRange(extension.FTGroups);
                }
            }

            // The base is built first so its including-base lists are ready to be placed in front
            // of this entity's own lists.
            if (ApiPropertiesIncludingBase == null || FTGroupsIncludingBase == null)
            {
                if (BaseEntity != null)
                    BaseEntity.EnsurePropertiesAndFTGroupsDeep(registry);
            }

            if (ApiPropertiesIncludingBase == null)
            {
                // The order is base properties, then own properties. The key and sort order are
                // worked out only in this branch, because EnsureOrderBy needs both the finished
                // list and the key.
                ApiPropertiesIncludingBase = new List<EntityBasePropertyInfo>();
                if (BaseEntity != null)
                {
                    ApiPropertiesIncludingBase.AddRange(BaseEntity.ApiPropertiesIncludingBase);
                }

                ApiPropertiesIncludingBase.AddRange(ApiProperties);

                FindPK();
                EnsurePK();

                EnsureOrderBy();
            }

            if (FTGroupsIncludingBase == null)
            {
                FTGroupsIncludingBase = new List<FTGroupInfo>();
                if (BaseEntity != null)
                {
                    FTGroupsIncludingBase.AddRange(BaseEntity.FTGroupsIncludingBase);
                }

                FTGroupsIncludingBase.AddRange(FTGroups);
            }

            // This step is not behind a cache check and runs on every call. A discriminator is
            // added as a property only when no own or key property has its name. On a later call
            // the discriminator is already in ApiProperties, so it is not added again.
            var identityProperties = PK != null ? ApiProperties.Concat(PK.Properties) : ApiProperties;

            var hbmClass = RawEntity as HbmClass;
            if (hbmClass?.discriminator != null)
            {
                if (!identityProperties.Any(x => x.Name == hbmClass.discriminator.Name))
                {
                    var discriminatorProperty = PropertyInfoManager.Create(hbmClass.discriminator, this, registry);
                    ApiProperties.Add(discriminatorProperty);

                    if (ApiPropertiesIncludingBase != null)
                    {
                        if (!ApiPropertiesIncludingBase.Any(x => x.Name == discriminatorProperty.Name))
                        {
                            ApiPropertiesIncludingBase.Add(discriminatorProperty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Own routes are filled first and the base's routes are appended after them, which is the
        /// reverse of the property order. The base is ensured before it is read.
        /// </summary>
        public void EnsureHandleRoutesDeep()
        {
            if (HandleRoutesIncludingBase != null)
                return;

            HandleRoutesIncludingBase = new List<PropertyRoute>();

            PropertyRouteBuilder.FillHandleRoutesFrom(HandleRoutesIncludingBase, ApiProperties, null);

            if (BaseEntity != null)
            {
                BaseEntity.EnsureHandleRoutesDeep();
                HandleRoutesIncludingBase.AddRange(BaseEntity.HandleRoutesIncludingBase);
            }
        }

        /// <summary>
        /// Depth-first pre-order walk. When A has derived B, B has derived C, and A also has
        /// derived D, the result with includeCurrent is A, B, C, D.
        /// </summary>
        public IEnumerable<EntityAdapter> GetDerivedEntitiesFlat(bool includeCurrent)
        {
            if (includeCurrent)
                yield return this;
            foreach (var derived in DerivedEntities)
            {
                foreach (var derivedFlat in derived.GetDerivedEntitiesFlat(true))
                {
                    yield return derivedFlat;
                }
            }
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
