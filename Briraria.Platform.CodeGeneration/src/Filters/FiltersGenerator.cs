/*
 * A Roslyn source generator that turns NHibernate mapping files into filter classes. Execute keeps
 * the .hbm.xml additional files whose GenerationType option includes Filters and groups them by
 * DomainName, falling back to ContextName. Each file then contributes either itself or the mapping
 * files packed in its named package. Each group's mappings are aggregated, every .map.csv type map
 * is applied, and the metadata adapter is built to emit one source file per group. A failure in
 * building or code generation is logged as a build-stopping error, and the total time is logged at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.Common.Extensions;
using Briraria.Platform.Common.NuGet;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Briraria.Platform.CodeGeneration.Filters;

[Generator]
public class FiltersGenerator : ISourceGenerator
{
    /// <summary>
    /// No syntax receiver is registered, so all work happens in Execute.
    /// </summary>
    public void Initialize(GeneratorInitializationContext context)
    {
    }

    public void Execute(GeneratorExecutionContext context)
    {
        // Type map files match their suffix case-insensitively and must exist on disk; each one is
        // later applied to every domain group.
        var externalTypeMapFiles = context.AdditionalFiles
            .Where(at => at.Path.EndsWith(".map.csv", StringComparison.InvariantCultureIgnoreCase) && File.Exists(at.Path))
            .ToArray();

        var filterHbmFiles = context.AdditionalFiles
            .Where(at => at.Path.EndsWith(".hbm.xml"))
            .Where(at =>
            {
                // Получаем значение, для того чтобы только генераторы разметки работали со всеми файлами
                context.AnalyzerConfigOptions
                    .GetOptions(at)
                    .TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationType);
                
                // Pipe and semicolon separators become commas, the list form Enum.TryParse reads
                // for combined flags.
                generationType = generationType?.Replace("|", ",").Replace(";", ",");
                // A missing or unparsable value leaves generationTypeParsed at its default, so the file is dropped
                // unless that default has the Filters flag.
                _ = Enum.TryParse<GenerationType>(generationType, out var generationTypeParsed);

                return generationTypeParsed.HasFlag(GenerationType.Filters);
            })
            .ToArray();

        // Returning here skips both the start log and the timing when no file asks for filters.
        if (!filterHbmFiles.Any())
        {
            return;
        }

        context.LogInformation("Генерация фильтров началась");

        var sw = new Stopwatch();

        sw.Start();

        // A non-blank DomainName takes precedence; otherwise ContextName is the group key, and the
        // key also names the generated file.
        foreach (var domain in filterHbmFiles.GroupBy(at =>
        {
            var options = context.AnalyzerConfigOptions.GetOptions(at);
            options.TryGetValue("Build_Metadata.AdditionalFiles.DomainName", out var domainName);
            
            if (!string.IsNullOrWhiteSpace(domainName))
                return domainName;
            
            options.TryGetValue("Build_Metadata.AdditionalFiles.ContextName", out var contextName);
                
            return contextName;
        }))
        {
            var mappings = new List<string>();
            foreach (var additionalFile in domain)
            {
                context.AnalyzerConfigOptions
                    .GetOptions(additionalFile)
                    .TryGetValue("Build_Metadata.AdditionalFiles.PackageName", out var packageName);

                // The full path is only used in the log messages.
                var fullPath = Path.GetFullPath(additionalFile.Path);

                // With a package name the file itself is not read; instead every .hbm.xml content
                // file of that package, at the version the context resolves, is added, and an
                // empty package adds nothing after logging it.
                if (!string.IsNullOrWhiteSpace(packageName))
                {
                    var packageVersion = context.GetPackageVersion(packageName);

                    var maps = ContentFilesProvider.GetContentFiles(packageName, packageVersion, ".hbm.xml");

                    if (maps.Length == 0)
                    {
                        context.LogInformation("Ни одного файла разметки не найдено");
                    }

                    mappings.AddRange(maps);

                    var verboseOut = $"Генерация фильтров: File={fullPath} -> ({string.Join(", ", maps)}); PackageName={packageName}; PackageVersion={packageVersion}";

                    context.LogInformation(verboseOut);
                }
                else
                {
                    mappings.Add(additionalFile.Path);
                    var verboseOut = $"Генерация фильтров: File={fullPath};";
                    context.LogInformation(verboseOut);
                }
            }

            // The aggregator merges all mapping paths of the group into one list that the type
            // maps and the metadata adapter share.
            var aggregator = new MappingDocumentAggregator();
            foreach (var mappingPath in mappings)
            {
                aggregator.Add(mappingPath);
            }
            
            var hbmMappings = aggregator.List();
            
            // Type maps are applied before the adapter is created so the adapter sees the mapped
            // types.
            foreach (var mapFile in externalTypeMapFiles)
            {
                ExternalTypeMappings.Apply(context, mapFile.Path, hbmMappings);
            }

            var codeGenMetadataAdapter = new CodeGenerationMetadataAdapter(new MetadataAdapter(hbmMappings)
            {
                WillBeUsedForSchemaGeneration = false
            });

            try
            {
                codeGenMetadataAdapter.Build();

                var sourceText = SourceText.From(codeGenMetadataAdapter
                    .GenerateConsumerCode(GenerationContentType.All, null).WriteCode(),
                    System.Text.Encoding.UTF8);

                // GroupBy keys are distinct, so each group gets its own hint name.
                context.AddSource(domain.Key + ".Filters.cs", sourceText);
            }
            catch (Exception e)
            {
                // Regardless of the verbosity level, the build will be error.
                // So why not to write details?
                context.LogErrorAndStopBuild(e);
            }
        }

        // The elapsed time covers every domain group.
        sw.Stop();

        context.LogInformation($"Генерация фильтров заняла: {sw.Elapsed}");
    }
}
