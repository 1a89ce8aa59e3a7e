/*
 * Implements a Roslyn source generator that turns `.hbm.xml` mapping files into generated Entity
 * Framework source. It first gathers `.map.csv` external type maps and `.resx` string tables. It
 * then keeps only mapping files whose GenerationType option asks for interfaces, classes or a
 * context, and groups them by domain name, or by context name when the domain is blank. For each
 * group it takes the listed file or a NuGet package's content files, parses them, applies every
 * external type map, and runs the `CodeContext` pipeline. The output becomes one source file named
 * after the group key. The string tables and the package file and mapping collections are shared
 * across all groups.
 */
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources.NetStandard;
using System.Text;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    [Generator]
    public class EntitiesGenerator : ISourceGenerator
    {
        /// <summary>
        /// Nothing is registered here; all work happens in `Execute`.
        /// </summary>
        public void Initialize(GeneratorInitializationContext context)
        {
        }

        public void Execute(GeneratorExecutionContext context)
        {
            // This match ignores case, unlike the `.hbm.xml` filter. Files missing from disk are
            // dropped, and every remaining map is applied to every group.
            var additionalFilesExternalTypesMap = context.AdditionalFiles.Where(at => at.Path.EndsWith(".map.csv", StringComparison.InvariantCultureIgnoreCase) && File.Exists(at.Path)).ToArray();

            var stringTables = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
            
            var packageFiles = new List<string>();
            var packageMappings = new HashSet<HbmMapping>();

            foreach (var additionalFileStringTable in context.AdditionalFiles.Where(at => at.Path.EndsWith(".resx") && File.Exists(at.Path)))
            {
                var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(additionalFileStringTable);

                // A missing option leaves the value null, and concatenating null yields an empty
                // string, so a table with neither option is keyed as ".".
                analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.StronglyTypedNamespace", out var stronglyTypedNamespace);
                analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.StronglyTypedClassName", out var stronglyTypedClassName);

                var stringTableName = stronglyTypedNamespace + "." + stronglyTypedClassName;
                // A second `.resx` with the same namespace and class name reuses the existing
                // table. Because of `TryAdd`, the first value seen for a key wins.
                stringTables.TryAdd(stringTableName, new ConcurrentDictionary<string, string>());

                using (var resourceReader = new ResXResourceReader(additionalFileStringTable.Path))
                {
                    foreach (DictionaryEntry entry in resourceReader)
                    {
                        // Entries with non-string keys or values are skipped.
                        if (entry.Key is string key && entry.Value is string value)
                        {
                            // Dotted keys are flattened, for example `Errors.NotFound` becomes
                            // `Errors_NotFound`.
                            key = key.Replace(".", "_");
                            stringTables[stringTableName].TryAdd(key, value);
                        }
                    }
                }
            }

            var additionalFilesHbmXml = context.AdditionalFiles
                .Where(at => at.Path.EndsWith(".hbm.xml"))
                .Where(at =>
                {
                    context.AnalyzerConfigOptions.GetOptions(at).TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationType);
                    // Pipe and semicolon separators become commas, so `Enum.TryParse` reads
                    // `Classes|Context` as a combination of flags.
                    generationType = generationType?.Replace("|", ",").Replace(";", ",");
                    // On a failed or missing parse, `TryParse` leaves the enum at its default
                    // value.
                    _ = Enum.TryParse(generationType, out GenerationType generationTypeParsed);

                    return generationTypeParsed.HasFlag(GenerationType.Interfaces)
                             || generationTypeParsed.HasFlag(GenerationType.Classes)
                             || generationTypeParsed.HasFlag(GenerationType.Context);
                })
                .ToArray();

            // Without matching mapping files, no source is added and nothing is logged.
            if (!additionalFilesHbmXml.Any())
            {
                return;
            }

            context.LogInformation("Генерация сущностей началась");

            var sw = new Stopwatch();
            sw.Start();

            // Groups that share a domain name are merged into one generated file, even when they
            // come from different contexts.
            foreach (var group in additionalFilesHbmXml.GroupBy(at =>
            {
                var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(at);

                analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.DomainName", out var domainName);
                if (!String.IsNullOrWhiteSpace(domainName))
                {
                    return domainName;
                }

                analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.ContextName", out var contextName);
                return contextName;
            }))
            {
                var firstFile = group.FirstOrDefault();
                if (firstFile != null)
                {
                    var analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(firstFile);

                    // The context name is read only from the group's first file, and generation
                    // aborts with `MappingException` when it is blank.
                    analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.ContextName", out var contextName);

                    if (String.IsNullOrWhiteSpace(contextName))
                    {
                        throw new MappingException("Attribute ContextName is not set for file \"" + firstFile.Path + "\"");
                    }

                    GenerationType generationType = GenerationType.Interfaces;

                    var allFiles = new List<string>();

                    foreach (var additionalFileHbmXml in group)
                    {
                        analyzerConfigOptions = context.AnalyzerConfigOptions.GetOptions(additionalFileHbmXml);

                        analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationTypeParameter);
                        generationTypeParameter = generationTypeParameter?.Replace("|", ",").Replace(";", ",");
                        // The value is reassigned for each file, so the last file in the group
                        // decides the generation type for the whole group.
                        Enum.TryParse(generationTypeParameter, out generationType);

                        analyzerConfigOptions.TryGetValue("Build_Metadata.AdditionalFiles.PackageName", out var packageName);

                        // With a package name, the listed file itself is not parsed. The package's
                        // `.hbm.xml` content files, at the version the context reports, are used
                        // instead.
                        if (!String.IsNullOrWhiteSpace(packageName))
                        {
                            var packageVersion = context.GetPackageVersion(packageName);

                            var files = Platform.Common.NuGet.ContentFilesProvider.GetContentFiles(packageName, packageVersion, ".hbm.xml");

                            // An empty package is only logged, and the group continues with
                            // whatever other files it has.
                            if (files.Length == 0)
                            {
                                context.LogInformation("Ни одного файла разметки не найдено");
                            }

                            allFiles.AddRange(files);

                            // Помечаем эти файлы как получаемые из пакета
                            packageFiles.AddRange(files);

                            var packageParameters = $"EntitiesGenerator: File={additionalFileHbmXml.Path} -> ({String.Join(", ", files)}); ContextName={contextName}; GenerationType={generationTypeParameter}; PackageName={packageName}; PackageVersion={packageVersion}";

                            context.LogInformation(packageParameters);
                        }
                        else
                        {
                            // Without a package, the additional file's own path is parsed.
                            allFiles.Add(additionalFileHbmXml.Path);
                            
                            var absolutePath = Path.GetFullPath(additionalFileHbmXml.Path);
                            var localParameters = $"Генерация сущностей: File={absolutePath}; ContextName={contextName}; GenerationType={generationType};";

                            context.LogInformation(localParameters);
                        }
                    }
                    {
                        // One parser and one mapping list serve all files in the group, in the
                        // order the files were collected.
                        var parser = new MappingDocumentParser();

                        var hbmMappings = new List<HbmMapping>();

                        foreach (var file in allFiles)
                        {
                            context.CheckFileExists(file);

                            // Only schema validation errors are caught and reported with their
                            // line and position, and the loop then moves to the next file. Any
                            // other exception leaves `Execute`.
                            try
                            {
                                using (var fs = File.OpenRead(file))
                                {
                                    var hbmMapping = parser.Parse(fs);
                                    hbmMappings.Add(hbmMapping);

                                    // packageFiles grows across groups, so a path listed by any
                                    // earlier group is also matched here.
                                    if (packageFiles.Contains(file))
                                    {
                                        // `packageMappings` is shared by all groups, so each later
                                        // `CodeContext` also receives package mappings parsed for
                                        // earlier groups.
                                        packageMappings.Add(hbmMapping);
                                    }
                                }
                            }
                            catch (System.Xml.Schema.XmlSchemaValidationException exception)
                            {
                                var message = $"Ошибка в разметке метаданных: Message={exception.Message}; File={file}; Line={exception.LineNumber}; Position={exception.LinePosition};";
                                context.LogErrorAndStopBuild(message);
                            }
                        }

                        foreach (var item in additionalFilesExternalTypesMap)
                        {
                            // Maps are applied in order to this group's parsed mappings before
                            // code generation reads them.
                            ExternalTypeMappings.Apply(context, item.Path, hbmMappings);
                        }

                        // A fresh pipeline is built for each group.
                        var pipeline = CodeContext.BuildPipeline();

                        using (var codeContext = new CodeContext(hbmMappings, contextName, generationType, new StringWriter(), stringTables, context, packageMappings))
                        {
                            // `Execute` is synchronous, so the asynchronous pipeline is waited on
                            // here.
                            pipeline.Invoke(codeContext).GetAwaiter().GetResult();

                            // The writer is read before the `using` block disposes the context.
                            var sourceText = Microsoft.CodeAnalysis.Text.SourceText.From(codeContext.Writer.ToString(), Encoding.UTF8);
                            // Group keys are distinct, so hint names do not collide; a null key
                            // yields the name ".cs".
                            context.AddSource(group.Key + ".cs", sourceText);
                        }
                    }
                }
            }

            sw.Stop();
            // The elapsed time covers every group, including package lookups and parsing.
            context.LogInformation($"Генерация сущностей заняла: {sw.Elapsed}");
        }
    }
}
