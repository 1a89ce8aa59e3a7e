/*
 * Adapts an extension subclass, a set of members added to target entities, to the entity-mapping
 * interface. Items holds the members and Items1 the queries. Table, schema, view and the other
 * entity settings are fixed values, because this type adds members and has no storage of its own.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// Members added to every target entity, which also gets the interface I{name}.
	/// </summary>
	public partial class HbmExtensionSubclass : IEntityMapping, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The members and the queries.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items, Items1);

		/// <summary>
		/// An empty array, never null, when no targets are listed.
		/// </summary>
		[XmlIgnore]
		public HbmTarget[] Targets => target ?? new HbmTarget[0];

		[XmlIgnore]
		public IEnumerable<IEntityPropertyMapping> Properties => Of<IEntityPropertyMapping>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items1);

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);

		[XmlIgnore]
		public HbmClassApiAccess ApiAccess => HbmClassApiAccess.Read | HbmClassApiAccess.Create | HbmClassApiAccess.Update | HbmClassApiAccess.Delete;

		/// <summary>
		/// This and the members below are constants: no base entity, always mapped, not shared, and
		/// no table, schema, view or ordering.
		/// </summary>
		[XmlIgnore]
		public string Extends => null;

		[XmlIgnore]
		public bool Mapped => true;

		[XmlIgnore]
		public string OrderBy => null;

		[XmlIgnore]
		public string PluralName => null;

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
			// The array Append returns replaces Items, so the member becomes part of Properties.
			Items = Append(Items, (object)component, this);
		}
	}
}
