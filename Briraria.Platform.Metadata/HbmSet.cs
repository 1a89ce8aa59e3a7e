using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public partial class HbmSet : ILeaf, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		[XmlIgnore]
		public HbmKey Key => key;

		/// <summary>
		/// The <see cref="HbmOneToMany"/> or <see cref="HbmManyToMany"/> element.
		/// </summary>
		[XmlIgnore]
		public object ElementRelationship => Item;

		/// <summary>
		/// A one-to-many set whose elements are told apart by a discriminator property
		/// (discriminator-property-ref, discriminator-values).
		/// </summary>
		[XmlIgnore]
		public bool IsPolymorphic => Item is HbmOneToMany oneToMany && !string.IsNullOrEmpty(oneToMany.discriminatorpropertyref);

		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;
	}
}
