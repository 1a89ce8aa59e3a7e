using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Runs source generators over additional files and compiles the result into an assembly.
	/// </summary>
	public interface ISourceGeneratorsRunner
	{
		/// <summary>
		/// Builds (or takes from the cache) and loads the assembly described by <paramref name="assemblyOptions"/>.
		/// </summary>
		Assembly RunGeneratorsAndCompileAssembly(
			IReadOnlyCollection<ISourceGenerator> generators,
			IEnumerable<string> references,
			AssemblyOptions assemblyOptions,
			GenerationOptions generationOptions,
			IAssemblyProvider assemblyProvider);
	}
}
