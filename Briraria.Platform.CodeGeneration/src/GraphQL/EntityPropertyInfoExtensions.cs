/*
 * Builds C# source text and attribute arguments for entity properties. It produces member access
 * with a cast to the property's declaring interface when the caller's static type differs, a
 * reflection lookup of the property, and attribute arguments of name and interface type.
 */
#region using

using System.CodeDom;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;

#endregion

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public static class EntityPropertyInfoExtensions
    {
        /// <summary>
        /// The cast is left out only when the given type name equals the property's interface full
        /// name. With the default null, the cast is always kept. For example, "e", "Ns.IOrder" and
        /// "Total" give `((Ns.IOrder)e).Total`.
        /// </summary>
        public static string CastedObjectDotPropertyName(this EntityBasePropertyInfo propInfo, string objectVar, string objectVarInterfaceTypeFullName = null)
        {
            if (objectVarInterfaceTypeFullName == propInfo.CSInterfaceFullName)
            {
                return $"{objectVar}.{propInfo.Name}";
            }
            return $"(({propInfo.CSInterfaceFullName}){objectVar}).{propInfo.Name}";
        }

        /// <summary>
        /// Produces exactly the same text as CastedObjectDotPropertyName.
        /// </summary>
        public static string CastedObjectDotPolymorphGetMethodName(this EntityBasePropertyInfo propInfo, string objectVar,
            string objectVarInterfaceTypeFullName = null)
        {
            if (objectVarInterfaceTypeFullName == propInfo.CSInterfaceFullName)
            {
                return $"{objectVar}.{propInfo.Name}";
            }
            return $"(({propInfo.CSInterfaceFullName}){objectVar}).{propInfo.Name}";
        }

        /// <summary>
        /// The owner's interface name is shortened or qualified by ConsiderNamespace relative to
        /// the current namespace. nameof keeps the property name checked by the compiler in the
        /// generated code.
        /// </summary>
        public static string GenerateGetProperty(this EntityBasePropertyInfo propInfo, ITypePartAdapter currentNamespaceTypePart)
        {
            var csInterfaceName = propInfo.Owner.CSInterfaceName.ConsiderNamespace(currentNamespaceTypePart, propInfo.Owner);

            return $"typeof({csInterfaceName}).GetProperty(nameof({csInterfaceName}.{propInfo.Name}))";
        }

        /// <summary>
        /// Appends two positional arguments in a fixed order, the quoted property name and then
        /// typeof of the interface. The attribute's constructor must accept them in that order.
        /// </summary>
        public static void AddPropertyInfoArgs(this CodeAttributeDeclaration attribute, EntityBasePropertyInfo propertyInfo)
        {
            attribute.Arguments.Add(
                new CodeAttributeArgument(new CodeSnippetExpression($"\"{propertyInfo.Name}\"")));
            attribute.Arguments.Add(new CodeAttributeArgument(
                new CodeSnippetExpression($"typeof({propertyInfo.CSInterfaceFullName})")));
        }
    }
}
