/*
 * Provides method names as strings. Fixed names are constants; the others are built by joining a
 * prefix, an entity, property or key name, and a suffix. Several builders choose their pattern
 * from the key subtype or from ConnectionTypeEnum. One builder returns a C# call expression rather
 * than a bare name.
 */
#nullable enable
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.Connections;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.Common
{
    public static class CSMethodNames
    {
        public const string IBusinessBlobApi_IsGetInfoSupported = "IsGetInfoSupported";
        public const string IDefaultBusinessBlobApi_GetHandle = "GetHandle";
        public const string DefaultBLBlobApi_AddSupportedTypeAndPath = "AddSupportedTypeAndPath";
        /// <summary>
        /// The entity's Name is appended unchanged, so an entity named Order gives
        /// GetHandleForOrder.
        /// </summary>
        public static string DefaultBLBlobApi_GetHandleFor(EntityAdapter entity)
        {
            return "GetHandleFor" + entity.Name;
        }

        public const string BaseDefaultBLBlobApi_GetBlobInfoAsync = "GetBlobInfoAsync";

        /// <summary>
        /// These are static readonly rather than const. They cannot appear in switch case labels or
        /// attribute arguments, and referencing assemblies read them at run time instead of
        /// embedding the value.
        /// </summary>
        public static readonly string MutationEntityArgument_CreatePayload = "CreatePayload";
        public static readonly string MutationEntityData_AddHandlePropertyNode = "AddHandlePropertyNode";
        public static readonly string MutationEntityData_AddPropertyNode = "AddPropertyNode";
        public static readonly string MutationEntityData_AddCollectionPropertyNode = "AddCollectionPropertyNode";
        public static readonly string MutationEntityData_AddComponentPropertyNode = "AddComponentPropertyNode";
        public static readonly string MutationEntityData_AddPolymorphPropertyNode = "AddPolymorphPropertyNode";
        public static readonly string MutationEntityData_AddActionMutationPropertyNode = "AddActionMutationPropertyNode";
        public static readonly string MutationEntityData_AddPolymorphicDataContainer = "AddPolymorphicDataContainer";
        public static readonly string MutationPolymorphicDataContainer_SetDefaultDiscriminatorValue = "SetDefaultDiscriminatorValue";
        /// <summary>
        /// Unlike the Add... names above, these four start with an underscore, as do the _Load and
        /// _Get builders further down.
        /// </summary>
        public static readonly string MutationEntityData_CreateEntity = "_CreateEntity";
        public static readonly string MutationEntityData_FindEntity = "_FindEntity";
        public static readonly string MutationEntityData_FindEntityInCollection = "_FindEntityInCollection";
        public static readonly string MutationEntityData_DeleteEntity = "_DeleteEntity";

        public const string GetBaseContextData = "GetBaseContextData";
        public const string GetHqlQueryArgument = "GetHqlQueryArgument";

        /// <summary>
        /// Example with owner PluralName Orders: an AltPKInfo whose first property is Code gives
        /// GetOrdersByAltPKsForCodeAsync. An IdInfo, CompositeIdInfo, UniqueFieldPKInfo or NoPKInfo
        /// gives GetOrdersByPKsAsync. The alt branch reads Properties[0], which the public
        /// AltPKInfo constructor always fills.
        /// </summary>
        public static string QueryClassGetEntitiesByPKs(BasePKInfo pk)
        {
            return pk switch
            {
                // only one unique property possible on query level that has a filter builder for list
                // composite/simple keys may contain non-primative properties such as enums, strings which are not supported by query filter builders
                // or if only used for primary key are not exposed via the filter ... therefore only alt pk might contain right property.
                AltPKInfo _ => "Get" + pk.Owner.PluralName + "ByAltPKsFor" + pk.Properties[0].Name + "Async",
                _ => "Get" + pk.Owner.PluralName + "ByPKsAsync"
            };
        }
        /// <summary>
        /// Both this builder and the next use PluralName. Orders gives GetOrdersAsync here and
        /// GetOrdersConnectionAsync below.
        /// </summary>
        public static string QueryClassGetEntities(TypeWithPropertiesAdapter entity)
        {
            return "Get" + entity.PluralName + "Async";
        }
        public static string QueryClassGetEntitiesConnection(TypeWithPropertiesAdapter entity)
        {
            return "Get" + entity.PluralName + "ConnectionAsync";
        }
        /// <summary>
        /// Returns call text, not a name. In the verbatim strings each doubled quote becomes one
        /// quote, so parameter name connectionType and plural Orders give
        /// connectionType.GetLoaderConfigName("Orders").
        /// </summary>
        public static string QueryClassGetEntitiesConnectionLoaderConfigNameCode(TypeWithPropertiesAdapter entity, string connectionTypeParamName)
        {
            return connectionTypeParamName + @".GetLoaderConfigName(""" + entity.PluralName + @""")";
        }

        public static string GetCursoredResolver(EntityAdapter entity)
        {
            return "Get" + entity.PluralName + "CursoredResolver";
        }

        public static string GetPagedResolver(EntityAdapter entity)
        {
            return "Get" + entity.PluralName + "PagedResolver";
        }

        /// <summary>
        /// Only RelayCursored selects the cursored name. Every other ConnectionTypeEnum value falls
        /// through to the paged name, for example GetOrdersPagedResolver.
        /// </summary>
        public static string GetConnectionResolver(EntityAdapter entity, ConnectionTypeEnum connectionType)
        {
            return connectionType switch
            {

                ConnectionTypeEnum.RelayCursored => GetCursoredResolver(entity),
                _ => GetPagedResolver(entity)
            };
        }
        /// <summary>
        /// Uses the owner's PluralName. Property Lines with owner plural Orders gives
        /// GetLinesLookupByOrdersPKsAsync.
        /// </summary>
        public static string QueryClassGetOneToManyEntitiesLookupAsync(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "LookupBy" + pkOwner.PluralName + "PKsAsync";
        }
        /// <summary>
        /// Same pattern as the lookup name but without the Lookup part or the Async suffix:
        /// GetLinesByOrdersPKs.
        /// </summary>
        public static string QueryClassGetOneToManyEntities(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "By" + pkOwner.PluralName + "PKs";
        }

        public static string QueryClassGetOneToManyEntitiesByPkQueryable(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "By" + pkOwner.PluralName + "PkQueryable";
        }
        /// <summary>
        /// Property Lines and owner plural Orders give GetSelectManyLinesByOrdersPKs.
        /// </summary>
        public static string QuerySelectManyByPKs(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "GetSelectMany" + propertyInfo.Name + "By" + pkOwner.PluralName + "PKs";
        }

        /// <summary>
        /// Unlike the four builders above, the two connection builders use the owner's singular
        /// Name and "PK". Lines with owner Order gives GetLinesConnectionByOrderPKAsync.
        /// </summary>
        public static string QueryClassGetOneToManyEntitiesConnection(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "ConnectionBy" + pkOwner.Name + "PKAsync";
        }
        public static string QueryClassGetOneToManyEntitiesConnectionDictionary(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "ConnectionDictionaryBy" + pkOwner.Name + "PKAsync";
        }

        /// <summary>
        /// ResolveEntities uses PluralName and ResolveEntityByPK uses Name. For an entity whose
        /// PluralName equals its Name, both return the same string.
        /// </summary>
        public static string ResolveEntities(TypeWithPropertiesAdapter entity)
        {
            return "Resolve" + entity.PluralName;
        }

        public static string ResolveEntitiesConnection(TypeWithPropertiesAdapter entity)
        {
            return "Resolve" + entity.PluralName + "ConnectionAsync";
        }
        public static string ResolveEntityByPK(EntityAdapter entity)
        {
            return "Resolve" + entity.Name;
        }

        public static string GetEntityByPKResolver(EntityAdapter entity)
        {
            return "Get" + entity.Name + "Resolver";
        }

        /// <summary>
        /// The linked-entity names are built from the property name alone, so property Customer
        /// gives ResolveCustomer and GetCustomerResolver.
        /// </summary>
        public static string ResolveLinkedEntity(EntityBasePropertyInfo propertyInfo)
        {
            return "Resolve" + propertyInfo.Name;
        }

        public static string GetLinkedEntityResolver(EntityBasePropertyInfo propertyInfo)
        {
            return "Get" + propertyInfo.Name + "Resolver";
        }

        public static string ResolveLinkedEntitiesConnection(EntityBasePropertyInfo propertyInfo)
        {
            return "Resolve" + propertyInfo.Name + "Connection";
        }

        /// <summary>
        /// As in GetConnectionResolver, only RelayCursored picks the cursored form. Property Lines
        /// gives GetLinesCursoredConnectionResolver, otherwise GetLinesPagedConnectionResolver.
        /// </summary>
        public static string GetLinkedEntitiesConnectionResolver(EntityBasePropertyInfo propertyInfo, ConnectionTypeEnum connectionType)
        {
            return connectionType switch
            {
                ConnectionTypeEnum.RelayCursored => "Get" + propertyInfo.Name + "CursoredConnectionResolver",
                _ => "Get" + propertyInfo.Name + "PagedConnectionResolver"
            };
        }

        /// <summary>
        /// propertyName is taken as given. Lines gives _LoadLines here and _GetLinesIfMatchesPK in
        /// the next builder.
        /// </summary>
        public static string MutationEntityData_LoadLinkedEntities(string propertyName)
        {
            return "_Load" + propertyName;
        }

        public static string MutationEntityData_GetLinkedEntityIfMatchesPK(string propertyName)
        {
            return "_Get" + propertyName + "IfMatchesPK";
        }

        public const string BaseMutationEntityData_LoadLinkedEntities = "_LoadLinkedEntities";
        public const string LinkedEntitiesResolvers_ResolveLinkedItems = "ResolveLinkedItems";
        public const string LinkedEntitiesResolvers_ResolveLinkedItem = "ResolveLinkedItem";

        /// <summary>
        /// Arguments ("Lines", "Product", "Order") give GetLinesProductQueryableByOrder, with no
        /// separators between the parts.
        /// </summary>
        public static string LinkedQueryable(string propertyName, string linkedName, string ownerName)
        {
            return $"Get{propertyName}{linkedName}QueryableBy{ownerName}";
        }

        public const string QueryManager_GetConnectionAsync = "GetConnectionAsync";

        public const string ResolveConnectionContextFactory_Create = "Create";

        public const string ResolverArgs_ProcessDataLoaderKey = "ProcessDataLoaderKey";
        public const string ResolverArgs_SetDb = "SetDb";
        public const string ResolverArgs_GetRequiredService = "GetRequiredService";
        public const string ResolverArgs_AddCallInfo = "AddCallInfo";

        public static string LambdaExpressionByPrimaryKeys(TypeWithPropertiesAdapter entity)
        {
            return "Get" + entity.Name + "LambdaExpressionByPrimaryKeys";
        }

        /// <summary>
        /// Entity Order gives JoinOrderKeyRecordsWithScoreLambdaExpression.
        /// </summary>
        public static string LambdaExpressionByFullTextRecord(TypeWithPropertiesAdapter entity)
        {
            return "Join" + entity.Name + "KeyRecordsWithScoreLambdaExpression";
        }

        /// <summary>
        /// Query info named Recent with owner Order gives GetHqlQueryRecentEntitiesByOrder.
        /// </summary>
        public static string LinkedHqlQueryEntities(EntityHqlQueryInfo info, TypeWithPropertiesAdapter owner)
        {
            return "GetHqlQuery" + info.Name + "EntitiesBy" + owner.Name;
        }

        /// <summary>
        /// The joined key names follow parentName directly. ("Line", "Order", "Id", "No") gives
        /// Line_Queryable_By_OrderIdAndNo. With no key names, params yields an empty array,
        /// string.Join returns an empty string, and the result is Line_Queryable_By_Order.
        /// </summary>
        public static string QueryableByKeyPropertyNames(string typeName, string parentName, params string[] keyPropertyNames)
        {
            return typeName + "_Queryable_By_" + parentName + string.Join("And", keyPropertyNames);
        }

        /// <summary>
        /// ("Line", "Id", "No") gives GetLineEntitiesByIdAndNo. A single key name needs no joiner:
        /// ("Line", "Id") gives GetLineEntitiesById.
        /// </summary>
        public static string GetEntitiesByKeyPropertyNames(string typeName, params string[] keyPropertyNames)
        {
            return "Get" + typeName + "EntitiesBy" + string.Join("And", keyPropertyNames);
        }
    }
}
