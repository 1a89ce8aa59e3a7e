/*
 * Wraps a mapped enum, exposing its values and flags setting, and precomputes the C# and mapping
 * type descriptors for nullable and non-nullable uses of the enum. The constructor sets Name and
 * runs CalculatePropertiesOnCreating before building the descriptors, since they are built from
 * Namespace and FullName.
 */
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class EnumAdapter : TypePartAdapter, ITypePartAdapter
    {
        public override bool SupportsName => true;
        public override bool SupportsCSInterface => false;

        public HbmEnum Raw { get; }

        public HbmValue[] Values => Raw.value;

        public CSTypeInfo NonNullableType { get; private set; }
        public CSTypeInfo NullableType { get; private set; }

        public HbmTypeInfo NonNullableHbmTypeInfo { get; private set; }
        public HbmTypeInfo NullableHbmTypeInfo { get; private set; }

        public bool IsFlags => Raw.flags;

        public IGqlEnumAdapter GqlEnum { get; set; }

        public EnumAdapter(HbmEnum raw, HbmMapping ownerMapping) : base(ownerMapping)
        {
            Raw = raw;
            Name = raw.Name;
            CalculatePropertiesOnCreating();

            NonNullableType = new CSTypeInfo(Name, Namespace, true, true, false);
            // The nullable variant is the same name with "?" appended, so "Color" becomes
            // "Color?".
            NullableType =  new CSTypeInfo(Name + "?", Namespace, true, true, false);

            // The operation-set types are generic over the namespace-qualified enum name, for
            // example EnumOperationSet<Ns.Color>, and the nullable descriptor uses the
            // NullableEnumOperationSet counterpart.
            var operationSetTypeInfo = new CSTypeInfo($"EnumOperationSet<{Namespace}.{Name}>", false, false, false);
            var nullableOperationSetTypeInfo = new CSTypeInfo($"NullableEnumOperationSet<{Namespace}.{Name}>", false, false, false);

            // Both mapping descriptors share FullName and differ only in the nullable flag and in
            // which C# type and operation set they carry.
            NonNullableHbmTypeInfo = new HbmTypeInfo(FullName, false, NonNullableType, operationSetTypeInfo, true);
            NullableHbmTypeInfo = new HbmTypeInfo(FullName, true, NullableType, nullableOperationSetTypeInfo, true);
        }
    }
}
