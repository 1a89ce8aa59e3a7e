/*
 * Emits Oracle custom type factory classes for the key types declared in .hbm.xml mapping
 * metadata. Execute picks the mapping files whose GenerationType option includes both Context and
 * Classes. It replaces any file that names a package with that package's .hbm.xml content files
 * and loads everything into one MappingDocumentAggregator. The distinct key type names are
 * combined in sequences of one to five, and WriteArrayFactory and WriteTypeFactory append two
 * classes per sequence to one shared StringBuilder inside a single namespace block, which is added
 * as one generated source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.Common.Algorithms;
using Briraria.Platform.Common.NuGet;
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Writes one type factory and one array factory for every ordered sequence of one to five key
	/// types (repeats allowed) found in the mapping files.
	/// </summary>
	[Generator]
	public class OracleCustomTypesGenerator : ISourceGenerator
	{
		/// <summary>
		/// Nothing is registered here, so each run does all its work in Execute.
		/// </summary>
		public void Initialize(GeneratorInitializationContext context)
		{
			// No initialization required
		}

		public void Execute(GeneratorExecutionContext context)
		{
			var mappingFiles = context.AdditionalFiles.Where(at =>
				{
					return at.Path.EndsWith(".hbm.xml");
				})
				.Where(at =>
				{
					context.AnalyzerConfigOptions.GetOptions(at).TryGetValue("Build_Metadata.AdditionalFiles.GenerationType", out var generationTypeStr);
					// Flags may be separated by '|' or ';' and become ',' for Enum.TryParse, e.g.
					// "Context|Classes" turns into "Context,Classes"; a missing option stays null,
					// parsing fails and the enum's default value is tested.
					generationTypeStr = generationTypeStr?.Replace("|", ",").Replace(";", ",");
					Enum.TryParse<GenerationType>(generationTypeStr, out var generationType);
					return generationType.HasFlag(GenerationType.Context) && generationType.HasFlag(GenerationType.Classes);
				}).ToArray();

			if (!mappingFiles.Any())
			{
				return;
			}

			var resolvedFiles = new List<string>();
			foreach (var file in mappingFiles)
			{
				context.AnalyzerConfigOptions.GetOptions(file).TryGetValue("Build_Metadata.AdditionalFiles.PackageName", out var packageName);
				// A file naming a package contributes only that package's .hbm.xml content files,
				// at the version GetPackageVersion reports; its own path is not loaded.
				if (!string.IsNullOrWhiteSpace(packageName))
				{
					var packageVersion = context.GetPackageVersion(packageName);
					var packageContentFiles = ContentFilesProvider.GetContentFiles(packageName, packageVersion, ".hbm.xml");
					resolvedFiles.AddRange(packageContentFiles);
				}
				else
				{
					resolvedFiles.Add(file.Path);
				}
			}


			// Загружаем метаданные.
			var aggregator = new Metadata.MappingDocumentAggregator();
			foreach (var file in resolvedFiles)
			{
				context.CheckFileExists(file);

				try
				{
					aggregator.Add(file);
				}
				catch (XmlSchemaValidationException ex)
				{
					var message = $"Ошибка в разметке метаданных: Message={ex.Message}; " + $"File={file}; Line={ex.LineNumber}; Position={ex.LinePosition};";
					context.LogErrorAndStopBuild(message);
				}
			}

			var builder = new StringBuilder();
			builder.AppendLine("using System;");
			builder.AppendLine("using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;");
			builder.AppendLine("using Oracle.ManagedDataAccess.Types;");
			builder.AppendFormat("namespace {0}\n", "Briraria.Platform.Storage.EntityFrameworkCore.Oracle.TvpOperations");
			builder.AppendFormat("{{\n");

			// Keys from all documents are flattened and Distinct keeps each type name once, in
			// order of first appearance.
			var types = aggregator.List()
				.GetKeys()
				.SelectMany(strings => strings.ToArray())
				.Distinct()
				.ToList();

			// With n distinct key types, size k gives n^k sequences; for n = 4 that is
			// 4+16+64+256+1024 = 1364, each producing two classes.
			for (int size = 1; size <= 5; size++)
			{
				var combinations = types.CombinationsWithRepetition(size);
				foreach (var combination in combinations)
				{
					WriteArrayFactory(combination, builder);
					WriteTypeFactory(combination, builder);
				}
			}

			builder.AppendFormat("}}\n");

			var sourceText = SourceText.From(builder.ToString(), Encoding.UTF8);

			context.AddSource(@"OracleCustomTypeFactories", sourceText);
		}

		private static void WriteTypeFactory(string[] keyTypes, StringBuilder builder)
		{
			// For keyTypes ["Guid", "DateTime"] this gives type arguments <KeyRecord<byte[],
			// DateTime>> and the name guid_dt_t, so the class is guid_dt_t_factory;
			// WriteArrayFactory builds guid_dt_at the same way.
			var typeArguments = "<KeyRecord<" + string.Join(", ", keyTypes.Select(ToGenericArgument)) + ">>";
			var typeName = (string.Join("_", keyTypes.Select(ToNormalized)) ?? "") + "_t";
			typeName = typeName.ToLowerInvariant();
			builder.Indent(1).AppendFormat("[OracleCustomTypeMapping(\"{0}\")]\n", typeName);
			builder.Indent(1).AppendFormat("public class {0}_factory : OracleTypeFactory{1} {{ }}\n", typeName, typeArguments);
		}

		private static void WriteArrayFactory(string[] keyTypes, StringBuilder builder)
		{
			var typeArguments = "<KeyRecord<" + string.Join(", ", keyTypes.Select(ToGenericArgument)) + ">>";
			var typeName = (string.Join("_", keyTypes.Select(ToNormalized)) ?? "") + "_at";
			typeName = typeName.ToLowerInvariant();
			builder.Indent(1).AppendFormat("[OracleCustomTypeMapping(\"{0}\")]\n", typeName);
			builder.Indent(1).AppendFormat("public class {0}_factory : OracleArrayFactory{1} {{ }}\n", typeName, typeArguments);
		}

		/// <summary>
		/// Makes key type names usable inside identifiers: byte[] cannot appear in a class name, so
		/// it becomes binary, and DateTime and decimal are shortened; other names pass through
		/// unchanged.
		/// </summary>
		private static string ToNormalized(string s)
		{
			if (s == "byte[]")
			{
				s = "binary";
			}

			if (s == "DateTime")
			{
				s = "dt";
			}

			if (s == "decimal")
			{
				s = "dec";
			}

			return s;
		}

		/// <summary>
		/// Only the generic argument changes: a Guid key is declared as byte[] in KeyRecord, while
		/// its name stem stays guid.
		/// </summary>
		private static string ToGenericArgument(string s)
		{
			if (s == "Guid")
			{
				s = "byte[]";
			}

			return s;
		}
	}
}
