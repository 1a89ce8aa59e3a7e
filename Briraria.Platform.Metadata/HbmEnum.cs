using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// An enum type declared by the mapping, with its values.
	/// </summary>
	public partial class HbmEnum : IComposite, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		[XmlIgnore]
		public IEnumerable<IComponent> Children => Of<IComponent>(value);

		public void Add(IComponent component)
		{
			value = Append(value, (HbmValue)component, this);
		}

		/// <summary>
		/// Visits this enum as a walk of its mapping does: <see cref="Visitor{TState}.EnterHbmEnum"/>
		/// decides whether <see cref="Visitor{TState}.VisitHbmEnum"/> runs.
		/// </summary>
		public TState Accept<TState>(Visitor<TState> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}
	}
}
