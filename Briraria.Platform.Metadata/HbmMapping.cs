using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmMapping : IComposite
	{
		/// <summary>
		/// The namespace of the mapping, the default namespace of the names in it.
		/// </summary>
		[XmlIgnore]
		public string Name => @namespace;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent => null;

		/// <summary>
		/// The top-level entities, enums and queries in document order.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(Items);

		/// <summary>
		/// The top-level entities (extension subclasses excluded).
		/// </summary>
		[XmlIgnore]
		public IEnumerable<IEntityMapping> Entities => Of<IEntityMapping>(Items).Where(e => !(e is HbmExtensionSubclass));

		[XmlIgnore]
		public IEnumerable<HbmClass> RootClasses => Of<HbmClass>(Items);

		[XmlIgnore]
		public IEnumerable<HbmSubclass> SubClasses => Of<HbmSubclass>(Items);

		[XmlIgnore]
		public IEnumerable<HbmJoinedSubclass> JoinedSubclasses => Of<HbmJoinedSubclass>(Items);

		[XmlIgnore]
		public IEnumerable<HbmUnionSubclass> UnionSubclasses => Of<HbmUnionSubclass>(Items);

		[XmlIgnore]
		public IEnumerable<HbmEnum> Enums => Of<HbmEnum>(Items);

		[XmlIgnore]
		public IEnumerable<HbmQuery> HqlQueries => Of<HbmQuery>(Items);

		[XmlIgnore]
		public IEnumerable<HbmTypedef> TypeDefinitions => Of<HbmTypedef>(Items);

		public void Add(IComponent component)
		{
			Items = Append(Items, (object)component, this);
		}

		/// <summary>
		/// All entities, nested subclasses included (extension subclasses excluded), each before the
		/// subclasses nested in it.
		/// </summary>
		public IEnumerable<IEntityMapping> GetEntityMappings()
		{
			return Entities.SelectMany(WithNested);
		}

		private static IEnumerable<IEntityMapping> WithNested(IEntityMapping entity)
		{
			return new[] { entity }.Concat(entity.Children.OfType<IEntityMapping>().SelectMany(WithNested));
		}

		/// <summary>
		/// Walks the mapping with the visitor: the visitor's <see cref="Visitor{TState}.VisitHbmMapping"/>
		/// with the given state.
		/// </summary>
		public TState Accept<TState>(Visitor<TState> visitor, TState state)
		{
			return visitor.VisitHbmMapping(this, state);
		}
	}
}
