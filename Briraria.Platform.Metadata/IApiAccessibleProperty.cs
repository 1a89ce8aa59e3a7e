namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A member with an "api-access" attribute.
	/// </summary>
	public interface IApiAccessibleProperty
	{
		HbmPropertyApiAccess ApiAccess { get; }
	}
}
