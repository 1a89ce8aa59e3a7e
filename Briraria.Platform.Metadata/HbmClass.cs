/*
 * Exposes a root class mapping through the entity-mapping interfaces, with typed views over its
 * mixed item arrays and a link to its parent. Item holds the id or composite id, Items the
 * members, Items1 the nested subclasses and Items2 the queries; each typed view filters one of
 * these, and Children joins them all. Add writes only to Items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmClass : IEntityMapping, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		/// <summary>
		/// Parent can be set only through IChild; everywhere else it is read-only.
		/// </summary>
		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The id or composite-id, the discriminator, the version, the members, the nested subclasses
		/// and the queries.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(new[] { Item, discriminator, version }, Items, Items1, Items2);

		/// <summary>
		/// Null when Item is a composite id, so at most one of Id and CompositeId is set.
		/// </summary>
		[XmlIgnore]
		public HbmId Id => Item as HbmId;

		[XmlIgnore]
		public HbmCompositeId CompositeId => Item as HbmCompositeId;

		[XmlIgnore]
		public IEnumerable<HbmSubclass> Subclasses => Of<HbmSubclass>(Items1);

		[XmlIgnore]
		public IEnumerable<HbmJoinedSubclass> JoinedSubclasses => Of<HbmJoinedSubclass>(Items1);

		[XmlIgnore]
		public IEnumerable<HbmUnionSubclass> UnionSubclasses => Of<HbmUnionSubclass>(Items1);

		[XmlIgnore]
		public IEnumerable<IEntityPropertyMapping> Properties => Of<IEntityPropertyMapping>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items2);

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);

		[XmlIgnore]
		public HbmClassApiAccess ApiAccess => apiaccess;

		/// <summary>
		/// A root class has no base entity, so this is always null.
		/// </summary>
		[XmlIgnore]
		public string Extends => null;

		[XmlIgnore]
		public bool Mapped => mapped;

		[XmlIgnore]
		public string OrderBy => orderby;

		[XmlIgnore]
		public string PluralName => pluralname;

		[XmlIgnore]
		public string Schema => schema;

		[XmlIgnore]
		public bool Shared => shared;

		[XmlIgnore]
		public string Table => table;

		[XmlIgnore]
		public bool UseProviderNaming => useprovidernaming;

		[XmlIgnore]
		public string View => view;

		public void Add(IComponent component)
		{
			// The array Append returns replaces Items, so the new component shows up in both
			// Properties and Children.
			Items = Append(Items, (object)component, this);
		}
	}
}
