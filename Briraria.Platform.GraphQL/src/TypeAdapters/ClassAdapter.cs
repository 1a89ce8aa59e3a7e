/*
 * Adapts a mapped HBM class to the EntityAdapter base. Most members forward to the raw class,
 * Extends is always null, and IsView is true when a view name is set. The primary key comes from
 * the class's id or its composite id.
 */
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
	public class ClassAdapter : EntityAdapter
	{
		public HbmClass Raw { get; }

		public override IEntityMapping RawEntity { get => Raw; }

		public override string Extends { get => null; }

		public override string PluralName { get => Raw.pluralname; }

		public override bool Mapped { get => Raw.mapped; }

		public override bool Excluded { get => Raw.excluded; }

		public override bool IsView { get => Raw.view.HasValue(); }

		public override IEnumerable<HbmSubclass> Subclasses { get => Raw.Subclasses; }

		public override IEnumerable<HbmJoinedSubclass> JoinedSubclasses { get => Raw.JoinedSubclasses; }

		public override IEnumerable<HbmUnionSubclass> UnionSubclasses { get => Raw.UnionSubclasses; }

		public ClassAdapter(HbmClass raw, HbmMapping ownerMapping) : base(ownerMapping)
		{
			// Raw is set before CalculatePropertiesOnCreating runs, so any override reached by
			// that call already sees the raw class.
			Raw = raw;
			CalculatePropertiesOnCreating();
		}

		protected override void FindPK()
		{
			// Id is copied even when null. Composite key properties are collected only from
			// key-property items and only when a composite id exists.
			Id = Raw.Id;
			if(Raw.CompositeId != null)
			{
				CompositeKeyProperties = Raw.CompositeId.Items.OfType<HbmKeyProperty>().ToList();
			}
		}
	}
}
