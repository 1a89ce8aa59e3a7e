/*
 * Builds an assembly in memory by running Roslyn source generators over configured input files,
 * then compiles the result to disk and loads it, reusing an earlier build when its inputs are
 * unchanged. The single method collects metadata references, resolves each source path and
 * attaches per-file generator options, and derives an MD5-based folder name from file contents,
 * options, references and this runner's version. If a non-empty DLL already sits in that folder
 * and the provider loads it, it is returned without generating. Otherwise generator diagnostics
 * are logged and the first error aborts, then the output compilation is emitted with any manifest
 * resources and the new file is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Briraria.Platform.Common;
using Briraria.Platform.Common.Algorithms;
using Briraria.Platform.Common.Extensions;
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.CodeGeneration
{
    public class SourceGeneratorsRunner : ISourceGeneratorsRunner
    {
        private readonly ILogger<SourceGeneratorsRunner> _logger;

        public SourceGeneratorsRunner(ILogger<SourceGeneratorsRunner> logger)
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public Assembly RunGeneratorsAndCompileAssembly(
            IReadOnlyCollection<ISourceGenerator> generators,
            IEnumerable<string> references,
            AssemblyOptions assemblyOptions,
            GenerationOptions generationOptions,
            IAssemblyProvider assemblyProvider)
        {
            _logger.LogInformation("Создание сборки {AssemblyName}", assemblyOptions.AssemblyName);

            // The process's current directory anchors every relative input path below, both the
            // input folder and the source files.
            var domainPath = Directory.GetCurrentDirectory();

            // A null output folder becomes empty, so the combine on the next line yields the
            // current directory itself.
            generationOptions.OutputFolder ??= "";
            var generatedDir = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), generationOptions.OutputFolder));
            generatedDir.Create();

            // Duplicates among the references gathered from the four loops below are decided by
            // MetadataReferenceComparer.Default.
            var metadataReferences = new HashSet<MetadataReference>(MetadataReferenceComparer.Default);

            // Loaded assemblies that pass IsReferenceAssembly are referenced by their file
            // location.
            foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
            {
                if ( assembly.IsReferenceAssembly() )
                {
                    metadataReferences.Add(MetadataReference.CreateFromFile(assembly.Location));
                }
            }

            foreach ( var reference in references )
            {
                metadataReferences.Add(MetadataReference.CreateFromFile(reference));
            }

            foreach ( var typeName in assemblyOptions.ReferenceTypeNames )
            {
                // Type.GetType returns null for a name it cannot resolve, which usually needs an
                // assembly-qualified name for types outside this assembly and the core library;
                // such a name is rejected, with the offending name as the exception message.
                Type? type = Type.GetType(typeName);
                if ( type == null )
                {
                    throw new ArgumentOutOfRangeException(nameof(assemblyOptions.ReferenceTypeNames), typeName);
                }
                metadataReferences.Add(MetadataReference.CreateFromFile(type.Assembly.Location));
            }

            foreach ( var reference in assemblyOptions.References )
            {
                metadataReferences.Add(MetadataReference.CreateFromFile(reference.Path));
            }

            var additionalFilesOptions = ImmutableDictionary.CreateBuilder<object, AnalyzerConfigOptions>();

            var additionalFiles = new List<AdditionalText>();

            var sourceOptions = new List<(string Path, string Options)>();

            foreach ( var source in assemblyOptions.Sources )
            {
                // Rooted source paths are used as given and not checked here; relative ones are
                // resolved and must exist. With current directory /app, InputFolder "in" and
                // source "a.xml", the path becomes /app/in/a.xml; with a blank InputFolder it
                // becomes /app/a.xml.
                if ( !Path.IsPathRooted(source.Path) )
                {
                    var folder = assemblyOptions.InputFolder;
                    if ( !string.IsNullOrWhiteSpace(folder) )
                    {
                        if ( !Path.IsPathRooted(folder) )
                        {
                            folder = Path.Combine(domainPath, folder);
                        }

                        if ( !Directory.Exists(folder) )
                        {
                            throw new DirectoryNotFoundException(folder);
                        }
                    }
                    else
                    {
                        folder = domainPath;
                    }

                    // The resolved path is written back into the source object, so the checksum
                    // and ordering steps further down read the full path, and the caller's options
                    // keep it afterwards.
                    source.Path = Path.Combine(folder, source.Path);

                    if ( !File.Exists(source.Path) )
                    {
                        throw new FileNotFoundException("Файл не найден.", source.Path);
                    }
                }

                AdditionalText additionalText = new AdditionalTextEx(source.Path);
                additionalFiles.Add(additionalText);

                // Each key is first added with the assembly-wide value, then overwritten by
                // SetItem when the source supplies a non-blank one. With GenerationType "A" on the
                // assembly and "B" on a source, that source's options hold "B"; a blank source
                // value keeps "A". Add would throw on a repeated key, so each key is added once.
                var properties = ImmutableDictionary<string, string>.Empty;

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.AssemblyName), assemblyOptions.AssemblyName);
                properties = properties.Add("Build_Metadata.AdditionalFiles.OutputFolder", generationOptions.OutputFolder);
                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.GenerationType), assemblyOptions.GenerationType);

                if ( !string.IsNullOrWhiteSpace(source.GenerationType) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.GenerationType), source.GenerationType);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.ContextName), assemblyOptions.ContextName);
                if ( !string.IsNullOrWhiteSpace(source.ContextName) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.ContextName), source.ContextName);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.DomainName), assemblyOptions.DomainName);
                if ( !string.IsNullOrWhiteSpace(source.DomainName) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.DomainName), source.DomainName);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.BlobApiName), assemblyOptions.BlobApiName);
                if ( !string.IsNullOrWhiteSpace(source.BlobApiName) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.BlobApiName), source.BlobApiName);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedFileName), assemblyOptions.StronglyTypedFileName);
                if ( !string.IsNullOrWhiteSpace(source.StronglyTypedFileName) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedFileName), source.StronglyTypedFileName);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedNamespace), assemblyOptions.StronglyTypedNamespace);
                if ( !string.IsNullOrWhiteSpace(source.StronglyTypedNamespace) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedNamespace), source.StronglyTypedNamespace);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedClassName), assemblyOptions.StronglyTypedClassName);
                if ( !string.IsNullOrWhiteSpace(source.StronglyTypedClassName) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.StronglyTypedClassName), source.StronglyTypedClassName);
                }

                properties = properties.Add("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.ResourceNamespace), assemblyOptions.ResourceNamespace);
                if ( !string.IsNullOrWhiteSpace(source.ResourceNamespace) )
                {
                    properties = properties.SetItem("Build_Metadata.AdditionalFiles." + nameof(assemblyOptions.ResourceNamespace), source.ResourceNamespace);
                }

                // Options are keyed by the same AdditionalText instance that is later handed to
                // the generator driver.
                additionalFilesOptions.Add(additionalText, new AnalyzerConfigOptionsEx(properties));
                // Sorting by key with ordinal comparison makes the options text independent of
                // dictionary order, so identical options always produce the same "key=value" lines
                // and the same hash.
                sourceOptions.Add((source.Path, string.Join("\n", properties.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value))));
            }

            // The assembly folder is the output folder plus the assembly name, relative to the
            // current directory when the output folder is relative.
            var assemblyFolder = Path.Combine(generationOptions.OutputFolder, assemblyOptions.AssemblyName);

            if ( !Directory.Exists(assemblyFolder) )
            {
                Directory.CreateDirectory(assemblyFolder);
            }

            // When IsResourceSatelliteAssembly reports a culture, output goes one level deeper
            // into a folder named after it, and the provider is swapped for the one returned by
            // UseAssemblyContext(true).
            if ( assemblyOptions.IsResourceSatelliteAssembly(out var cultureName) )
            {
                assemblyFolder = Path.Combine(assemblyFolder, cultureName!);
                if ( !Directory.Exists(assemblyFolder) )
                {
                    Directory.CreateDirectory(assemblyFolder);
                }
                assemblyProvider = assemblyProvider.UseAssemblyContext(true);
            }

            // One MD5 instance computes every hash below, one call at a time, and is disposed when
            // the method returns.
            using var md5 = MD5.Create();

            // Note: никогда не замечал, ни в одном проекте, чтобы порядок путей к файлам удовлетворял требованиям
            // алгоритма ниже, поэтому сортируем пути (теперь папки содержат имя версии)
            var checksumBytes = from s in
                    assemblyOptions.Sources.OrderBy(s => s.Path)
                let bytes = File.ReadAllBytes(s.Path)
                    select bytes;
            // The query is lazy; the files are read and hashed only when ToList runs further down.
            var checksums = from b in checksumBytes
                    select md5.ComputeHashString(b);

            // The informational version of the assembly holding this runner is hashed, so a new
            // runner build invalidates every cached assembly.
            var assemblyVersion = typeof(SourceGeneratorsRunner).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!;

            var generatorVersionHash = md5.ComputeHashString(assemblyVersion.InformationalVersion);
            var assemblyNameHash = md5.ComputeHashString(assemblyOptions.AssemblyName);

            var hashList = checksums.ToList();

            hashList.Add(generatorVersionHash);
            hashList.Add(assemblyNameHash);
            hashList.Add(md5.ComputeHashString(assemblyOptions.GenerationType));
            hashList.AddRange(sourceOptions.OrderBy(s => s.Path).Select(s => md5.ComputeHashString(s.Options)));
            // References are concatenated in the order given, without sorting, so reordering the
            // same references also changes the folder name.
            hashList.Add(md5.ComputeHashString(string.Join("\n", references.Concat(assemblyOptions.ReferenceTypeNames).Concat(assemblyOptions.References.Select(r => r.Path)))));

            // The folder name is the hash of all per-item hashes joined by newlines, so it changes
            // when any source file's bytes, this runner's informational version, the assembly name,
            // the generation type, the options of a source or the configured references change.
            // With two sources the joined string holds eight lines: two file hashes, then version,
            // name and type, two option hashes and the references hash.
            var hashString = string.Join("\n", hashList);

            var hashFolderName= md5.ComputeHashString(hashString);

            var hashFolder = Path.Combine(assemblyFolder, hashFolderName);

            if ( !Directory.Exists(hashFolder) )
            {
                Directory.CreateDirectory(hashFolder);
            }

            // The provider receives the assembly folder, the freshly chosen hash folder and the
            // DLL file name before the cache lookup.
            assemblyProvider.DeleteObsoleteAssemblies(new DirectoryInfo(assemblyFolder), new DirectoryInfo(hashFolder), $"{assemblyOptions.AssemblyName}.dll");

            // Path.Combine returns a rooted second argument unchanged, so only a relative assembly
            // path is placed inside the hash folder.
            assemblyOptions.Path = Path.Combine(hashFolder, assemblyOptions.Path!);

            // A zero-length file is treated like a missing one, and a load that yields null also
            // falls through to a full rebuild.
            if ( File.Exists(assemblyOptions.Path) && new FileInfo(assemblyOptions.Path).Length > 0 )
            {
                if ( assemblyProvider.LoadAssemblyFrom(assemblyOptions.Path) is { } cachedAssembly )
                {
                    _logger.LogInformation("Найдена актуальная сборка {AssemblyName}", assemblyOptions.Path);
                    return cachedAssembly;
                }
            }

            _logger.LogInformation("Актуальной сборки {AssemblyName} не найдено", assemblyOptions.AssemblyName);

            _logger.LogInformation("Начата генерация кода сборки {AssemblyName}", assemblyOptions.AssemblyName);

            // Хак для передачи хеша сборки: разработчики Roslyn явно не задумывались, что кто-то
            // может сгенерировать исходные коды имея только входные параметры и аддитивные файлы
            // (https://github.com/dotnet/roslyn/issues/50750)
            var syntaxTrees = new List<SyntaxTree>();
            // This attribute tree is the only source the compilation starts with; everything else
            // comes from the generators.
            var syntaxTree = CSharpSyntaxTree.ParseText("[assembly:System.Reflection.AssemblyDescription(\"" + hashFolderName + "\")]");
            syntaxTrees.Add(syntaxTree);

            var compilation = CSharpCompilation.Create(assemblyOptions.AssemblyName, syntaxTrees, metadataReferences,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // The provider hands each additional file its own options dictionary built in the
            // source loop.
            var options = AnalyzerConfigOptionsProviderEx.Empty.WithAdditionalTreeOptions(additionalFilesOptions.ToImmutable());

            GeneratorDriver driver = CSharpGeneratorDriver.Create(generators, ImmutableArray.CreateRange(additionalFiles), null, options);
            // The output compilation holds the starting tree plus every generated tree, and the
            // diagnostics are those reported while generating.
            driver = driver.RunGeneratorsAndUpdateCompilation(compilation, out var outputCompilation, out var diagnostics);

            // All syntax trees are joined with CRLF into one file named after the assembly,
            // written to the assembly folder rather than the hash folder. The error paths call
            // this with the negated flag, so the file is written exactly once when a failure
            // happens and had not already been written.
            void WriteSyntaxTree(bool writeFlag)
            {
                if ( !writeFlag )
                {
                    return;
                }

                var generatedFile = Path.Combine(assemblyFolder, $"{assemblyOptions.AssemblyName}.cs");
                File.WriteAllText(generatedFile, string.Join("\r\n", outputCompilation.SyntaxTrees));

                _logger.LogInformation(
                    "Сгенерированный код сборки {AssemblyName} сохранен в файл \"{Path}\"",
                    assemblyOptions.AssemblyName, generatedFile);
            }

            // With EmitCompilerGeneratedFiles set, the generated code is saved before diagnostics
            // are examined, even if it later fails.
            WriteSyntaxTree(generationOptions.EmitCompilerGeneratedFiles);

            // Severities map to log levels; the first Error saves the code if needed, logs and
            // throws, so later diagnostics are never logged.
            foreach ( var diagnostic in diagnostics )
            {
                switch ( diagnostic.Severity )
                {
                    case DiagnosticSeverity.Hidden:
                        _logger.LogTrace(diagnostic.GetMessage());
                        break;
                    case DiagnosticSeverity.Info:
                        _logger.LogInformation(diagnostic.GetMessage());
                        break;
                    case DiagnosticSeverity.Warning:
                        _logger.LogWarning(diagnostic.GetMessage());
                        break;
                    case DiagnosticSeverity.Error:
                        _logger.LogError("Генерация кода сборки {AssemblyName} завершена с ошибками:", assemblyOptions.AssemblyName);
                        WriteSyntaxTree(!generationOptions.EmitCompilerGeneratedFiles);
                        _logger.LogError("{Error}", diagnostic);
                        throw new Exception(diagnostic.ToString());
                    default:
                        // A severity outside the four handled values also aborts generation.
                        throw new ArgumentOutOfRangeException();
                }
            }

            _logger.LogInformation("Генерация кода сборки {AssemblyName} успешно завершена", assemblyOptions.AssemblyName);

            _logger.LogInformation("Начата компиляция сборки {AssemblyName}", assemblyOptions.AssemblyName);

            // SingleOrDefault throws when more than one ResourcesGenerator is passed and gives
            // null when there is none, leaving resources null.
            var generator = generators.OfType<ResourcesGenerator>().SingleOrDefault();

            var resources = generator?.ManifestResources.ToImmutableArray();

            // The resources are copied before the generator's list is cleared, so the emit keeps
            // them while the next run with the same generator instance starts with an empty list.
            generator?.ManifestResources.Clear();

            // Emit writes the DLL straight to its path inside the hash folder, which is where the
            // cache check above looks on the next run.
            var emitResult = outputCompilation.Emit(assemblyOptions.Path, manifestResources: resources);

            if ( !emitResult.Success )
            {
                _logger.LogError("Компиляция сборки {AssemblyName} завершена с ошибками:", assemblyOptions.AssemblyName);
                WriteSyntaxTree(!generationOptions.EmitCompilerGeneratedFiles);

                // Only error-level diagnostics are logged here, and the first one ends the method
                // with an exception.
                foreach ( var diagnostic in emitResult.Diagnostics.Where(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error) )
                {
                    _logger.LogError("{Error}", diagnostic);
                    throw new Exception(diagnostic.ToString());
                }
            }

            _logger.LogInformation("Компиляция сборки {AssemblyName} успешно завершена", assemblyOptions.Path);

            // The newly written file is loaded through the same provider used for cached builds,
            // including the satellite-context provider when one was chosen.
            return assemblyProvider.LoadAssemblyFrom(assemblyOptions.Path);
        }
    }
}
