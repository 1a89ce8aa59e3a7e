namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Local copy of the marker that init accessors (and so records such as FoundProperty) need,
	/// which .NET Standard 2.0 lacks.
	/// </summary>
	internal static class IsExternalInit
	{
	}
}
