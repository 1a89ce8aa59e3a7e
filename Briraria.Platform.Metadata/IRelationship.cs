namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A reference to an entity: many-to-one, one-to-one, one-to-many or many-to-many.
	/// </summary>
	public interface IRelationship
	{
		/// <summary>
		/// The referenced entity, optionally with its namespace.
		/// </summary>
		string Class { get; }
	}
}
