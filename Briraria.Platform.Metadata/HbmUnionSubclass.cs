/*
 * Adapts a deserialized union-subclass element to the entity interfaces. Unlike a
 * table-per-hierarchy subclass, it reads its own table, schema, view and provider-naming
 * attributes, while order and sharing stay fixed. Its members, nested union subclasses and queries
 * come from arrays that are reread on each access.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A subclass with a table of its own that holds all its columns (table per concrete class).
	/// </summary>
	public partial class HbmUnionSubclass : IEntityMapping, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The members, the nested union subclasses and the queries.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items, unionsubclass, Items1);

		/// <summary>
		/// A missing nested array becomes an empty one, so enumeration needs no null check.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<HbmUnionSubclass> UnionSubclasses => unionsubclass ?? new HbmUnionSubclass[0];

		[XmlIgnore]
		public IEnumerable<IEntityPropertyMapping> Properties => Of<IEntityPropertyMapping>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items1);

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);

		[XmlIgnore]
		public HbmClassApiAccess ApiAccess => HbmClassApiAccess.Read | HbmClassApiAccess.Create | HbmClassApiAccess.Update | HbmClassApiAccess.Delete;

		/// <summary>
		/// The result is null when extends is absent and the parent is not an entity or has not
		/// been linked.
		/// </summary>
		[XmlIgnore]
		public string Extends => extends ?? (Parent as IEntityMapping)?.Name;

		[XmlIgnore]
		public bool Mapped => mapped;

		[XmlIgnore]
		public string OrderBy => null;

		[XmlIgnore]
		public string PluralName => pluralname;

		[XmlIgnore]
		public string Schema => schema;

		[XmlIgnore]
		public bool Shared => false;

		[XmlIgnore]
		public string Table => table;

		[XmlIgnore]
		public bool UseProviderNaming => useprovidernaming;

		[XmlIgnore]
		public string View => view;

		public void Add(IComponent component)
		{
			// Reassigning Items makes the added member visible through Properties and Children on
			// their next access.
			Items = Append(Items, (object)component, this);
		}
	}
}
