/*
 * Describes a polymorphic link whose target may be one of several entities, identified by a
 * foreign-key column and a discriminator column. The constructor records both column names from
 * the HbmAny mapping. Two Ensure methods then resolve them lazily: one looks up the candidate
 * entities in the types registry, and the other finds the matching simple properties on the
 * containing type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityManyToAnyInfo : EntityBasePropertyInfo
	{
		public HbmAny Any { get => (HbmAny)PropertyMapping; set => PropertyMapping = value; }
		public bool SingleRow => Any.singlerow;
        public override HbmPropertyApiAccess ApiAccess => Any.ApiAccess;
		public string FKColumnName { get; private set; }
		public string FKDiscriminatorColumnName { get; private set; }
		public EntitySimplePropertyInfo FKProperty { get; private set; }
		public List<EntitySimplePropertyInfo> FKProperties { get; private set; }
		public EntitySimplePropertyInfo DiscriminatorProperty { get; private set; }
		public List<Tuple<EntityAdapter, HbmMetaValue>> LinkedEntitiesInfo { get; private set; }
		public IEnumerable<EntityAdapter> LinkedEntities => LinkedEntitiesInfo.Select(e => e.Item1);
		/// <summary>
		/// LinkedEntities keeps one entry per meta value, and Distinct collapses an entity listed
		/// under several values. All three sequences fail if read before EnsureLinkedEntity has
		/// filled the list.
		/// </summary>
		public IEnumerable<EntityAdapter> UniqueLinkedEntities => LinkedEntitiesInfo.Select(e => e.Item1).Distinct();
        public IEnumerable<EntityAdapter> LinkedEntitiesWithMutationSupport => LinkedEntities.Where(e => e.ParticipatesInMutations);
        public EntityManyToAnyInfo(HbmAny any, IHasApiProperties owner)
			: base(owner, any)
        {
			FKColumnName = any.GetFKColumnName();
			FKDiscriminatorColumnName = any.GetDiscriminatorColumnName();
		}
		public override void EnsureLinkedEntity(TypesRegistry registry)
		{
            if (LinkedEntitiesInfo == null)
            {
				LinkedEntitiesInfo = registry.GetLinked(this).ToList();
            }
		}
		public void EnsureFKAndDiscriminatorProperties(TypeWithPropertiesAdapter container)
		{
			// The null check on FKProperty guards all three assignments, so if the FK lookup
			// returns null, both lookups run again on the next call. FKProperties wraps the single
			// FK property in a one-item list.
			if (FKProperty == null)
			{
				FKProperty = container.GetPropertyFor(FKColumnName);
				FKProperties = new List<EntitySimplePropertyInfo>() { FKProperty };
				DiscriminatorProperty = container.GetPropertyFor(FKDiscriminatorColumnName);
			}
		}
	}
}
