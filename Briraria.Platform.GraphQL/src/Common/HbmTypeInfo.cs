/*
 * Describes how one hbm type appears in the GraphQL API for one nullability: its C# type, its
 * operation set type, and whether ordering, handle treatment and API support apply.
 */
namespace Briraria.Platform.GraphQL.Common
{
    public class HbmTypeInfo
    {
        public bool IsApiNullable { get; private set; }
        public bool IsSupportedInGraphQLAPI { get; set; } = true;
        public string SourceType { get; set; }
        public CSTypeInfo CSType { get; set; }
        /// <summary>
        /// May be null, as the registry leaves it for non-nullable byte arrays.
        /// </summary>
        public CSTypeInfo OperationSetType { get; set; }
        public bool IsOrderingSupported { get; set; }
        public bool IsHandle { get; set; }

        public HbmTypeInfo(string sourceType, bool isApiNullable, CSTypeInfo csType, CSTypeInfo operationSetType, bool orderingSupported = true)
        {
            IsApiNullable = isApiNullable;
            SourceType = sourceType;
            CSType = csType;
            OperationSetType = operationSetType;
            IsOrderingSupported = orderingSupported;
        }
    }
}
