/*
 * Resolves the mapping for the context being generated and finds or adds CodeDom type declarations
 * in that mapping's namespace. GetMainMapping picks a mapping and caches it in the compile unit's
 * UserData. The two GetOrCreate methods look for a type by name in the namespace named by
 * mapping.@namespace and otherwise build it through CreateTypeDeclaration. CreateTypeDeclaration
 * marks a new type External when its mapping is external and classes are not generated, or when a
 * referenced-assembly or source type has the same full name. That namespace must already exist in
 * the compile unit, because First throws when it is missing.
 */
using System.CodeDom;
using System.Linq;
using System.Reflection;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class CodeContextExtensions
    {
        /// <summary>
        /// Returns the mapping of the context being generated.
        /// With several mappings it is chosen by the context name, otherwise the only one is used.
        /// The result is cached in the compile unit.
        /// </summary>
        internal static HbmMapping GetMainMapping(this CodeContext context)
        {
            // The cast yields null when no earlier call has stored a mapping under this key, so
            // resolution runs again.
            HbmMapping mapping = (HbmMapping)context.CompileUnit.UserData["MainMapping"];
            if (mapping != null) return mapping;

            if (context.Mappings.Count > 1)
            {
                // When the deconstructed namespace is null, only context names are compared, so
                // the first mapping with that context name wins whatever its namespace.
                var (namespaceName, className) = context.ContextName.Deconstruct();
                mapping = namespaceName is null 
                    ? context.Mappings.FirstOrDefault(m => m.context == className)
                    : context.Mappings.FirstOrDefault(m => m.@namespace == namespaceName && m.context == className);
            }
            else
            {
                // A single mapping is used without checking the context name. With no mappings
                // FirstOrDefault gives null, which leads to the exception below.
                mapping = context.Mappings.FirstOrDefault();
            }

            if (mapping is null)
                throw new MappingException($"Context \"{context.ContextName}\" not found in mappings list.");

            // The mapping is stored only after a successful lookup, so a failing lookup throws
            // again on every call.
            context.CompileUnit.UserData["MainMapping"] = mapping;

            return mapping;
        }

        /// <summary>
        /// HasFlag with the combined value is true only when both Interfaces and Context are set.
        /// Otherwise the new interface is left detached from the namespace, the next call cannot
        /// find it, and it builds another one.
        /// </summary>
        internal static CodeTypeDeclaration GetOrCreateDataContextInterfaceType(this CodeContext context, HbmMapping mapping)
        {
            CodeNamespace codeNamespace = context.CompileUnit.Namespaces.OfType<CodeNamespace>().First(n => n.Name == mapping.@namespace);
            var interfaceName = "I" + mapping.context;
            // SingleOrDefault throws if the namespace already holds two types with this name.
            var interfaceType = codeNamespace.Types.OfType<CodeTypeDeclaration>().SingleOrDefault(t => t.Name == interfaceName);
            if (interfaceType != null)
                return interfaceType;

            interfaceType = context.CreateTypeDeclaration(codeNamespace, interfaceName, mapping, context.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context));
            interfaceType.IsInterface = true;
            interfaceType.IsPartial = true;
            interfaceType.BaseTypes.Add(new CodeTypeReference("IDbContext"));

            interfaceType.AddContextInterfaceAttribute();

            return interfaceType;
        }

        /// <summary>
        /// Same lookup-or-create flow as the interface, but extensionName is chosen by the caller
        /// and the result is a public class with the shared and static attributes.
        /// </summary>
        internal static CodeTypeDeclaration GetOrCreateExtensionsType(this CodeContext context, HbmMapping mapping, string extensionName)
        {
            CodeNamespace codeNamespace = context.CompileUnit.Namespaces.OfType<CodeNamespace>().First(n => n.Name == mapping.@namespace);
            
            var extensionType = codeNamespace.Types.OfType<CodeTypeDeclaration>().SingleOrDefault(t => t.Name == extensionName);
            if (extensionType != null)
                return extensionType;

            extensionType = context.CreateTypeDeclaration(codeNamespace, extensionName, mapping, 
                context.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context));
            extensionType.IsClass = true;
            extensionType.TypeAttributes = TypeAttributes.Public;
            extensionType.AddSharedAttribute();
            extensionType.AddStaticAttribute();

            return extensionType;
        }

        /// <summary>
        /// With add false, the declaration still gets the namespace set on it but is not put into
        /// codeNamespace.Types, so the caller must add it.
        /// </summary>
        internal static CodeTypeDeclaration CreateTypeDeclaration(this CodeContext codeContext, CodeNamespace codeNamespace, 
            string name, HbmMapping mapping = null, bool add = true)
        {
            var codeTypeDeclaration = new CodeTypeDeclaration(name);
            codeTypeDeclaration.SetNamespace(codeNamespace);
            // A mapping listed in ExternalMappings marks the type External only while the Classes
            // flag is off.
            if (codeContext.ExternalMappings is not null && mapping is not null
                && codeContext.ExternalMappings.Contains(mapping) && !codeContext.GenerationType.HasFlag(GenerationType.Classes))
            {
                codeTypeDeclaration.AddExternalAttribute();
            }

            // The attribute is added only when none with this full name is present. The lookup may
            // trigger the one-time caching of all referenced assemblies.
            if (codeTypeDeclaration.CustomAttributes
                    .OfType<CodeAttributeDeclaration>()
                    .All(a => a.Name != "Briraria.Platform.Metadata.Attributes.External") &&
                codeContext.FindExternalOrSourceType(codeNamespace.Name, codeTypeDeclaration.Name) is not null)
            {
                codeTypeDeclaration.AddExternalAttribute();
            }

            if (add) codeNamespace.Types.Add(codeTypeDeclaration);

            if (mapping is not null)
            {
                // The context interface name is derived from the mapping, for example namespace
                // "A.B" and context "Shop" give "A.B.IShop". It is set even when the type was not
                // added.
                codeTypeDeclaration.SetContextInterfaceFullName(mapping.@namespace + ".I" + mapping.context);
            }

            return codeTypeDeclaration;
        }
    }
}
