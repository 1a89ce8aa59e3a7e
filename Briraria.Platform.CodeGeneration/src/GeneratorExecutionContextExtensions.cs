/*
 * Extension helpers on the source generator context. They report errors, warnings and info as
 * diagnostics with no source location, read a package version from a reference path, check that a
 * file exists, and detect additional files that are AdditionalTextEx instances. Reporting an error
 * only adds a diagnostic; GetPackageVersion throws afterwards itself.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Briraria.Platform.CodeGeneration
{
	public static class GeneratorExecutionContextExtensions
	{
		public static string GetPackageVersion(this GeneratorExecutionContext context, string packageName)
		{
			// Matches a reference whose file name without extension equals packageName exactly,
			// case-sensitively; the first such reference wins.
			var reference = context.Compilation
				.References.OfType<PortableExecutableReference>()
				.FirstOrDefault(r => Path.GetFileNameWithoutExtension(r.FilePath) == packageName);

			if (reference == null)
			{
				var error =
					$"В используемых проектом \"{context.Compilation.AssemblyName}\" ссылках, ссылка на nuget пакет \"{packageName}\" отсутствует.";

				context.LogErrorAndStopBuild(error);
				throw new ArgumentOutOfRangeException(nameof(packageName), packageName);
			}

			// The version is the folder two levels above the assembly's folder, so
			// packages/name/1.2.3/lib/net6.0/name.dll gives "1.2.3".
			return Directory
				.GetParent(Path.GetDirectoryName(reference.FilePath))
				!.Parent!.Name;
		}

		public static void LogErrorAndStopBuild(this GeneratorExecutionContext context, Exception e)
		{
			// Every exception error carries the id "CodeGeneration", the message, and a stack
			// trace flattened to one line.
			var descriptor = new DiagnosticDescriptor(
				nameof(CodeGeneration),
				title: "",
				messageFormat: "Error: {0}, {1}",
				category: "Briraria.Platform.CodeGeneration",
				DiagnosticSeverity.Error,
				true);
			// Нужно заменить переносы строк
			// потому что через консоль сборки не видно
			// что это не конец сообщения.
			var stackTrace = e.StackTrace!.Replace("\r\n", " ").Replace("\n", " ");
			var diag = Diagnostic.Create(descriptor, Location.None, e.Message, stackTrace);
			context.ReportDiagnostic(diag);
		}

		public static void LogErrorAndStopBuild(this GeneratorExecutionContext context, string message)
		{
			var descriptor = new DiagnosticDescriptor(
				nameof(CodeGeneration),
				title: "",
				messageFormat: "{0}",
				category: "Briraria.Platform.CodeGeneration",
				DiagnosticSeverity.Error,
				true);
			var diag = Diagnostic.Create(descriptor, Location.None, message);
			context.ReportDiagnostic(diag);
		}

		public static void LogWarning(this GeneratorExecutionContext context,
			string message,
			Warning warning = Warning.CodeGeneration)
		{
			// The diagnostic id is the name of the Warning member, so each Warning value appears
			// under its own id.
			var descriptor = new DiagnosticDescriptor(
				warning.ToString(),
				title: "",
				messageFormat: "{0}",
				category: "Briraria.Platform.CodeGeneration",
				DiagnosticSeverity.Warning,
				true);
			var diag = Diagnostic.Create(descriptor, Location.None, message);
			context.ReportDiagnostic(diag);
		}

		public static void LogInformation(this GeneratorExecutionContext context,
			string message)
		{
			var descriptor = new DiagnosticDescriptor(
				nameof(CodeGeneration), 
				title: "",
				messageFormat: "{0}",
				category: "Briraria.Platform.CodeGeneration",
				DiagnosticSeverity.Info,
				true);
			var diag= Diagnostic.Create(descriptor, Location.None, message);
			context.ReportDiagnostic(diag);	
		}

		internal static void CheckFileExists(this GeneratorExecutionContext context, string path)
		{
			if (!File.Exists(path))
			{
				string message = $"Файл \"{path}\" не найден";
				// Adds a hint about letter case on Linux, where file names usually differ by case.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
					message += ", возможно различие в регистре.";
				context.LogErrorAndStopBuild(message);
			}
		}

		internal static bool IsRuntime(this GeneratorExecutionContext context)
		{
			// True when at least one additional file is an AdditionalTextEx instance.
			return context.AdditionalFiles.OfType<AdditionalTextEx>().Any();
		}
	}
}
