using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// Reads one mapping document, validated against the mapping schema of this assembly.
	/// </summary>
	public class MappingDocumentParser
	{
		internal const string SchemaResourceName = "Briraria.Platform.Metadata.hibernate-mapping.xsd";

		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(HbmMapping));

		/// <summary>
		/// Reads the mapping and links every node to its parent.
		/// </summary>
		/// <exception cref="XmlSchemaValidationException">The document does not match the schema (an unknown
		/// element or attribute, a wrong value); the exception holds the line and position.</exception>
		public HbmMapping Parse(Stream stream)
		{
			var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
			using (var schemaStream = typeof(MappingDocumentParser).Assembly.GetManifestResourceStream(SchemaResourceName))
			using (var schemaReader = XmlReader.Create(schemaStream))
			{
				settings.Schemas.Add(null, schemaReader);
			}

			HbmMapping mapping;
			using (var reader = XmlReader.Create(stream, settings))
			{
				try
				{
					mapping = (HbmMapping)Serializer.Deserialize(reader);
				}
				catch (InvalidOperationException exception) when (exception.InnerException is XmlSchemaValidationException validationException)
				{
					// The serializer wraps what the validating reader throws.
					ExceptionDispatchInfo.Capture(validationException).Throw();
					throw;
				}
			}

			ComponentLinks.LinkTree(mapping);
			return mapping;
		}
	}
}
