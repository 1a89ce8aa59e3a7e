/*
 * Adds Entity Framework validation attributes to a generated CodeDom property, choosing them from
 * the mapping flags and the column data type. It also keeps per-property values in the property's
 * UserData dictionary under fixed string keys, which the getters read back by casting.
 */
using System;
using System.CodeDom;
using System.Runtime.CompilerServices;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
	public static class CodeMemberPropertyExtension
	{
		/// <summary>
		/// Attributes are added in a fixed order: NotMapped, then Required, then at most one
		/// attribute chosen by data type. The resources, state and className arguments are only
		/// passed on to the attribute helpers.
		/// </summary>
		internal static void AddValidationAttributes(this CodeMemberProperty memberProperty, bool mapped, bool required,
			DataType dataType, int maxLength, int? minValue, int? maxValue,
			string resources, CodeContext state, string className)
		{
			if (!mapped)
			{
				memberProperty.AddNotMappedAttribute();
			}

			if (required)
			{
				memberProperty.AddRequiredAttribute(resources, state, className);
			}

			// Text kinds get a max-length attribute. Numeric kinds get a range, where a null bound
			// falls back to that type's own limit. For example, Short with minValue null and
			// maxValue 100 yields a range of -32768 to 100. The listed non-numeric kinds get
			// nothing, and any other enum value throws.
			switch (dataType)
			{
				case DataType.Text:
					memberProperty.AddMaxLengthAttribute(resources, maxLength, state, className);
					break;
				case DataType.TextMultiline:
					memberProperty.AddMaxLengthAttribute(resources, maxLength, state, className);
					break;
				case DataType.Integer:
					memberProperty.AddRangeAttribute(resources, minValue ?? byte.MinValue, maxValue ?? byte.MaxValue, state, className);
					break;
				case DataType.Decimal:
					memberProperty.AddRangeAttribute(resources, (minValue ?? (double)decimal.MinValue), (maxValue ?? (double)decimal.MaxValue), state, className);
					break;
				case DataType.Double:
					memberProperty.AddRangeAttribute(resources, minValue ?? double.MinValue, maxValue ?? double.MaxValue,
						state,className);
					break;
				case DataType.Short:
					memberProperty.AddRangeAttribute(resources, minValue ?? short.MinValue, maxValue ?? short.MaxValue,
						state, className);
					break;
				case DataType.Integer32:
					memberProperty.AddRangeAttribute(resources, minValue ?? int.MinValue, maxValue ?? int.MaxValue,
						state, className);
					break;
				case DataType.Integer64:
					memberProperty.AddRangeAttribute(resources, minValue ?? long.MinValue, maxValue ?? long.MaxValue, state,
						className);
					break;
				case DataType.Float:
					memberProperty.AddRangeAttribute(resources, minValue ?? float.MinValue, maxValue ?? float.MaxValue,
						state, className);
					break;
				case DataType.Guid:
				case DataType.File:
				case DataType.Binary:
				case DataType.AnsiText:
				case DataType.Boolean:
				case DataType.Date:
				case DataType.DateTime:
				case DataType.Time:
				case DataType.Reference:
				case DataType.Image:
				case DataType.Animation:
					break;
				default:
					throw new NotSupportedException($"DataType.{dataType} is not supported");
			}
		}

		/// <summary>
		/// Returns null when "Field" was never stored, and throws InvalidCastException if a
		/// non-string value was stored under it.
		/// </summary>
		internal static string GetFieldName(this CodeMemberProperty property)
		{
			return (string) property.UserData["Field"];
		}

		/// <summary>
		/// Reads the value written by SetDeclaredInterfaceType. It is null if that was never called
		/// for this property.
		/// </summary>
		internal static CodeTypeDeclaration GetDeclaredInterfaceType(this CodeMemberProperty codeMemberProperty)
		{
			return (CodeTypeDeclaration) codeMemberProperty.UserData["DeclaredInterfaceType"];
		}

		internal static void SetDeclaredInterfaceType(this CodeMemberProperty codeMemberProperty, CodeTypeDeclaration interfaceType)
		{
			codeMemberProperty.UserData["DeclaredInterfaceType"] = interfaceType;
		}
	}
}
