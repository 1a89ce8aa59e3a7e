/*
 * Builds loader keys and config names by joining adapter names into strings. Each key method
 * delegates to, or repeats, its config-name counterpart, so a key always equals the matching
 * config name.
 */
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.Common
{
    public static class LoaderKeys
    {
        public static string GetEntitiesKey(TypeWithPropertiesAdapter entity)
        {
            return "Get" + entity.PluralName;
        }

        public static string GetEntitiesConfigName(TypeWithPropertiesAdapter entity)
        {
            return "Get" + entity.PluralName;
        }

        public static (string, string) GetEntitiesByPKsKeys(BasePKInfo pk, TypeWithPropertiesAdapter linkOwner = null)
        {
            return GetEntitiesByPKsConfigNames(pk, linkOwner);
        }

        /// <summary>
        /// For owner "Order" and link owner "Customer" this gives ("GetOrderByPK",
        /// "GetOrderByPKForCustomer"); without a link owner both items are equal.
        /// </summary>
        public static (string, string) GetEntitiesByPKsConfigNames(BasePKInfo pk, TypeWithPropertiesAdapter linkOwner = null)
        {
            string pkOwnerPart;

            if (pk is AltPKInfo)
            {
                // Only Properties[0] contributes, so the key must have at least one property:
                // "Number" gives "GetOrderByAltPKNumber".
                pkOwnerPart = "Get" + pk.Owner.Name + "ByAltPK" + pk.Properties[0].Name;
            }
            else
            {
                pkOwnerPart = "Get" + pk.Owner.Name + "ByPK";
            }

            string linkOwnerPart = linkOwner != null ? "For" + linkOwner.Name : string.Empty;

            var oneToManyPart = pkOwnerPart;
            var pkPart = pkOwnerPart + linkOwnerPart;

            return (oneToManyPart, pkPart);
        }

        public static string GetOneToManyKey(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return GetOneToManyConfigName(propertyInfo, pkOwner);
        }

        public static string GetOneToManyConfigName(EntityBasePropertyInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            // Property "Lines" with owner "Order" gives "GetLinesByOrder".
            return "Get" + propertyInfo.Name + "By" + pkOwner.Name;
        }

        public static string GetOneToOneHqlQueryConfigName(EntityHqlQueryInfo propertyInfo, TypeWithPropertiesAdapter pkOwner)
        {
            return "Get" + propertyInfo.Name + "By" + pkOwner.Name;
        }
    }
}
