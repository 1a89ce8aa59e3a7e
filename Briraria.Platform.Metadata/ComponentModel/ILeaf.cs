namespace Briraria.Platform.Metadata.ComponentModel
{
	/// <summary>
	/// A node without child nodes.
	/// </summary>
	public interface ILeaf : IComponent
	{
	}
}
