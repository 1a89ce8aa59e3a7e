/*
 * Maps a mapping's property type name to a tuple for code generation: an optional wider storage
 * type, the CLR type name, a DataType value, whether it is a value type, and an optional converter
 * expression. Built-in names are matched directly. Other names are tried as external enums,
 * mapping enums, context interfaces and type definitions, and enums get an EF Core string or
 * number converter chosen from the column's SQL types.
 */
using System;
using System.CodeDom;
using System.Linq;
using Briraria.Platform.Metadata;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class DataTypeExtension
    {
        public static (string PropertyType, string PropertyCType, DataType DataType, bool IsValueType, string Converter) GetPropertyType(this string propertyType,
            HbmDetails[] details = null, CodeContext state = null)
        {
            // The U+202C character is trimmed from both ends before matching, and the trimmed name
            // is also what the fallback receives.
            switch (propertyType.Trim('\u202C'))
            {
                case "Binary":
                case "Byte[]":
                    return (null, "Byte[]", DataType.Binary, false, null);
                case "Blob":
                case "BinaryBlob":
                    return (null, "Byte[]", DataType.BinaryBlob, false, null);
                case "Boolean":
                    return (null, "Boolean", DataType.Boolean, true, null);
                // Byte, Int16 and Int32 get Int64 as the first element, and Single gets Double;
                // every other built-in leaves it null.
                case "Byte":
                    return ("Int64", "Byte", DataType.Byte, true, null);
                case "Date":
                    return (null, "DateTime", DataType.Date, true, null);
                case "DateTime":
                    return (null, "DateTime", DataType.DateTime, true, null);
                case "Decimal":
                    return (null, "Decimal", DataType.Decimal, true, null);
                case "Double":
                    return (null, "Double", DataType.Double, true, null);
                case "Guid":
                    return (null, "Guid", DataType.Guid, true, null);
                case "Int16":
                    return ("Int64", "Int16", DataType.Int16, true,null);
                case "Int32":
                    return ("Int64", "Int32", DataType.Int32, true,null);
                case "Int64":
                    return (null, "Int64", DataType.Int64, true, null);
                // Serializable, Text, StringClob, Xml and Json all map to a Byte[] CLR type while
                // keeping distinct DataType values.
                case "Serializable":
                    return (null, "Byte[]", DataType.BinaryBlob, false,null);
                case "Single":
                    return ("Double", "Single", DataType.Single, true,null);
                case "String":
                    return (null, "String", DataType.String, false,null);
                case "Text":
                    return (null, "Byte[]", DataType.StringClob, false,null);
                case "StringClob":
                    return (null, "Byte[]", DataType.StringClob, false, null);
                case "Time":
                    return (null, "DateTime", DataType.Time, true, null);
                case "TimeSpan":
                    return (null, "TimeSpan", DataType.TimeSpan, true, null);
                case "Xml":
                    return (null, "Byte[]", DataType.Xml, false, null);
                case "Json":
                    return (null, "Byte[]", DataType.Json, false,null);
                default:
                    return GetUnknownPropertyType(propertyType.Trim('\u202C'), details, state);
            }
        }

        /// <summary>
        /// Tries each source in turn and returns the first match; with no state, or when nothing
        /// matches, it throws.
        /// </summary>
        private static (string PropertyType, string PropertyCType, DataType DataType, bool IsValueType, string Converter) GetUnknownPropertyType(this string propertyType,
            HbmDetails[] details = null, CodeContext state = null)
        {
            // An enum from external or source code wins over anything declared in the mappings.
            var externalType = state?.FindExternalOrSourceType(propertyType);
            if (externalType != null && externalType.IsEnum)
            {
                return GetEnumPropertyType(propertyType, details);
            }
            if (state?.Mappings is {} mappings)
            {
                foreach (var mapping in mappings)
                {
                    // E.g. mapping Sales with enum Status matches either Status or Sales.Status
                    // and always returns the qualified Sales.Status.
                    var enumType = mapping.Enums.FirstOrDefault(e =>
                        e.name == propertyType || $"{mapping.Name}.{e.name}" == propertyType);
                    if (enumType != null)
                    {
                        var enumName = $"{mapping.Name}.{enumType.name}";
                        return GetEnumPropertyType(enumName, details);
                    }

                    // Checked in the same loop as the enums, so an earlier mapping's match beats a
                    // later mapping's enum. An unqualified interface name comes back bare, and a
                    // qualified one comes back whole.
                    var (namespaceName, contextType) = propertyType.Deconstruct();
                    if (contextType != null && $"I{mapping.context}" == contextType)
                    {
                        if (namespaceName == null)
                        {
                            return (contextType, contextType, DataType.Entity, false, null);
                        }
                        return (propertyType, propertyType, DataType.Entity, false, null);
                    }
                }
                
                // Type definitions are searched only after no mapping matched as an enum or a
                // context interface.
                foreach (var mapping in state.Mappings)
                {
                    foreach (var type in mapping.TypeDefinitions)
                    {
                        if (type.name == propertyType || type.@class == propertyType)
                        {
                            // Handle types become entities, and any other definition is treated as
                            // an enum of its class.
                            if (type.@class.IsHandleType())
                            {
                                return (null, type.@class, DataType.Entity, false, null);
                            }
                            else
                            {
                                return GetEnumPropertyType(type.@class, details);
                            }
                        }
                    }
                }
            }
            
            // The unresolved type name is passed as the exception's parameter name.
            throw new ArgumentOutOfRangeException(propertyType);
        }

        private static (string PropertyType, string PropertyCType, DataType DataType, bool IsValueType, string Converter) GetEnumPropertyType(string propertyType,
            HbmDetails[] details)
        {
            // Any detail whose SQL type contains "char" in any case, e.g. NVARCHAR(50), stores the
            // enum as a string. Otherwise it is stored as Int32 through a number converter.
            if (details is {} && details.Any(detail => detail.sqltype != null && detail.sqltype.ToLowerInvariant().Contains("char")))
            {
                return (null, propertyType, DataType.String, true, $"new EnumToStringConverter<{propertyType}>()");
            }
            return (null, propertyType, DataType.Int32, true,$"new EnumToNumberConverter<{propertyType}, int>()");
        }
    }
}
