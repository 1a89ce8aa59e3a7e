/*
 * Per-file generation settings, adding nothing to the base options.
 */
namespace Briraria.Platform.CodeGeneration
{
	public class FileOptions : FileOptionsBase
	{
	}
}
