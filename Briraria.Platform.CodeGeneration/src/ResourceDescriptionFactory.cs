using System;
using System.IO;
using System.Resources;
using System.Resources.NetStandard;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Compiles a .resx file into binary .resources content to be embedded in the assembly.
	/// </summary>
	internal sealed class ResourceDescriptionFactory : IResourceDescriptionFactory
	{
		public ResourceDescription CreateResourceDescription(GeneratorExecutionContext context,
			string path, string namespaceName, string className, string locale = null)
		{
			using (var reader = new ResXResourceReader(path))
			{
				var dictionaryEnumerator = reader.GetEnumerator();
				using (MemoryStream outputStream = new MemoryStream())
				using (ResourceWriter writer = new ResourceWriter(outputStream))
				{
					// Add each object in the input string to the .resources file
					while (dictionaryEnumerator.MoveNext())
					{
						if (dictionaryEnumerator.Key is string resourceKey)
						{
							if (dictionaryEnumerator.Value is string resourceValue)
							{
								// Keys are stored as written, since the generated properties look them up so.
								// Ignore exceptions caused by attempting to add a duplicate Name,
								// which can occur since the comparer ignores case.
								try
								{
									// AddResource rejects names that differ only by case; the
									// later duplicate is then dropped with a warning rather than
									// failing the build.
									writer.AddResource(resourceKey, resourceValue);
								}
								catch (ArgumentException)
								{
									context.LogWarning($"Duplicate resource \"{resourceKey}\" ignored. Resources are case insensitive.", Warning.CodeGeneration);
								}
							}
						}
					}
					// Generate must run before the stream is read; until then the written data is
					// not complete.
					writer.Generate();

					// Copy the generated resources into a separate stream
					outputStream.Position = 0;
					// The copy is made because the writer and its stream are disposed when this
					// method returns, while the returned delegate reads the stream later.
					var resourceDescriptionStream = new MemoryStream();
					outputStream.CopyTo(resourceDescriptionStream);
					resourceDescriptionStream.Position = 0;
					// Create an embeddable resource and add the opened stream of the .resource file
					var resourceName = namespaceName + "." + className + ".resources";
					if (!String.IsNullOrWhiteSpace(locale))
					{
						// Localized files get the culture in their name, for example
						// "Ns.Strings.ru.resources" beside "Ns.Strings.resources".
						resourceName = namespaceName + "." + className + "." + locale + ".resources";
					}

					return new ResourceDescription(resourceName, () => resourceDescriptionStream, isPublic: true);
				}
			}
		}
	}
}
