/*
 * Base for properties that map to a single column with a scalar type. The constructor resolves
 * standard type information for the HbmType at the requested API nullability, along with the
 * non-nullable and nullable C# types. It also stores the column and nullability details. Most
 * flags derive from that type information and fall back to false or null when the type has no
 * standard entry.
 */
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public abstract class EntitySimplePropertyInfo : EntityBasePropertyInfo
    {
        public override bool IsApiNullable { get;  }
        public bool SupportsFullText { get; set; }
        public bool CanBeSortedByInFullTextService => SupportsFullText;
        public CSTypeInfo CSType => HbmTypeInfo?.CSType;
        public CSTypeInfo CSNullableType { get; protected set; }
        public CSTypeInfo CsNotNullableType { get; protected set; }
        public virtual CSTypeInfo CSMutationType => CSType;
        public virtual CSTypeInfo CSNullableMutationType => CSNullableType;
        public HbmType HbmType { get; private set; }
        public HbmTypeInfo HbmTypeInfo { get; protected set; }
        public bool IsTypeSupported => HbmTypeInfo != null;
        public bool IsOrderingSupported => HbmTypeInfo?.IsOrderingSupported ?? false;
        public HbmColumn Column { get; private set; }
        public string ColumnName { get; private set; }
        public bool IsDbNullable { get; private set; }
        public bool CaseSensitive => Column?.casesensitive ?? false;
        public bool IsSupportedInGraphQLAPI => HbmTypeInfo?.IsSupportedInGraphQLAPI ?? false;
        public bool IsSupportedInGeneratedCode => CSType != null;
        /// <summary>
        /// Yields ".Value" only for an API-nullable value type, such as a nullable integer, so
        /// generated code can unwrap it. Reference types and non-nullable properties get an empty
        /// suffix.
        /// </summary>
        public string EnsuredCSValue => !IsApiNullable || !CSType.IsValueType ? string.Empty : ".Value";
        public bool IsStringType => HbmTypeInfo?.SourceType == "String";
        public bool IsLongType => StandardHbmTypeRegistry.Longs.Contains(HbmTypeInfo?.SourceType);
        public bool IsHandle => HbmTypeInfo?.IsHandle ?? false;
        public EntitySimplePropertyInfo(IHasApiProperties owner, HbmType hbmType, HbmColumn column, string columnName, bool isApiNullable, bool isDbNullable, IEntityPropertyMapping propertyMapping = null)
            : base(owner, propertyMapping)	
        {
            HbmType = hbmType;
            HbmTypeInfo = HbmType.GetStandardTypeInfo(isApiNullable);
            CsNotNullableType = HbmType.GetStandardTypeInfo(false)?.CSType;
            // The nullable C# type is looked up only when the type at the requested nullability
            // has a C# type; otherwise CSNullableType stays null.
            if (HbmTypeInfo?.CSType != null)
            {
                CSNullableType = HbmType.GetStandardTypeInfo(true).CSType;
            }
            Column = column;
            ColumnName = columnName;
            IsApiNullable = isApiNullable;
            IsDbNullable = isDbNullable;
        }
        public bool MatchesLinkedColumnName(string linkedColumnName) => linkedColumnName == ColumnName;
    }
}
