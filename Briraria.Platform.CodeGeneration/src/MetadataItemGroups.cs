namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// MSBuild item groups whose metadata reaches the generators as "Build_Metadata.{group}.{name}".
	/// </summary>
	public enum MetadataItemGroups
	{
		AdditionalFiles,
	}
}
