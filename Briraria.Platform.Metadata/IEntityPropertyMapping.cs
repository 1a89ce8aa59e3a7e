namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A member of an entity or component: property, key-property, discriminator, set, many-to-one,
	/// one-to-one, any or component.
	/// </summary>
	public interface IEntityPropertyMapping
	{
		string Name { get; }
	}
}
