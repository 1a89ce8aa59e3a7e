/*
 * Drives SourceGeneratorsRunner over the files in Runner/Data, compiling them into an assembly
 * under a temporary output folder and loading it through a Provider built on a collectible
 * AssemblyLoadContext. The first test checks the built types, then checks that a second run with
 * the same inputs returns the cached file untouched and that a new class name gives a new build.
 * The second test checks where a culture-specific build is placed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Backend.Tests.Support;
using Briraria.Platform.CodeGeneration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Runner
{
	/// <summary>
	/// Job: building, caching and loading an assembly at run time from .resx and .lazy files.
	/// </summary>
	public class RunnerTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test builds into its own output
		/// folder and cache.
		/// </summary>
		private readonly string _output = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Run reads this field for StronglyTypedClassName, so changing it between calls changes
		/// the build inputs.
		/// </summary>
		private string _className = "Strings";

		[Fact]
		public void Run_BuildsTheResourceAndLazyTypes_ThenLoadsTheCachedBuild()
		{
			var provider = new Provider();

			var assembly = Run("Shop.Strings", provider, ("Strings.resx", "Resources"), ("Partials.lazy", "Classes"));

			var strings = assembly.GetType("Shop.Model.Strings", throwOnError: true);
			Assert.Equal("Order", strings.GetProperty("Order_name").GetValue(null));
			Assert.Equal("Not found", strings.GetProperty("Errors_NotFound").GetValue(null));
			Assert.Equal("lazy", assembly.GetType("Shop.Model.ShopModelInfo", throwOnError: true).GetField("Source").GetValue(null));

			// The write time is kept to show that the second run reuses the file instead of
			// rewriting it.
			var built = File.GetLastWriteTimeUtc(assembly.Location);
			var cached = Run("Shop.Strings", provider, ("Strings.resx", "Resources"), ("Partials.lazy", "Classes"));

			Assert.Equal(assembly.Location, cached.Location);
			Assert.Equal(built, File.GetLastWriteTimeUtc(cached.Location));

			// Another class name for the same files is another build.
			_className = "Texts";
			// A new Provider is used, so the renamed build loads into a fresh load context.
			var renamed = Run("Shop.Strings", new Provider(), ("Strings.resx", "Resources"), ("Partials.lazy", "Classes"));

			Assert.NotEqual(assembly.Location, renamed.Location);
			Assert.Equal("Order", renamed.GetType("Shop.Model.Texts", throwOnError: true).GetProperty("Order_name").GetValue(null));
		}

		[Fact]
		public void Run_PutsASatelliteAssemblyInItsCultureFolder()
		{
			var provider = new Provider();

			var satellite = Run("Shop.Strings.resources", provider, ("Strings.ru.resx", "Resources"));

			// Satellite turns true only when the runner calls UseAssemblyContext(true).
			Assert.True(provider.Satellite);
			// The dll lies in a folder directly under one named ru.
			Assert.Equal("ru", Directory.GetParent(Path.GetDirectoryName(satellite.Location)).Name);
			Assert.Equal(new[] { "Shop.Model.Strings.ru.resources" }, satellite.GetManifestResourceNames());
		}

		private Assembly Run(string assemblyName, Provider provider, params (string path, string generationType)[] sources)
		{
			var options = new AssemblyOptions
			{
				AssemblyName = assemblyName,
				Path = assemblyName + ".dll",
				InputFolder = GeneratorHarness.Data("Runner/Data"),
				GenerationType = "Resources",
				StronglyTypedFileName = "Strings.Designer.cs",
				StronglyTypedNamespace = "Shop.Model",
				StronglyTypedClassName = _className,
				ReferenceTypeNames = new(),
			};
			foreach (var (path, generationType) in sources)
			{
				options.Sources.Add(new Briraria.Platform.CodeGeneration.FileOptions { Path = path, GenerationType = generationType });
			}
			return new SourceGeneratorsRunner(NullLogger<SourceGeneratorsRunner>.Instance).RunGeneratorsAndCompileAssembly(
				SourceGenerators.Default, Array.Empty<string>(), options, new GenerationOptions { OutputFolder = _output }, provider);
		}

		private sealed class Provider : IAssemblyProvider
		{
			private readonly AssemblyLoadContext _context = new AssemblyLoadContext(null, isCollectible: true);

			public bool Satellite { get; private set; }

			public IAssemblyProvider UseAssemblyContext(bool value)
			{
				Satellite = value;
				return this;
			}

			/// <summary>
			/// Deletes nothing, so earlier builds stay in the output folder.
			/// </summary>
			public void DeleteObsoleteAssemblies(DirectoryInfo assemblyFolder, DirectoryInfo currentHashFolder, string assemblyFileName)
			{
			}

			public Assembly LoadAssemblyFrom(string path) => _context.LoadFromAssemblyPath(path);
		}
	}
}
