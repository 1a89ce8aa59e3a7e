/*
 * Exposes one shared array holding an instance each of five source generators, in a fixed order,
 * typed as IReadOnlyCollection.
 */
using System.Collections.Generic;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.GraphQL;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	public static class SourceGenerators
	{
		public static readonly IReadOnlyCollection<ISourceGenerator> Default = new ISourceGenerator[] { new EntitiesGenerator(), new ResolversGenerator(), new LazySourceGenerator(), new OracleCustomTypesGenerator(), new ResourcesGenerator() };
	}
}
