using Briraria.Platform.Metadata;
using System.CodeDom;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class CodeCompileUnitExtension
    {
        /// <summary>
        /// Returns the namespace where the user data types are defined.
        /// </summary>
        public static CodeNamespace GetMainDataContextNamespace(this CodeCompileUnit compileUnit)
        {
            // The cast yields null when the value was never set, since CodeDom UserData returns
            // null for a missing key.
            return (CodeNamespace)compileUnit.UserData["MainDataContextNamespace"];
        }

        /// <summary>
        /// Defines the namespace where the user data types are defined.
        /// </summary>
        public static void SetMainDataContextNamespace(this CodeCompileUnit compileUnit, CodeNamespace @namespace)
        {
            compileUnit.UserData["MainDataContextNamespace"] = @namespace;
        }

        /// <summary>
        /// Returns the type where the user data types are defined.
        /// </summary>
        public static CodeTypeDeclaration GetMainDataContextType(this CodeCompileUnit compileUnit)
        {
            // Like the namespace getter, this is null until SetMainDataContextType has been
            // called.
            return (CodeTypeDeclaration)compileUnit.UserData["MainDataContextType"];
        }

        /// <summary>
        /// Defines the type where the user data types are defined.
        /// </summary>
        public static void SetMainDataContextType(this CodeCompileUnit compileUnit, CodeTypeDeclaration type)
        {
            compileUnit.UserData["MainDataContextType"] = type;
        }

        /// <summary>
        /// Returns the namespace and types for the name.
        /// </summary>
        /// <param name="compileUnit">The code unit where to find types.</param>
        /// <param name="name">Type name to find.</param>
        /// <param name="defaultNamespace">Default namespace when there is no explicit namespace in the type name.</param>
        /// <returns>The namespace and types for the name.</returns>
        public static (CodeNamespace codeNamespace, CodeTypeDeclaration interfaceTypeDeclaration, CodeTypeDeclaration classTypeDeclaration) GetTypeDeclaration(this CodeCompileUnit compileUnit, string name, CodeNamespace defaultNamespace)
        {
            var (namespaceName, typeName) = name.Deconstruct();

            // Get needed namespace and declaration.
            var namespaces = compileUnit.Namespaces.OfType<CodeNamespace>().ToArray();
            // A name with no namespace part uses the caller's default namespace, which may itself
            // be null and then leads to the exception below.
            var codeNamespace = namespaceName == null ? defaultNamespace : namespaces.FirstOrDefault(n => n.Name == namespaceName);
            if (codeNamespace == null)
            {
                // The message lists the distinct namespace names in the unit to help diagnose a
                // misspelled namespace.
                var namespaceNames = string.Join(", ", namespaces.Select(n => "\"" + n.Name + "\"").Distinct());
                throw new MappingException($"{nameof(GetTypeDeclaration)}(\"{name}\") error: namespace \"{namespaceName}\" not found. This compilation unit contains only such namespaces: {namespaceNames}.");
            }

            // Both the interface "I" + typeName and the class must exist; otherwise the type is
            // reported as missing.
            var interfaceTypeDeclaration = codeNamespace.GetInterfaceByName(typeName);
            if (interfaceTypeDeclaration == null)
            {
                throw new MappingException($"{nameof(GetTypeDeclaration)}(\"{name}\") error: interface \"I{typeName}\" not found in namespace \"{codeNamespace.Name}\".");
            }

            var classTypeDeclaration = codeNamespace.GetClassByName(typeName);
            if (classTypeDeclaration == null)
            {
                throw new MappingException($"{nameof(GetTypeDeclaration)}(\"{name}\") error: class \"{typeName}\" not found in namespace \"{codeNamespace.Name}\".");
            }

            return (codeNamespace, interfaceTypeDeclaration, classTypeDeclaration);
        }

        /// <summary>
        /// Attempts to find a code member property recursively searching for its name or the field or column names from its own type and then the base types.
        /// </summary>
        /// <param name="compileUnit">The code unit where to find types and members.</param>
        /// <param name="entityName">Metadata entity name.</param>
        /// <param name="defaultNamespace">Default namespace when there is no explicit namespace in the type name.</param>
        /// <param name="propertyName">Name of the member to find.</param>
        /// <param name="fieldName">Backup name of the member to find.</param>
        /// <param name="columnName">Backup name of the member to find.</param>
        /// <returns>Tuple containing a code member property and the type where it is declared.</returns>
        public static (CodeMemberProperty codeMemberProperty, CodeTypeDeclaration codeTypeDeclaration, CodeNamespace codeNamespaceDeclaration) FindProperty(this CodeCompileUnit compileUnit, string entityName, CodeNamespace defaultNamespace, string propertyName, string fieldName = null, string columnName = null)
        {
            var (_, _, typeDeclaration) = compileUnit.GetTypeDeclaration(entityName, defaultNamespace);

            var codeMemberProperty = typeDeclaration.FindProperty(propertyName, fieldName, columnName);
            // The property found is reported with the interface that declares it, which can differ
            // from the entity's own type.
            if (codeMemberProperty != null) return (codeMemberProperty, codeMemberProperty.GetDeclaredInterfaceType(), codeMemberProperty.GetDeclaredInterfaceType()?.GetNamespace());

            // Base types are searched in the order GetBaseTypes gives them, and the first match
            // wins.
            foreach (var type in typeDeclaration.GetBaseTypes(compileUnit))
            {
                codeMemberProperty = type.FindProperty(propertyName, fieldName, columnName);
                if (codeMemberProperty != null) return (codeMemberProperty, codeMemberProperty.GetDeclaredInterfaceType(), codeMemberProperty.GetDeclaredInterfaceType()?.GetNamespace());
            }

            // The error names the first non-null of the three candidate names.
            var name = propertyName ?? fieldName ?? columnName;
            throw new MappingException($"Member \"{name}\" not found in type \"{entityName}\".");
        }
    }
}
