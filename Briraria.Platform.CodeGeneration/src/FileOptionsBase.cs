/*
 * Settable string settings shared by assembly-level and per-file options: the path, generation
 * type, context, domain, blob API and strongly typed resource naming.
 */
namespace Briraria.Platform.CodeGeneration
{
	public class FileOptionsBase
	{
		public string Path { get; set; }

		public string GenerationType { get; set; }

		public string ContextName { get; set; }

		public string DomainName { get; set; }
		
		public string BlobApiName { get; set; }

		public string StronglyTypedFileName { get; set; }

		public string StronglyTypedNamespace { get; set; }

		public string StronglyTypedClassName { get; set; }

		public string ResourceNamespace { get; set; }
	}
}
