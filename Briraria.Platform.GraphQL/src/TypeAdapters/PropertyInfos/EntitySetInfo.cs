/*
 * Describes a set-valued link from an owning type to a collection of another entity. The
 * constructor reads an optional key property-ref. For polymorphic sets backed by a one-to-many
 * item, it also reads the discriminator property name and its accepted values. The linked entity
 * is resolved lazily from the registry, and the property-ref can register an alternative key on
 * the owner. A group of obsolete overrides turns the set's API access flags into create, change
 * and nested-operation permissions.
 */
using System;
using System.Linq;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntitySetInfo : EntityBasePropertyInfo, IReferenceEntity
    {
        public HbmSet Set { get => (HbmSet)PropertyMapping; set => PropertyMapping = value; }
		/// <summary>
		///     Entity to link
		/// </summary>
		public EntityAdapter LinkedEntity { get; private set; }
		public string PropertyRefName { get; }
		public override HbmPropertyApiAccess ApiAccess => Set.ApiAccess;
		public bool IsPolymorphic => Set.IsPolymorphic;
		public string DiscriminatorPropertyRef { get; }
		public string[] DiscriminatorValues { get; }
        /// <summary>
        /// When neither CreateContainingRef nor MutateContainingRef is set, both CanCreate and
        /// CanChange are true, so an unflagged set is allowed in both create and mutate containers.
        /// Setting just one of the flags limits the set to that container.
        /// </summary>
        [Obsolete]
		public override bool CanCreate => ApiAccess.HasFlag(HbmPropertyApiAccess.CreateContainingRef) || !ApiAccess.HasFlag(HbmPropertyApiAccess.CreateContainingRef) && !ApiAccess.HasFlag(HbmPropertyApiAccess.MutateContainingRef);
        [Obsolete]
        public override bool CanChange => ApiAccess.HasFlag(HbmPropertyApiAccess.MutateContainingRef) || !ApiAccess.HasFlag(HbmPropertyApiAccess.CreateContainingRef) && !ApiAccess.HasFlag(HbmPropertyApiAccess.MutateContainingRef);
        /// <summary>
        /// Each nested operation needs its own flag plus the container permission. For example,
        /// CreateNested with only MutateContainingRef makes CanCreateLinkToMutateContainer true and
        /// CanCreateLinkToCreateContainer false.
        /// </summary>
        [Obsolete]
        public override bool CanCreateLinkToCreateContainer => ApiAccess.HasFlag(HbmPropertyApiAccess.CreateNested) && CanCreate;
        [Obsolete]
        public override bool CanCreateLinkToMutateContainer => ApiAccess.HasFlag(HbmPropertyApiAccess.CreateNested) && CanChange;
        [Obsolete]
        public override bool CanAttachLinkToCreateContainer => ApiAccess.HasFlag(HbmPropertyApiAccess.Attach) && CanCreate;
        [Obsolete]
        public override bool CanAttachLinkToMutateContainer => ApiAccess.HasFlag(HbmPropertyApiAccess.Attach) && CanChange;
        [Obsolete]
        public override bool CanDetachLink => ApiAccess.HasFlag(HbmPropertyApiAccess.Detach);
        [Obsolete]
        public override bool CanDeleteLink => ApiAccess.HasFlag(HbmPropertyApiAccess.DeleteNested);
        [Obsolete]
        public override bool CanUpdateLink => ApiAccess.HasFlag(HbmPropertyApiAccess.UpdateNested);
        [Obsolete]
        public override bool FieldIsCreating => CanCreateLinkToCreateContainer || CanAttachLinkToCreateContainer;
        [Obsolete]
        public override bool FieldIsUpdating => CanCreateLinkToMutateContainer || CanAttachLinkToMutateContainer || CanDetachLink || CanDeleteLink || CanUpdateLink;
        public EntitySetInfo(HbmSet set, IHasApiProperties owner) : base(owner, set)
        {
            if (Set.Key?.propertyref.HasValue() == true)
            {
                PropertyRefName = Set.Key.propertyref;
            }
            // Discriminator data is filled only for polymorphic sets whose item is a one-to-many;
            // in every other case both values stay null.
            if (Set.IsPolymorphic)
            {
                var oneToMany = Set.Item as HbmOneToMany;
                if (oneToMany != null)
                {
                    DiscriminatorPropertyRef = oneToMany.discriminatorpropertyref;
                    // Splitting on commas keeps surrounding spaces, so "A, B" yields "A" and " B".
                    DiscriminatorValues = oneToMany.discriminatorvalues.Split(',');
                }
            }
        }
		public override void EnsureLinkedEntity(TypesRegistry registry)
		{
            if (LinkedEntity == null)
            {
                LinkedEntity = registry.GetLinked(this);
            }
		}
		public void EnsureCurrentEntityAlternativePK(TypeWithPropertiesAdapter owner)
        {
            if (PropertyRefName.HasValue())
            {
                owner.EnsureAlternativePKFor(PropertyRefName);
            }
        }
        /// <summary>
        /// Get full name to cast this property
        /// To be used when the property belongs to the parent entity to solve polymorphic fields, otherwise the returned entityName as it is  
        /// Once fields involving discriminator are cast any field can be added to select of query
        /// </summary>
        public string GetFullCastedMemberName(EntityAdapter entityAdapter, string entityName)
        {
            // If the given entity has a property named like the discriminator, the member access
            // is wrapped in a cast to that property owner's C# interface, giving ((<owner
            // interface>)x).Kind for entityName x. Otherwise the plain x.Kind is returned.
            var discriminatorProperty = entityAdapter.ApiPropertiesIncludingBase.FirstOrDefault(x => x.Name == DiscriminatorPropertyRef);
            var fullMemberExpression = entityName;
            if (discriminatorProperty == null)
            {
                fullMemberExpression = $"{fullMemberExpression}.{DiscriminatorPropertyRef}";
            }
            else
            {
                fullMemberExpression = $"(({discriminatorProperty.Owner.CSInterfaceFullName}){fullMemberExpression}).{DiscriminatorPropertyRef}";
            }
            return fullMemberExpression;
        }
    }
}
