using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Compiles a .resx file into an embeddable .resources description.
	/// </summary>
	internal interface IResourceDescriptionFactory
	{
		ResourceDescription CreateResourceDescription(GeneratorExecutionContext context, string path, string namespaceName, string className, string locale = null);
	}
}
