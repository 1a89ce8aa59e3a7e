using System;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Marks a pipeline step with the kind of code it writes.
	/// </summary>
	public sealed class CodeGenerationWriterAttribute : Attribute
	{
		public CodeGenerationWriterAttribute(CodeGenerationLevel level)
		{
		}
	}
}
