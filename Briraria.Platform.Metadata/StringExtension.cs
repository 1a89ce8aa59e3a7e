using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// Helpers over names and texts of the mapping.
	/// </summary>
	public static class StringExtension
	{
		/// <summary>
		/// Finds an entity by its name, "Name" or "Namespace.Name"; a name without namespace is looked
		/// up in the mapping whose namespace is <paramref name="defaultNamespace"/>. Extension subclasses
		/// are found too. Both values are null when there is no such entity.
		/// </summary>
		public static (IEntityMapping entityMapping, HbmMapping hbmMapping) GetEntityMapping(this string className, IList<HbmMapping> mappings, string defaultNamespace)
		{
			var (namespaceName, name) = className.Deconstruct();
			namespaceName ??= defaultNamespace;
			foreach (var mapping in mappings.Where(m => m.Name == namespaceName))
			{
				var entityMapping = mapping.GetEntityMappings().FirstOrDefault(e => e.Name == name)
					?? mapping.GetExtensionSubclassMappings().FirstOrDefault(e => e.Name == name);
				if (entityMapping != null)
				{
					return (entityMapping, mapping);
				}
			}
			return (null, null);
		}

		/// <summary>
		/// Splits a full name at its last dot (before any generic arguments): "A.B.C" gives ("A.B", "C"),
		/// "C" gives (null, "C").
		/// </summary>
		public static (string @namespace, string name) Deconstruct(this string fullName)
		{
			if (fullName == null)
			{
				return (null, null);
			}
			var generic = fullName.IndexOf('<');
			var dot = generic < 0 ? fullName.LastIndexOf('.') : fullName.LastIndexOf('.', generic);
			return dot < 0 ? (null, fullName) : (fullName.Substring(0, dot), fullName.Substring(dot + 1));
		}

		/// <summary>
		/// Deconstructs a full name as <see cref="Deconstruct(string)"/> does: var (ns, name) = fullName;
		/// </summary>
		public static void Deconstruct(this string fullName, out string @namespace, out string name)
		{
			(@namespace, name) = fullName.Deconstruct();
		}

		public static string GetNamespaceName(this string fullName)
		{
			return fullName.Deconstruct().@namespace;
		}

		public static string GetClassName(this string fullName)
		{
			return fullName.Deconstruct().name;
		}

		/// <summary>
		/// The value as a C# string literal.
		/// </summary>
		public static string Quote(this string value)
		{
			var builder = new StringBuilder("\"");
			foreach (var c in value)
			{
				switch (c)
				{
					case '"':
						builder.Append("\\\"");
						break;
					case '\\':
						builder.Append("\\\\");
						break;
					case '\n':
						builder.Append("\\n");
						break;
					case '\r':
						builder.Append("\\r");
						break;
					case '\t':
						builder.Append("\\t");
						break;
					default:
						builder.Append(c);
						break;
				}
			}
			return builder.Append('"').ToString();
		}

		/// <summary>
		/// The value as a C# string literal, or "null".
		/// </summary>
		public static string QuoteOrNull(this string value)
		{
			return value == null ? "null" : value.Quote();
		}

		/// <summary>
		/// An SQL formula as a C# verbatim string literal, so that it may span lines.
		/// </summary>
		public static string QuoteFormula(this string value)
		{
			return "@\"" + value.Replace("\"", "\"\"") + "\"";
		}

		public static string MakeInitialLowerCase(this string value)
		{
			return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>
		/// The names under which the entity <paramref name="className"/> ("Name" or "Namespace.Name") is
		/// referred to from code in <paramref name="currentNamespace"/>: its namespace, its interface
		/// ("IName", qualified only when the namespace differs) and its class, qualified.
		/// </summary>
		public static (string @namespace, string interfaceName, string typeName) MakeInterfaceName(this string className, string currentNamespace)
		{
			var (namespaceName, name) = className.Deconstruct();
			namespaceName ??= currentNamespace;
			var interfaceName = namespaceName == currentNamespace ? "I" + name : namespaceName + ".I" + name;
			return (namespaceName, interfaceName, namespaceName + "." + name);
		}

		/// <summary>
		/// The text parts of a mixed element joined as they are; null for null.
		/// </summary>
		public static string JoinString(this string[] lines)
		{
			return lines == null ? null : string.Concat(lines);
		}

		/// <summary>
		/// Whether a typedef class is one of the handle types, whose properties are created lazily
		/// (BlobHandle, ClobHandle, XmlHandle, JsonHandle, optionally with a namespace).
		/// </summary>
		public static bool IsHandleType(this string typeName)
		{
			switch (typeName.GetClassName())
			{
				case "BlobHandle":
				case "ClobHandle":
				case "XmlHandle":
				case "JsonHandle":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The key of an entity's hierarchy: its id, or the key properties of its composite id; empty
		/// when the entity is not found or has no key.
		/// </summary>
		public static ITypeMapping[] GetTypeMappings(this string className, IList<HbmMapping> mappings, string defaultNamespace)
		{
			var entityMapping = className.GetEntityMapping(mappings, defaultNamespace).entityMapping;
			return entityMapping?.GetHbmClass(mappings)?.GetTypeMappings().ToArray() ?? new ITypeMapping[0];
		}

		/// <summary>
		/// The scalar properties of an entity (its base entities and extensions included) named by a
		/// property-ref, a name or a comma separated list of names; the names not found are left out.
		/// </summary>
		public static ITypeMapping[] GetTypeMappings(this string className, string propertyRef, IList<HbmMapping> mappings, string defaultNamespace)
		{
			var entityMapping = className.GetEntityMapping(mappings, defaultNamespace).entityMapping;
			if (entityMapping == null)
			{
				return new ITypeMapping[0];
			}
			var properties = entityMapping.GetChildren(mappings, true, true).OfType<ComponentModel.IProperty>().ToArray();
			return propertyRef.Split(',')
				.Select(name => properties.FirstOrDefault(p => p.Name == name.Trim()))
				.Where(p => p != null)
				.Cast<ITypeMapping>()
				.ToArray();
		}
	}
}
