using System.Collections.Generic;

namespace Briraria.Platform.Metadata.ComponentModel
{
	/// <summary>
	/// A node with child nodes.
	/// </summary>
	public interface IComposite : IComponent
	{
		/// <summary>
		/// The child nodes in the order in which a <see cref="Visitor{TState}"/> walks them.
		/// </summary>
		IEnumerable<IComponent> Children { get; }

		/// <summary>
		/// Appends a child node and makes this node its parent.
		/// </summary>
		void Add(IComponent component);
	}
}
