/*
 * Builds the member-access text for a simple property by reusing the general entity-property
 * version and, only when ensureValue is true, appending the property's EnsuredCSValue suffix.
 */
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public static class EntitySimplePropertyInfoExtensions
    {
        public static string CastedObjectDotPropertyName(this EntitySimplePropertyInfo propInfo, string interfaceVar, bool ensureValue = false, string interfaceVarTypeFullName = null)
        {
            var ensuredValue = ensureValue ? propInfo.EnsuredCSValue : string.Empty;
            return EntityPropertyInfoExtensions.CastedObjectDotPropertyName(propInfo, interfaceVar, interfaceVarTypeFullName) + ensuredValue;
        }
    }
}
