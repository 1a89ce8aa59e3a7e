using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public static class MappingsExtension
	{
		/// <summary>
		/// The distinct key shapes of the mapped classes, each as the C# type names of its key
		/// properties as the entity interfaces expose them, e.g. { "long" } or { "long", "DateTime" }.
		/// </summary>
		public static IEnumerable<IEnumerable<string>> GetKeys(this IEnumerable<HbmMapping> mappings)
		{
			return mappings
				.SelectMany(m => m.GetEntityMappings().OfType<HbmClass>())
				.Where(c => c.Mapped)
				.Select(c => c.GetTypeMappings().Cast<IProperty>().Select(p => ToKeyType(p.Type?.name)).ToArray())
				.Where(k => k.Length > 0)
				.GroupBy(k => string.Join(",", k))
				.Select(g => g.First())
				.ToList();
		}

		/// <summary>
		/// The discriminator of a root class and the class's own discriminator value.
		/// </summary>
		public static (HbmDiscriminator discriminator, string discriminatorValue) FindDiscriminator(this HbmClass hbmClass, IList<HbmMapping> mappings)
		{
			return (hbmClass.discriminator, hbmClass.discriminatorvalue);
		}

		private static string ToKeyType(string typeName)
		{
			switch (typeName)
			{
				// Integer keys are held as Int64 by the entity interfaces and their key records.
				case "Byte":
				case "Int16":
				case "Int32":
				case "Int64":
					return "long";
				case "String":
					return "string";
				case "Decimal":
					return "decimal";
				case "Double":
					return "double";
				case "Single":
					return "double";
				case "Boolean":
					return "bool";
				case "Date":
				case "Time":
					return "DateTime";
				case "Binary":
				case "Byte[]":
					return "byte[]";
				default:
					return typeName;
			}
		}
	}
}
