using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Briraria.Platform.CodeGeneration;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace Backend.Tests.Support
{
	/// <summary>
	/// Runs a generator the way a compiler host does: files as additional texts, each with its
	/// <c>Build_Metadata.AdditionalFiles.*</c> options.
	/// </summary>
	internal static class GeneratorHarness
	{
		public static GeneratorDriverRunResult Run(ISourceGenerator generator, params (string path, (string key, string value)[] options)[] files)
			=> Run(generator, new MetadataReference[0], files);

		/// <summary>
		/// The same, with the compilation also referencing <paramref name="references"/> (files on disk).
		/// </summary>
		public static GeneratorDriverRunResult Run(ISourceGenerator generator, MetadataReference[] references, params (string path, (string key, string value)[] options)[] files)
			=> Run(generator, references, new SyntaxTree[0], files);

		/// <summary>
		/// The same, with the project's own <paramref name="sources"/> in the compilation.
		/// </summary>
		public static GeneratorDriverRunResult Run(ISourceGenerator generator, SyntaxTree[] sources, params (string path, (string key, string value)[] options)[] files)
			=> Run(generator, new MetadataReference[0], sources, files);

		private static GeneratorDriverRunResult Run(ISourceGenerator generator, MetadataReference[] references, SyntaxTree[] sources, (string path, (string key, string value)[] options)[] files)
		{
			var texts = new List<AdditionalText>();
			var options = ImmutableDictionary.CreateBuilder<object, AnalyzerConfigOptions>();
			foreach (var (path, values) in files)
			{
				var text = new FileText(path);
				texts.Add(text);
				options.Add(text, new AnalyzerConfigOptionsEx(values.ToImmutableDictionary(
					v => "Build_Metadata.AdditionalFiles." + v.key, v => v.value, AnalyzerConfigOptions.KeyComparer)));
			}
			var compilation = CSharpCompilation.Create("Generated", sources, references.Append(MetadataReference.CreateFromFile(typeof(object).Assembly.Location)));
			var driver = CSharpGeneratorDriver.Create(new[] { generator }, texts, null,
				AnalyzerConfigOptionsProviderEx.Empty.WithAdditionalTreeOptions(options.ToImmutable()));
			return driver.RunGenerators(compilation).GetRunResult();
		}

		public static string Data(string relativePath) => Path.Combine(System.AppContext.BaseDirectory, relativePath);

		/// <summary>
		/// An additional file as the compiler hands it in (not the runner's AdditionalTextEx).
		/// </summary>
		private sealed class FileText : AdditionalText
		{
			public FileText(string path) => Path = path;

			public override string Path { get; }

			public override SourceText GetText(CancellationToken cancellationToken = default)
				=> SourceText.From(File.ReadAllText(Path), Encoding.UTF8);
		}
	}
}
