/*
 * Source generator that turns .hbm.xml mapping files flagged for resolver generation into GraphQL
 * resolver source. Flagged files are grouped by their DomainName option, or by ContextName when
 * that is blank. Each group's mappings come either from the file itself or from a referenced
 * package's content files. They are merged, adjusted by every .map.csv file and handed to the
 * metadata adapters. Each group yields one "<key>.Resolvers.cs" source, and a failure in a group
 * goes to the build-stopping log call.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters;
using System.Text;
using Briraria.Platform.Common;
using Briraria.Platform.Common.NuGet;
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis.Text;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
	[Generator]
	public class ResolversGenerator : ISourceGenerator
	{
		/// <summary>
		/// Nothing is registered here, so Execute relies only on additional files and their
		/// analyzer config options, not on syntax trees.
		/// </summary>
		public void Initialize(GeneratorInitializationContext context)
		{
		}

		public void Execute(GeneratorExecutionContext context)
		{
			// Map files must also exist on disk, and each one is applied to every group below, not
			// to a single group.
			var mapsFiles = context.AdditionalFiles
				.Where(at => at.Path.EndsWith(".map.csv", StringComparison.InvariantCultureIgnoreCase) && File.Exists(at.Path))
				.ToArray();

			// Файлы hbm и содержащие атрибут Resolvers могут использоваться только для мапящих сущностей
			var externalResolversHbmFiles = context.AdditionalFiles
				.Where(at => at.Path.EndsWith(".hbm.xml"))
				.Where(at =>
				{
					var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(at);

					analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationType);

					// Pipe and semicolon separators become commas because Enum.TryParse reads a
					// comma-separated list of names as combined flags, e.g. "A|Resolvers" becomes
					// "A,Resolvers".
					generationType = generationType?.Replace("|", ",").Replace(";", ",");

					// A missing or unparsable value leaves the enum default in place, and the
					// TryParse result itself is not checked.
					Enum.TryParse<GenerationType>(generationType, out var generationTypeParsed);

					return generationTypeParsed.HasFlag(GenerationType.Resolvers);
				})
				.ToArray();

			// With no flagged files the generator returns before logging or timing anything.
			if (!externalResolversHbmFiles.Any())
			{
				return;
			}

			context.LogInformation("Генерация резолверов началась");

			var swOverall = new Stopwatch();
			swOverall.Start();

			// The key is null when neither option is set, and it later forms the output file name.
			var fileGroups = externalResolversHbmFiles.GroupBy(at =>
			{
				var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(at);

				analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.DomainName", out var domainName);

				if (!string.IsNullOrWhiteSpace(domainName))
				{
					return domainName;
				}

				analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.ContextName", out var contextName);

				return contextName;
			});

			foreach (var group in fileGroups)
			{
				var metadataFiles = new List<string>();

				// Shared by the whole group: the last file with a non-blank BlobApiName wins, and
				// each log line shows only the value known so far.
				var blobApiName = default(string);

				foreach (var additionalFile in group)
				{
					var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(additionalFile);

					analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.BlobApiName", out var blobApiNameCustomValue);

					if (!string.IsNullOrWhiteSpace(blobApiNameCustomValue))
					{
						blobApiName = blobApiNameCustomValue;
					}

					analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.PackageName", out var packageName);

					var path = Path.GetFullPath(additionalFile.Path);

					// With a package name, the group takes the package's .hbm.xml content files
					// for the version the context resolves, and the additional file itself is not
					// added.
					if (!string.IsNullOrWhiteSpace(packageName))
					{
						var packageVersion = context.GetPackageVersion(packageName);

						var packageMetadataFiles = ContentFilesProvider.GetContentFiles(packageName, packageVersion, ".hbm.xml");

						if (packageMetadataFiles.Length == 0)
						{
							context.LogInformation("Ни одного файла разметки не найдено");
						}

						metadataFiles.AddRange(packageMetadataFiles);

						var message = $"Генерация резолверов: File={path} -> ({string.Join(", ", packageMetadataFiles)}); BlobApiName={blobApiName}; PackageName={packageName}; PackageVersion={packageVersion}";

						context.LogInformation(message);
					}
					else
					{
						metadataFiles.Add(additionalFile.Path);

						var message = $"Генерация резолверов: File={path}; BlobApiName={blobApiName};";

						context.LogInformation(message);
					}
				}

				var documentAggregator = new MappingDocumentAggregator();

				foreach (var metadataFile in metadataFiles)
				{
					documentAggregator.Add(metadataFile);
				}

				var documents = documentAggregator.List();

				// Every group's documents receive all map files, in AdditionalFiles order.
				foreach (var mapPath in mapsFiles)
				{
					ExternalTypeMappings.Apply(context, mapPath.Path, documents);
				}

				var metadataAdapter = new MetadataAdapter(documents)
				{
					// Сгенерированный код резолверов никогда не будет использоваться для генерации GraphQL схемы
					WillBeUsedForSchemaGeneration = false
				};

				var codeGenMetaAdapter = new CodeGenerationMetadataAdapter(metadataAdapter, blobApiName);

				try
				{
					// Build sits inside the try, so metadata errors are caught together with
					// generation errors.
					codeGenMetaAdapter.Build();

					var codeContext = new CodeContext(documents, "_", GenerationType.NotSpecified, null, null, context);

					var consumerCode = codeGenMetaAdapter
						.GenerateConsumerCode(GenerationContentType.All, codeContext)
						.WriteCode();

					var contextSource = SourceText.From(consumerCode, Encoding.UTF8);

					// Roslyn requires hint names to be unique within a run, and distinct group
					// keys give one source per group.
					context.AddSource($"{group.Key}.Resolvers.cs", contextSource);
				}
				catch (Exception ex)
				{
					// The catch does not rethrow, so the remaining groups are still attempted
					// unless the log call itself throws.
					context.LogErrorAndStopBuild(ex);
				}
			}

			swOverall.Stop();

			context.LogInformation($"Генерация резолверов заняла: {swOverall.Elapsed}");
		}
	}
}
