namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// The kind of code a pipeline step writes.
	/// </summary>
	public enum CodeGenerationLevel
	{
		EntityFramework,
	}
}
