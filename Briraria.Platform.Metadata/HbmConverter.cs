/*
 * Serializes a whole HbmModel to XML and returns the bytes as a base64 string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Briraria.Platform.Metadata
{
	public static class HbmConverter
	{
		/// <summary>
		/// Built once and reused by every call.
		/// </summary>
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(HbmModel));

		/// <summary>
		/// The model as UTF-8 XML in base64.
		/// </summary>
		public static string ToBase64String(HbmModel model)
		{
			using (var stream = new MemoryStream())
			{
				// UTF8Encoding(false) writes no byte-order mark.
				using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
				{
					Serializer.Serialize(writer, model);
				}
				// The inner using disposes the writer first, which flushes its buffered output
				// into the stream before ToArray reads it.
				return Convert.ToBase64String(stream.ToArray());
			}
		}
	}
}
