/*
 * Holds the type, member, attribute and parameter names used across the GraphQL layer, plus
 * builders for derived type names. Most builders wrap an adapter's Name in a leading underscore
 * and a fixed suffix. They are written as extension methods on BasePKInfo,
 * ITypeWithPropertiesAdapter, ITypePartAdapter or EntityManyToAnyInfo. Some constants come from
 * nameof, so they follow a rename of the referenced mutation class. Others are fully
 * namespace-qualified type names.
 */
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.Common
{
    public static class CSNames
    {
        public const string Create = "Create";
        public const string Delete = "Delete";
        public const string Mutation = "Mutation";
        public const string Container = "Container";
        public const string Mutate = "Mutate";
        public const string PolymorphicData = "PolymorphicData";
        public const string Data = "Data";
        public const string Payload = "Payload";
        public const string Argument = "Argument";
        public const string FullTextScore = "_FtScore";
        public const string PlatformConnection = "PlatformConnection";
        /// <summary>
        /// SafeDoublePrefix is the prefix
        /// MutationEntityData_LinkedPolymorphicCollection_PropertyName puts in front of a property
        /// name.
        /// </summary>
        public const string SafePrefix = "_";
        public const string SafeDoublePrefix = "__";
        static public string GetCSInterfaceName(string name)
        {
            return "I" + name;
        }

        /// <summary>
        /// Uses the owner's singular Name. An AltPKInfo on Order with first property Code gives
        /// _OrderAltPrimaryKeyForCode; every other key type gives _OrderPrimaryKey.
        /// </summary>
        public static string CSTypeSimpleName(this BasePKInfo pk)
        {
            return pk switch
            {
                AltPKInfo _ => "_" + pk.Owner.Name + "AltPrimaryKeyFor" + pk.Properties[0].Name,
                _ => "_" + pk.Owner.Name + "PrimaryKey",
            };
        }

        /// <summary>
        /// Builds on CSTypeSimpleName, so it inherits the alt-key case: _OrderPrimaryKey becomes
        /// _OrderPrimaryKeyComparer.
        /// </summary>
        public static string CSEqualityComparerName(this BasePKInfo pk)
        {
            return pk.CSTypeSimpleName() + "Comparer";
        }

        public const string ResolverArgs = "ResolverArgs";
        public const string ResolverArgs_ServiceProvider = "ServiceProvider";
        public const string ResolverArgs_DLContext = "DLContext";
        /// <summary>
        /// ResolverArgs_DbContext is "Db" while Query_DbContext and QueryDbContextField are
        /// "DbContext". These members differ in text, so they are not interchangeable.
        /// </summary>
        public const string ResolverArgs_DbContext = "Db";
        public const string ResolverArgs_ResolveContext = "ResolveContext";
        public const string ResolverArgs_BaseContext = "BaseContext";
        public const string IDataLoaderResult = "IDataLoaderResult";
        public const string IDbContext = "IDbContext";

        public const string IDefaultBusinessBlobApi = "IDefaultBusinessBlobApi";
        public const string IBusinessBlobApi = "IBusinessBlobApi";
        public const string BaseBusinessBlobApi = "BaseBusinessBlobApi";
        public const string DefaultBusinessBlobApi = "DefaultBusinessBlobApi";
        public const string BaseDefaultBusinessBlobApi = "BaseDefaultBusinessBlobApi";
        public const string GetHandle = "GetHandle";

        public const string BlobInfo = "BlobInfo";
        public const string BlobLoadClientHandle = "BlobLoadClientHandle";
        public const string BlobLoadClientHandle_Path = "Path";
        public const string BlobLoadClientHandle_PKValues = "PKValues";
        public const string BlobLoadClientHandle_InterfaceName = "InterfaceName";
        public const string BlobUri = "BlobUri";
        public const string Handle = "Handle";
        public const string IMiddlewareContext = "IMiddlewareContext";
        /// <summary>
        /// The trailing dot lets callers append a member name directly after the prefix.
        /// </summary>
        public const string HqlQueryArgumentPrefix = "HqlQueryArgument.";
        public const string MiddlewareContextBase_Db = "Db";
        public const string EnumOperationSet = "EnumOperationSet";
        public const string NullableEnumOperationSet = "NullableEnumOperationSet";
        public const string XToOneOperationSet = "XToOneOperationSet";
        public const string CollectionOperationSet = "CollectionOperationSet";
        public const string FilterOr = "Or";
        public const string FilterAnd = "And";

        public const string LoadLinkedEntitiesCommonArgs = "LoadLinkedEntitiesCommonArgs";
        public const string LoadLinkedEntitiesCommonArgs_Db = "Db";
        public const string LinkedEntitiesResolvers = "LinkedEntitiesResolvers";

        /// <summary>
        /// Entity Order gives _OrderLinkedEntitiesResolvers.
        /// </summary>
        public static string GetLinkedEntitiesResolversClassName(string entityName)
        {
            return "_" + entityName + CSNames.LinkedEntitiesResolvers;
        }

        public const string FilterNavigationPropertyAttribute = "NavigationProperty";
        public const string PolymorphicAttribute = "Polymorphic";
        public const string PropertyOwnerAttribute = "PropertyOwner";
        /// <summary>
        /// Unlike the three attribute names above, this one is namespace-qualified.
        /// </summary>
        public const string PrimaryKeyAttribute = "Briraria.Platform.Storage.Attributes.PrimaryKey";

        public const string BaseQuery = "BaseQuery";
        public const string Query = "_Query";
        public const string Query_ServiceProvider = "ServiceProvider";
        public const string Query_DbContext = "DbContext";
        public const string EntityByPKResolvers = "_EntityByPKResolvers";
        public const string EntityListResolvers = "_EntityListResolvers";
        public const string MiddlewareContextBaseType = "MiddlewareContextBase";
        public const string LambdaExpressions = "_LambdaExpressions";
        public const string MiddlewareContextBaseParam = "baseContextData";
        public const string QueryContext = "QueryContext";
        public const string QueryDbContextField = "DbContext";
        public const string ResolveConnectionContextFactory = "ResolveConnectionContextFactory";
        public const string ResolveConnectionContextArgs = "ResolveConnectionContextArgs";

        public const string BaseResolveConnectionContext_ClassName = "BaseResolveConnectionContext";
        public const string BaseResolveConnectionContext_GetUniqueLoaderKey = "GetUniqueLoaderKey";

        public const string QueryManager = "QueryManager";
        public const string BatchingQueryManager = "BatchingQueryManager";
        public const string QueryFilter = "QueryFilter";

        /// <summary>
        /// This overload gives _OrderOrderItem. The overload below that takes a many-to-any
        /// property inserts its name after an underscore: _Order_LinesOrderItem.
        /// </summary>
        public static string OrderItemClassName(this ITypeWithPropertiesAdapter entity)
        {
            return "_" + entity.Name + "OrderItem";
        }

        /// <summary>
        /// Joins Namespace and the simple name from OrderItemClassName with a dot, for example
        /// Shop.Model._OrderOrderItem.
        /// </summary>
        public static string OrderItemClassFullName(this ITypeWithPropertiesAdapter entity)
        {
            return entity.Namespace + "." + entity.OrderItemClassName();
        }

        public static string OrderItemClassName(this ITypeWithPropertiesAdapter entity, EntityBasePropertyInfo manyToAnyInfo)
        {
            return "_" + entity.Name + "_" + manyToAnyInfo.Name + "OrderItem";
        }

        /// <summary>
        /// Entity Order gives _OrderQueryFilter. The polymorphic variant below adds the property
        /// name: _Order_LinesQueryFilter.
        /// </summary>
        public static string FilterClassName(this ITypeWithPropertiesAdapter entity)
        {
            return "_" + entity.Name + QueryFilter;
        }

        public static string PolymorphFilterClassName(this ITypeWithPropertiesAdapter entity, EntityBasePropertyInfo manyToAnyInfo)
        {
            return "_" + entity.Name + "_" + manyToAnyInfo.Name + QueryFilter;
        }

        /// <summary>
        /// The three generic names put whatever CSInterfaceName returns between the angle brackets,
        /// for example QueryFilter&lt;IOrder&gt;.
        /// </summary>
        public static string QueryFilterTypedClassName(this ITypeWithPropertiesAdapter entity)
        {
            return "QueryFilter<" + entity.CSInterfaceName + ">";
        }

        public static string IQueryFilterInterface(this ITypeWithPropertiesAdapter entity)
        {
            return "IQueryFilter<" + entity.CSInterfaceName + ">";
        }

        public static string IOrderItemInterface(this ITypeWithPropertiesAdapter entity)
        {
            return "IOrderItem<" + entity.CSInterfaceName + ">";
        }

        public static string FilterClassFullName(this ITypeWithPropertiesAdapter entity)
        {
            return entity.Namespace + "." + entity.FilterClassName();
        }


        /// <summary>
        /// The constants here and SortDirection below are namespace-qualified type names, not
        /// simple names.
        /// </summary>
        public const string QueryFilterCountCriteria = "Briraria.Platform.GraphQL.Services.Filters.QueryFilterCountCriteria";
        public const string OrderItem = "Briraria.Platform.GraphQL.Services.Ordering.OrderItem";

        /// <summary>
        /// MutationArgument_Type and MutationEntityArgument both come from
        /// nameof(MutationEntityArgument) and always hold the same text.
        /// </summary>
        public const string MutationArgument_Type = nameof(MutationEntityArgument);
        public const string MutationArgument_DataProperty = "Data";
        public const string DeleteEntityArgument_PK_PropertyName = "Pk";
        public const string DeleteEntityArgument_PKs_PropertyName = "Pks";
        public const string MutationPayload_ClassName = nameof(MutationPayload);
        public const string MutationPayload_DataProperty = "Data";
        public const string MutationEntityData = nameof(MutationEntityData);
        public const string EntityMutationNodeInterface = "IMutationEntityData";
        public const string MutationEntityArgument = nameof(MutationEntityArgument);
        public const string MutationEntityArgument_MutationData_PropertyName = "MutationData";
        public const string MutationEntityArgument_MutationDataList_PropertyName = "MutationDataList";
        public const string MutationEntityDataContainer = nameof(MutationEntityDataContainer);
        public const string MutationPolymorphicDataContainer = nameof(MutationPolymorphicDataContainer);

        public static readonly string MutationEntityData_EntityType_PropertyName = "_EntityImplementationType";

        /// <summary>
        /// Property Lines gives __Lines.
        /// </summary>
        public static string MutationEntityData_LinkedPolymorphicCollection_PropertyName(string entityPropertyName)
        {
            return SafeDoublePrefix + entityPropertyName;
        }

        /// <summary>
        /// Entity Order gives _MutationOrderData here and _MutationOrderDataContainer in the next
        /// builder.
        /// </summary>
        public static string MutationEntityTypeName(this ITypePartAdapter entity)
        {
            return "_Mutation" + entity.Name + "Data";
        }

        public static string MutationEntityContainerTypeName(this ITypePartAdapter entity)
        {
            return "_Mutation" + entity.Name + "DataContainer";
        }


        /// <summary>
        /// Owner Name and property Name are joined without a separator: owner Order with property
        /// Lines gives _OrderLinesPolymorphicDataContainer.
        /// </summary>
        public static string MutationPolymorphicContainerTypeName(this EntityManyToAnyInfo property)
        {
            return "_" + property.Owner.Name + property.Name + "PolymorphicDataContainer";
        }

        /// <summary>
        /// The action enum is formatted through ToString, which yields its member name.
        /// </summary>
        public static string MutationEntityContainer_EntityDataProperty(ITypePartAdapter entity, MutationActionType action)
        {
            // Delete ignores the entity and returns just "Delete". Any other action value gives
            // its name followed by the entity Name.
            if (action == MutationActionType.Delete)
            {
                return $"{action}";
            }
            return $"{action}{entity.Name}";
        }

        /// <summary>
        /// Entity Order gives _MutateOrderArgument, _MutateOrderPayload and _DeleteOrderArgument
        /// from these three builders.
        /// </summary>
        public static string MutateEntityArgumentTypeName(this ITypePartAdapter entity)
        {
            return "_Mutate" + entity.Name + Argument;
        }

        public static string MutateEntityPayloadTypeName(this ITypePartAdapter entity)
        {
            return "_Mutate" + entity.Name + Payload;
        }

        public static string DeleteEntityArgumentTypeName(this ITypePartAdapter entity)
        {
            return "_Delete" + entity.Name + Argument;
        }

        /// <summary>
        /// Returns statement text without a trailing semicolon: Create gives
        /// base.SetCreateContainer(value).
        /// </summary>
        public static string BuildActionContainerStatementTextByOperationName(string operationName)
        {
            return "base.Set" + operationName + "Container(value)";
        }

        public const string LinqContextName = "__context";
        public const string LinqCurrentObjectName = "this";

        public const string PrimaryKeys = "PrimaryKeys";

        public const string TvpFullText = "TvpFullText";
        public const string FtScoreAttribute = "FtScore";
        public const string KeyRecord = "KeyRecord";
        public const string JoinResult = "JoinResult";
        public const string Left = "Left";
        public const string Right = "Right";

        public const string SortDirection = "Briraria.Platform.Storage.Ordering.SortDirection";
        public const string Asc = "Asc";

        public static readonly string OrderItem_OrderByDefaultItems = "_OrderByDefaultItems";

        public const string IDataLoaderContextAccessorType = "IPlatformDataLoaderContextAccessor";

        public const string GetPrimaryKeyRecord = "GetPrimaryKeyRecord";

        /// <summary>
        /// Property Code gives GetKeyRecordByCode.
        /// </summary>
        public static string GetEntityToPKField(string propertyName)
        {
            return "GetKeyRecordBy" + propertyName;
        }
    }
}
