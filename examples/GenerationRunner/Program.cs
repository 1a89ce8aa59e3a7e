/*
 * One runner and one assembly provider are created once and serve every assembly listed in the
 * options. Each result is printed with its location, its resource names and its top-level types,
 * together with their public static string properties and constants.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Briraria.Platform.CodeGeneration;
using Microsoft.Extensions.Logging;

// Reads a GenerationOptions file, builds (or takes from the cache) each of its assemblies with the
// run-time runner, and prints what it got back.
var settingsPath = args.Length > 0 ? args[0] : "generation.json";
// Deserialize returns null for a JSON null document, and that case becomes an InvalidDataException
// that carries the settings path.
var generationOptions = JsonSerializer.Deserialize<GenerationOptions>(File.ReadAllText(settingsPath))
	?? throw new InvalidDataException(settingsPath);

// The using declaration keeps the factory alive until the program ends, after the loop has
// finished logging.
using var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole(o => o.SingleLine = true));
var runner = new SourceGeneratorsRunner(loggerFactory.CreateLogger<SourceGeneratorsRunner>());
var assemblyProvider = new AssemblyProvider();

foreach (var assemblyOptions in generationOptions.Assemblies)
{
	var assembly = runner.RunGeneratorsAndCompileAssembly(
		SourceGenerators.Default, Array.Empty<string>(), assemblyOptions, generationOptions, assemblyProvider);

	Console.WriteLine($"{assembly.GetName().Name}: {assembly.Location}");
	foreach (var resource in assembly.GetManifestResourceNames())
	{
		Console.WriteLine($"  resource {resource}");
	}
	foreach (var type in assembly.GetTypes().Where(t => !t.IsNested))
	{
		Console.WriteLine($"  type {type.FullName}");
		foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
		{
			Console.WriteLine($"    {property.Name} = {property.GetValue(null)}");
		}
		// IsLiteral keeps only const fields, so static readonly fields are not printed;
		// GetValue(null) works because these members are static.
		foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
		{
			Console.WriteLine($"    {field.Name} = {field.GetValue(null)}");
		}
	}
}
