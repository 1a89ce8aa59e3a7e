/*
 * Turns one .resx file into C# source for a strongly typed resource class, appending to a builder
 * the caller may reuse across files. On first use the builder receives an embedded template with
 * its placeholder namespace and class names replaced; each call then adds a namespace block
 * holding a partial class with one static property per string resource.
 */
using System.IO;
using System.Linq;
using System.Text;
using Briraria.Platform.CodeGeneration.EntityFramework;
using System.Reflection;
using System.Resources.NetStandard;

namespace Briraria.Platform.CodeGeneration
{
	internal sealed class ResourceCodeFactory : IResourceCodeFactory
	{
		public void CreateResourceCode(string path,
			string namespaceName, string className, StringBuilder builder)
		{
			// Testing for an empty builder lets several files share one builder while the template
			// is written only once.
			if (builder.Length == 0)
			{
				using (Stream stream = Assembly.GetExecutingAssembly()
					.GetManifestResourceStream($"{GetType().Namespace}.Resources.txt"))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						string resourceCode = reader.ReadToEnd()
							.Replace(@"StronglyTypedNamespace", namespaceName)
							.Replace(@"StronglyTypedClassName", className);
						builder.Append(resourceCode);
					}
				}
			}

			using (ResXResourceReader resourceReader = new ResXResourceReader(path))
			{
				var dictionaryEnumerator = resourceReader.GetEnumerator();

				builder.AppendFormat("namespace {0}\n", namespaceName);
				builder.AppendFormat("{{\n");

				builder.Indent(1).AppendFormat("public partial class {0}\n", className);
				builder.Indent(1).AppendFormat("{{\n");

				while (dictionaryEnumerator.MoveNext())
				{
					if (dictionaryEnumerator.Key is string resourceName)
					{
						if (dictionaryEnumerator.Value is string resourceValue)
						{
							// Dots cannot appear in property names, so "Errors.NotFound" becomes
							// property Errors_NotFound while the lookup still uses
							// "Errors.NotFound".
							string propertyName = resourceName.Replace(@".", @"_");
							// Only the first line of the value goes into the doc comment;
							// "Line1\r\nLine2" gives "Line1".
							string firstLine = resourceValue.Split('\r', '\n').FirstOrDefault();
							builder.Indent(2).AppendLine(@"/// <summary>");
							builder.Indent(2).AppendFormat(/*lang=csharp*/ "///   Looks up a localized string similar to {0}\n", firstLine);
							builder.Indent(2).AppendLine(@"/// </summary>");
							builder.Indent(2).AppendFormat(/*lang=csharp*/ "public static string {0}\n", propertyName);
							builder.Indent(2).AppendFormat(/*lang=csharp*/ "{{\n");
							builder.Indent(3).AppendFormat(/*lang=csharp*/ "get => ResourceManager.GetString(\"{0}\", resourceCulture);\n", resourceName);
							builder.Indent(2).AppendFormat(/*lang=csharp*/ "}}\n\n");
						}
					}
				}

				builder.Indent(1).AppendFormat(/*lang=csharp*/ "}}\n");
				builder.AppendFormat(/*lang=csharp*/ "}}\n");
			}
		}
	}
}
