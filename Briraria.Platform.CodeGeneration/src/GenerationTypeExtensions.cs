/*
 * Lowercases a GenerationType's flag text and drops its spaces, so "A, B" becomes "a,b".
 */
namespace Briraria.Platform.CodeGeneration
{
	public static class GenerationTypeExtensions
	{
		public static string ToLower(this GenerationType generationType)
		{
			return generationType.ToString("F").ToLowerInvariant().Replace(" ", "");
		}
	}
}
