/*
 * Generates strongly typed resource classes from .resx files whose GenerationType option includes
 * Resources. Files are grouped by their StronglyTypedFileName option, and each group fills one
 * StringBuilder that becomes one generated source named by that option. When context.IsRuntime()
 * is true, each file is also compiled to a .resources stream by the description factory and kept
 * in ManifestResources; class code comes only from files without a locale, through the code
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.CodeGeneration
{
	[Generator]
	public class ResourcesGenerator : ISourceGenerator
	{
		public void Initialize(GeneratorInitializationContext context)
		{
		}

		public void Execute(GeneratorExecutionContext context)
		{
			var resourceFiles = context.AdditionalFiles.Where(at => at.Path.EndsWith(".resx"))
				.Where(at =>
				{
					context.AnalyzerConfigOptions.GetOptions(at).TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationTypeStr);
					generationTypeStr = generationTypeStr?.Replace("|", ",").Replace(";", ",");
					Enum.TryParse<GenerationType>(generationTypeStr, out var generationType);
					return generationType.HasFlag(GenerationType.Resources);
				}).ToArray();

			if (!resourceFiles.Any())
			{
				return;
			}

			context.LogInformation("Генерация ресурсов началась");

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			// Files sharing a StronglyTypedFileName end up in one source; files without the option
			// form a group with a null key, which stops the run with an exception below.
			var filesWithGeneratedNames = resourceFiles.GroupBy(at =>
			{
				context.AnalyzerConfigOptions.GetOptions(at).TryGetValue("Build_Metadata.AdditionalFiles.StronglyTypedFileName", out var stronglyTypedFileName);
				return stronglyTypedFileName;
			});
			foreach (var fileGroup in filesWithGeneratedNames)
			{
				if (String.IsNullOrWhiteSpace(fileGroup.Key))
				{
					throw new ArgumentNullException("StronglyTypedFileName", "Не задано имя cs файла ресурсов.");
				}

				// StringBuilder allocation max 1 time per cs file.
				StringBuilder builder = new StringBuilder();
				// Sharing the builder within a group makes ResourceCodeFactory write its template
				// only for the first file that reaches it.
				foreach (var file in fileGroup)
				{
					string locale = file.Locale();
					var options = context.AnalyzerConfigOptions.GetOptions(file);
					options.TryGetValue("Build_Metadata.AdditionalFiles.StronglyTypedNamespace", out var stronglyTypedNamespace);
					options.TryGetValue("Build_Metadata.AdditionalFiles.StronglyTypedClassName", out var stronglyTypedClassName);

					context.CheckFileExists(file.Path);

					if (context.IsRuntime())
					{
						// Need generate .resources file, embedded as a managed resource.
						// The resource loader is expecting the resources to be embedded with the same name as the strongly-typed class.
						options.TryGetValue("Build_Metadata.AdditionalFiles.ResourceNamespace", out var resourceNamespace);
						// Without a ResourceNamespace option the class namespace is used, so the
						// warning below fires only when the option is given and differs from it.
						resourceNamespace ??= stronglyTypedNamespace;
						string resourcePath = Path.GetFullPath(file.Path);
						if (!string.Equals(resourceNamespace, stronglyTypedNamespace))
						{
							string message = $"The namespace \"{resourceNamespace}\" of the resource \"{resourcePath}\" is not equal to the namespace \"{stronglyTypedNamespace}\" of the resource class \"{stronglyTypedClassName}\".";
							context.LogWarning(message, Warning.ResourceNamespace);
						}

						ResourceDescription resourceDescription = _resourceDescriptionFactory.CreateResourceDescription(context, file.Path, resourceNamespace, stronglyTypedClassName, locale);
						this.ManifestResources.Add(resourceDescription);
					}

					// Code is generated only for the default resource file without a locale.
					if (String.IsNullOrWhiteSpace(locale))
					{
						_resourceCodeFactory.CreateResourceCode(file.Path, stronglyTypedNamespace, stronglyTypedClassName, builder);
					}
				}

				var resourceInfo = builder.ToString();
				var sourceText = SourceText.From(resourceInfo, Encoding.UTF8);
				// The group key serves as the hint name, so each distinct StronglyTypedFileName
				// must be a valid hint name, unique within this generator.
				context.AddSource(fileGroup.Key, sourceText);
			}

			stopwatch.Stop();
			context.LogInformation($"Генерация ресурсов заняла: {stopwatch.Elapsed}");
		}

		private readonly IResourceCodeFactory _resourceCodeFactory = new ResourceCodeFactory();
		private readonly IResourceDescriptionFactory _resourceDescriptionFactory = new ResourceDescriptionFactory();

		/// <summary>
		/// Collects descriptions across all files and groups; this class only ever adds to it.
		/// </summary>
		public readonly List<ResourceDescription> ManifestResources = new List<ResourceDescription>();
	}
}
