namespace Briraria.Platform.Metadata.ComponentModel
{
	/// <summary>
	/// A node of the mapping tree.
	/// </summary>
	public interface IComponent
	{
		/// <summary>
		/// The value of the node's "id" attribute (a GUID string).
		/// </summary>
		string MetaId { get; }

		string Name { get; }

		/// <summary>
		/// The node that holds this one; null for a <see cref="HbmMapping"/>.
		/// </summary>
		IComposite Parent { get; }
	}
}
