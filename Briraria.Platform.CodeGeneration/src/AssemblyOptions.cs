/*
 * Per-assembly generation settings layered on the shared file options: input folder, source and
 * reference file lists, assembly name and type names.
 */
using System.Collections.Generic;

namespace Briraria.Platform.CodeGeneration
{
	public class AssemblyOptions : FileOptionsBase
	{
		public string InputFolder { get; set; }

		public List<FileOptions> Sources { get; set; } = new();

		public List<FileOptions> References { get; set; } = new();

		public string AssemblyName { get; set; }

		public List<string> ReferenceTypeNames { get; set; } = new(ReferenceTypes.Default);

		public string ResolveTypeName { get; set; }
	}
}
