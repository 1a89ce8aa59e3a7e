using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Генератор, добавляющий CS-файлы из AdditionalFiles с расширениями
	/// ".lazy" в компиляцию.
	/// Ничего кроме добавления не делает.
	/// </summary>
	[Generator]
	public class LazySourceGenerator : ISourceGenerator
	{
		/// <summary>
		/// No setup is needed, because Execute reads only additional files and their options.
		/// </summary>
		public void Initialize(GeneratorInitializationContext context) { }

		public void Execute(GeneratorExecutionContext context)
		{
			// выбираем CS-файлы с расширением ".lazy" которые предназначены для
			// генерации классов
			var additionalFiles = context.AdditionalFiles
				.Where(at => at.Path.EndsWith(".lazy"))
				.Where(at =>
				{
					context.AnalyzerConfigOptions
						.GetOptions(at)
						.TryGetValue(
							$"Build_Metadata.{nameof(MetadataItemGroups.AdditionalFiles)}.{nameof(FileOptions.GenerationType)}",
							out var generationType);
					// Enum.TryParse accepts comma-separated flag names, so "A|B" and "A;B" are
					// both rewritten to "A,B".
					generationType = generationType?
						.Replace("|", ",")
						.Replace(";", ",");
					// If the option is missing or does not parse, genType keeps its zero default.
					Enum.TryParse(generationType, out GenerationType genType);
					return genType.HasFlag(GenerationType.Classes);
				}).ToArray();
			if (!additionalFiles.Any()) return;

			// добавляем файлы в компиляцию
			foreach (var af in additionalFiles)
			{
				var sourceText = SourceText.From(File.ReadAllText(af.Path), System.Text.Encoding.UTF8);
				// "Foo.lazy" becomes hint name "Foo.cs". Hint names must be unique, so two .lazy
				// files with the same name in different folders clash.
				string fileName = Path.GetFileNameWithoutExtension(af.Path) + ".cs";
				context.AddSource(fileName, sourceText);
			}
		}
	}
}
