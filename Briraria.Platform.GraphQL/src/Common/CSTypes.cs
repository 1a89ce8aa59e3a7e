/*
 * Static catalogue of name-only CSTypeInfo descriptors for operation set types, all built by
 * CreateOperationSet with no namespace and no TypeIfStandard. Each set is a value type by default,
 * while the string sets and the nullable byte array set pass false. StandardHbmTypeRegistry pairs
 * these descriptors with hbm type names. Names containing "Nullable" mark the nullable member of
 * each pair, and the registry checks this.
 */
namespace Briraria.Platform.GraphQL.Common
{
    public class CSTypes
    {
        public static readonly CSTypeInfo BoolOperationSet = CreateOperationSet("BoolOperationSet");

        public static readonly CSTypeInfo DateTimeOperationSet = CreateOperationSet("DateTimeOperationSet");

        public static readonly CSTypeInfo DecimalOperationSet = CreateOperationSet("DecimalOperationSet");

        public static readonly CSTypeInfo DoubleOperationSet = CreateOperationSet("DoubleOperationSet");

        public static readonly CSTypeInfo GuidOperationSet = CreateOperationSet("GuidOperationSet");

        public static readonly CSTypeInfo LongOperationSet = CreateOperationSet("LongOperationSet");

        /// <summary>
        /// Passing false makes this descriptor report a reference type, unlike the default.
        /// </summary>
        public static readonly CSTypeInfo StringOperationSet = CreateOperationSet("StringOperationSet", false);

        public static readonly CSTypeInfo TimeSpanOperationSet = CreateOperationSet("TimeSpanOperationSet");

        /// <summary>
        /// The registry gives this one set to both the nullable and the non-nullable handle types.
        /// </summary>
        public static readonly CSTypeInfo HandleOperationSet = CreateOperationSet("HandleOperationSet");

        public static readonly CSTypeInfo FTGroupOperationSet = CreateOperationSet("FTGroupOperationSet");

        /// <summary>
        /// Names from here on must contain "nullable" (case-insensitive), or
        /// StandardHbmTypeRegistry.Add rejects them as its nullable argument.
        /// </summary>
        public static readonly CSTypeInfo NullableBoolOperationSet = CreateOperationSet("NullableBoolOperationSet");

        public static readonly CSTypeInfo NullableDateTimeOperationSet = CreateOperationSet("NullableDateTimeOperationSet");

        public static readonly CSTypeInfo NullableDecimalOperationSet = CreateOperationSet("NullableDecimalOperationSet");

        public static readonly CSTypeInfo NullableDoubleOperationSet = CreateOperationSet("NullableDoubleOperationSet");

        public static readonly CSTypeInfo NullableGuidOperationSet = CreateOperationSet("NullableGuidOperationSet");

        public static readonly CSTypeInfo NullableLongOperationSet = CreateOperationSet("NullableLongOperationSet");

        public static readonly CSTypeInfo NullableStringOperationSet = CreateOperationSet("NullableStringOperationSet", false);

        public static readonly CSTypeInfo NullableTimeSpanOperationSet = CreateOperationSet("NullableTimeSpanOperationSet");

        public static readonly CSTypeInfo NullableByteArrayOperationSet = CreateOperationSet("NullableByteArrayOperationSet", false);

        /// <summary>
        /// Uses the namespace-less constructor, so GetFinalName returns exactly the given name.
        /// </summary>
        private static CSTypeInfo CreateOperationSet(string name, bool isValueType = true)
        {
            return new CSTypeInfo(name, isValueType);
        }
    }
}
