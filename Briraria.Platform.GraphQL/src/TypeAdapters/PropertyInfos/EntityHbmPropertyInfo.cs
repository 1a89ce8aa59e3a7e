/*
 * Wraps a mapped scalar property as a simple property. Column, name and API and database
 * nullability are read from the mapping and passed to the base constructor. A type the base cannot
 * resolve is looked up by name in the registry, using the owner's namespace. A registered enum
 * adapter provides the types, any other registered adapter raises NotSupportedException, and an
 * unregistered name leaves HbmTypeInfo null.
 */
using System;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;
using JetBrains.Annotations;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    /// <summary>
    /// Класс, который представляет информацию о свойстве сущности хибернейта
    /// </summary>
    [PublicAPI]
    public class EntityHbmPropertyInfo : EntitySimplePropertyInfo
    {

        public HbmProperty Property
        {
            get => (HbmProperty)PropertyMapping;
            set => PropertyMapping = value;
        }
        /// <summary>
        /// Each property's access comes from its apiaccess mapping value, so the obsolete CanRead
        /// and CanChange flags in the base follow it.
        /// </summary>
        public override HbmPropertyApiAccess ApiAccess => Property.apiaccess;

        public EnumAdapter EnumAdapter { get; private set; }
        public bool IsEnum => EnumAdapter != null;

        public EntityHbmPropertyInfo(HbmProperty hbmProperty, [NotNull] IHasApiProperties owner, [NotNull] TypesRegistry registry) : base(
            owner,
            hbmProperty.Type,
            hbmProperty.GetColumn(),
            hbmProperty.GetColumnName(),
            hbmProperty.IsApiNullable(),
            hbmProperty.IsDbNullable(),
            hbmProperty)
        {
            // A non-null HbmTypeInfo means the base already recognised the type, so the registry
            // is not consulted.
            if (HbmTypeInfo == null)
            {
                var registeredType = registry.GetByHbmType(hbmProperty.Type, Namespace);
                if (registeredType != null)
                {
                    if (registeredType is EnumAdapter enumAdapter)
                    {
                        EnumAdapter = enumAdapter;
                        CSNullableType = enumAdapter.NullableType;
                        // For example, with IsApiNullable false this picks NonNullableHbmTypeInfo,
                        // while CSNullableType still gets the enum's nullable type for use where
                        // null is allowed.
                        HbmTypeInfo = IsApiNullable ? enumAdapter.NullableHbmTypeInfo : enumAdapter.NonNullableHbmTypeInfo;
                        CsNotNullableType = enumAdapter.NonNullableHbmTypeInfo.CSType;
                        return;
                    }
                    // Reached only when the registry holds this name as some adapter other than an
                    // enum.
                    throw new NotSupportedException("Нарушение целостности логики работы кода. Тип " + registeredType.GetType().Name + " не поддерживается в свойстве " + typeof(EntityHbmPropertyInfo).Name);
                }
            }
        }
    }
}
