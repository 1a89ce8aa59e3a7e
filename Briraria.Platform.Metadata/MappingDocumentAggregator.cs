using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// Collects mapping documents from files and embedded resources.
	/// </summary>
	public class MappingDocumentAggregator
	{
		private readonly MappingDocumentParser _parser = new MappingDocumentParser();
		private readonly List<HbmMapping> _mappings = new List<HbmMapping>();

		/// <exception cref="System.Xml.Schema.XmlSchemaValidationException">The document does not match the
		/// mapping schema.</exception>
		public void Add(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
			{
				_mappings.Add(_parser.Parse(stream));
			}
		}

		/// <exception cref="System.Xml.Schema.XmlSchemaValidationException">The document does not match the
		/// mapping schema.</exception>
		public void Add(Assembly assembly, string resourceName)
		{
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				_mappings.Add(_parser.Parse(stream));
			}
		}

		/// <summary>
		/// The mappings added so far, in the order they were added.
		/// </summary>
		public IList<HbmMapping> List()
		{
			return _mappings;
		}
	}
}
