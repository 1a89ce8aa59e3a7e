/*
 * Static table that maps hbm type names to a pair of HbmTypeInfo, with the nullable variant first
 * and the non-nullable second. The static constructor fills the table once, group by group, and
 * Dictionary.Add makes any duplicate name an exception. GetHbmTypeInfo picks the variant by
 * nullability and returns null for unknown names. An exception thrown while the table is being
 * filled surfaces as a TypeInitializationException on first use of the class.
 */
using System;
using System.Collections.Generic;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.Common
{
    public static class StandardHbmTypeRegistry
    {
        public const string BlobHandle = nameof(BlobHandle);
        public const string ClobHandle = nameof(ClobHandle);
        public const string XmlHandle = nameof(XmlHandle);
        public const string JsonHandle = nameof(JsonHandle);
        public const string StringHbmType = "String";

        private static readonly CSTypeInfo CSString = new CSTypeInfo(typeof(string));
        private static readonly CSTypeInfo CSBytes = new CSTypeInfo(typeof(byte[]));

        /// <summary>
        /// Uses the default string comparer, so lookups are case-sensitive.
        /// </summary>
        private static Dictionary<string, Tuple<HbmTypeInfo, HbmTypeInfo>> _hbmTypeToNullAndNonNullInfo = new Dictionary<string, Tuple<HbmTypeInfo, HbmTypeInfo>>();

        static StandardHbmTypeRegistry()
        {
            // The lists are assigned before the loops that read them, which depend on them being
            // non-null.
            Longs = new List<string>() { "Byte", "Int16", "Int32", "Int64" };
            Doubles = new List<string>() { "Single", "Double" };
            Dates = new List<string>() { "DateTime", "Date", "Time" };
            ByteArrays = new List<string>() { "Binary", "Byte[]" };
            Handles = new List<string>() { BlobHandle, ClobHandle, XmlHandle, JsonHandle };

            Add<Guid>("Guid", CSTypes.GuidOperationSet, CSTypes.NullableGuidOperationSet);
            Add<decimal>("Decimal", CSTypes.DecimalOperationSet, CSTypes.NullableDecimalOperationSet);
            // Every integer size, Byte through Int64, maps to long with the long operation sets.
            Longs.ForEach(hbmLong => Add<long>(hbmLong, CSTypes.LongOperationSet, CSTypes.NullableLongOperationSet));
            Doubles.ForEach(hbmDouble => Add<double>(hbmDouble, CSTypes.DoubleOperationSet, CSTypes.NullableDoubleOperationSet));
            Add<TimeSpan>("TimeSpan", CSTypes.TimeSpanOperationSet, CSTypes.NullableTimeSpanOperationSet);

            // Added directly because Add<T> requires a struct; both variants share CSString and
            // differ only in operation set.
            _hbmTypeToNullAndNonNullInfo.Add(StringHbmType, Tuple.Create(
                new HbmTypeInfo(StringHbmType, true, CSString, CSTypes.NullableStringOperationSet),
                new HbmTypeInfo(StringHbmType, false, CSString, CSTypes.StringOperationSet)));

            // Date and Time map to DateTime just like DateTime itself.
            Dates.ForEach(hbmDate => Add<DateTime>(hbmDate, CSTypes.DateTimeOperationSet, CSTypes.NullableDateTimeOperationSet));

            Add<bool>("Boolean", CSTypes.BoolOperationSet, CSTypes.NullableBoolOperationSet);

            // because API doesn't support byte type we'll map these hbm types to byte[]

            ByteArrays.ForEach(
                hbmBinary => _hbmTypeToNullAndNonNullInfo.Add(hbmBinary, Tuple.Create(
                    new HbmTypeInfo(hbmBinary, true, CSBytes, CSTypes.NullableByteArrayOperationSet, false),
                    new HbmTypeInfo(hbmBinary, false, CSBytes, null, false))));

            // Handles are strings in C#, use HandleOperationSet for both nullabilities, disable
            // ordering and set IsHandle.
            Handles.ForEach(
                hbmHandle => _hbmTypeToNullAndNonNullInfo.Add(hbmHandle, Tuple.Create(
                    new HbmTypeInfo(hbmHandle, true, CSString, CSTypes.HandleOperationSet, false) { IsHandle = true },
                    new HbmTypeInfo(hbmHandle, false, CSString, CSTypes.HandleOperationSet, false) { IsHandle = true })));
        }

        /// <summary>
        /// All five lists are filled by the static constructor above.
        /// </summary>
        public static readonly List<string> Longs;
        public static readonly List<string> Doubles;
        public static readonly List<string> Dates;
        public static readonly List<string> ByteArrays;
        public static readonly List<string> Handles;

        private static void Add<T>(string hbmType, CSTypeInfo nonNullableOperationSetType, CSTypeInfo nullableOperationSetType)
            where T : struct
        {
            // These checks rely on naming alone: the non-nullable set must not contain "nullable"
            // (case-insensitive), the nullable one must, and null passes either check.
            if (nonNullableOperationSetType != null && nonNullableOperationSetType.Name.ToLowerInvariant().Contains("nullable"))
            {
                throw new ArgumentException($"Вероятная ошибка: имя типа {nonNullableOperationSetType.Name} содержит с Nullable.");
            }

            if (nullableOperationSetType != null && !nullableOperationSetType.Name.ToLowerInvariant().Contains("nullable"))
            {
                throw new ArgumentException($"Вероятная ошибка: имя типа {nullableOperationSetType.Name} не содержит Nullable.");
            }

            // For Guid the nullable variant gets Guid? and the non-nullable variant gets Guid.
            _hbmTypeToNullAndNonNullInfo.Add(hbmType, Tuple.Create(
                new HbmTypeInfo(hbmType, true, new CSTypeInfo(typeof(T?)), nullableOperationSetType),
                new HbmTypeInfo(hbmType, false, new CSTypeInfo(typeof(T)), nonNullableOperationSetType)));
        }

        public static HbmTypeInfo GetHbmTypeInfo(HbmType hbmType, bool isApiNullable)
        {
            return GetHbmTypeInfo(hbmType.name, isApiNullable);
        }

        public static HbmTypeInfo GetHbmTypeInfo(string hbmType, bool isApiNullable)
        {
            // ("Int32", true) returns the long? variant with NullableLongOperationSet, while
            // "int32" finds nothing and yields null.
            if (_hbmTypeToNullAndNonNullInfo.ContainsKey(hbmType))
            {
                var info = _hbmTypeToNullAndNonNullInfo[hbmType];

                return isApiNullable ? info.Item1 : info.Item2;
            }

            return null;
        }
    }
}
