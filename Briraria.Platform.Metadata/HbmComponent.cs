/*
 * Adapts a component mapping to the composite and property-mapping interfaces. Items holds the
 * members and Items1 the queries. Children yields both arrays, while Properties and HqlQueries
 * each read one of them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmComponent : IComposite, IDecoratable, IEntityPropertyMapping, IPropertiesContainerMapping, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		/// <summary>
		/// Set only through IChild; otherwise read-only.
		/// </summary>
		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The members and the queries.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items, Items1);

		/// <summary>
		/// The component class, optionally with its namespace.
		/// </summary>
		[XmlIgnore]
		public string Class => @class;

		[XmlIgnore]
		public IEnumerable<IEntityPropertyMapping> Properties => Of<IEntityPropertyMapping>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items1);

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);

		public void Add(IComponent component)
		{
			// New components go into Items, so they appear as members and never as queries.
			Items = Append(Items, (object)component, this);
		}
	}
}
