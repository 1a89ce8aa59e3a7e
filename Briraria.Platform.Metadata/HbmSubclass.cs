/*
 * Adapts a deserialized subclass element to the entity interfaces. Its members, nested subclasses
 * and queries come from arrays that are reread on each access. Table, schema, view, order and
 * sharing settings are fixed, because the rows live with the root class.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A subclass stored in the table of its root class (table per hierarchy).
	/// </summary>
	public partial class HbmSubclass : IEntityMapping, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The members, the nested subclasses and the queries.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items, subclass, Items1);

		/// <summary>
		/// A missing nested subclass array becomes an empty one, so callers can enumerate without a
		/// null check.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<HbmSubclass> Subclasses => subclass ?? new HbmSubclass[0];

		[XmlIgnore]
		public string DiscriminatorValue => discriminatorvalue;

		[XmlIgnore]
		public IEnumerable<IEntityPropertyMapping> Properties => Of<IEntityPropertyMapping>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items1);

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);

		[XmlIgnore]
		public HbmClassApiAccess ApiAccess => HbmClassApiAccess.Read | HbmClassApiAccess.Create | HbmClassApiAccess.Update | HbmClassApiAccess.Delete;

		/// <summary>
		/// Without an extends attribute, the name of the enclosing entity is used, so a subclass
		/// nested in class "Order" gives "Order". With no entity parent, the result is null.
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
		public string Schema => null;

		[XmlIgnore]
		public bool Shared => false;

		[XmlIgnore]
		public string Table => null;

		[XmlIgnore]
		public bool UseProviderNaming => false;

		[XmlIgnore]
		public string View => null;

		public void Add(IComponent component)
		{
			// Items is reassigned to what Append returns, and Properties and Children reread Items
			// on each access, so they show the new member at once.
			Items = Append(Items, (object)component, this);
		}
	}
}
