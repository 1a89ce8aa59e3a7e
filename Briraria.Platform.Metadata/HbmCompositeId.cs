/*
 * Adapts a composite id to the composite interface. Its Items hold the key properties, which
 * HbmClassExtension filters by HbmKeyProperty to get the class key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmCompositeId : IComposite, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The key properties.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items);

		public void Add(IComponent component)
		{
			// The array Append returns replaces Items.
			Items = Append(Items, (object)component, this);
		}
	}
}
