namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A typed scalar member, as a key or a referenced property (see <see cref="ComponentModel.IProperty"/>).
	/// </summary>
	public interface ITypeMapping
	{
	}
}
