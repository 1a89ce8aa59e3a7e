/*
 * Adds a Display attribute to a generated type or member, pointing at resource entries when they
 * exist. Keys are "<Type>_name" and "<Type>_description" for types, and "<Type>_<Member>_name" and
 * "<Type>_<Member>_description" for members. The given resources are tried first, then the common
 * platform resources. When neither has the name key, the attribute gets a literal Name and a
 * NoLocalization warning is logged. UseResourceType accepts a key found either as a property of
 * the resolved resource type or in the context's loaded resource dictionary.
 */
using System.CodeDom;
using System.Collections.Concurrent;

using Briraria.Platform.Metadata;

using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class LocalizationExtension
    {
        public static void AddDisplayNameAttribute(
            this CodeTypeDeclaration type, CodeNamespace codeNamespace, string resources, CodeContext state)
        {
            var displayAttribute = new CodeAttributeDeclaration(new CodeTypeReference("Display"));

            // For example, type "Order" gives the keys "Order_name" and "Order_description".
            var nameResource = type.Name + "_name";
            var descriptionResource = type.Name + "_description";

            // The common resources are tried only when the given ones lack the name key.
            if (!displayAttribute.UseResourceType(resources, state, nameResource, descriptionResource)
                && !displayAttribute.UseResourceType("Briraria.Platform.Common.Properties.Resources", state, nameResource, descriptionResource))
            {
                // Without a resource, the displayed name is the type name itself.
                displayAttribute.Arguments.Add(
                    new CodeAttributeArgument("Name", new CodePrimitiveExpression(type.Name)));

                string name = codeNamespace.Name + "." + type.Name;
                string text =
                    $"Class \"{name}\" is not localized. The corresponding resource \"{resources}\" does not contain an entry named \"{nameResource}\".";
                // The null-conditional call means nothing is logged when there is no execution
                // context.
                state.GeneratorExecutionContext?.LogWarning(text, Warning.NoLocalization);
            }

            type.CustomAttributes.Add(displayAttribute);
        }

        public static void AddDisplayNameAttribute(
            this CodeTypeMember memberProperty, CodeNamespace codeNamespace, CodeTypeDeclaration type, string resources, CodeContext state)
        {
            var displayAttribute = new CodeAttributeDeclaration(new CodeTypeReference("Display"));

            // For example, member Status of type Order gives "Order_Status_name" and
            // "Order_Status_description".
            var nameResource = type.Name + "_" + memberProperty.Name + "_name";
            var descriptionResource = type.Name + "_" + memberProperty.Name + "_description";

            if (!displayAttribute.UseResourceType(resources, state, nameResource, descriptionResource)
                && !displayAttribute.UseResourceType("Briraria.Platform.Common.Properties.Resources", state, nameResource, descriptionResource))
            {
                displayAttribute.Arguments.Add(
                    new CodeAttributeArgument("Name", new CodePrimitiveExpression(memberProperty.Name)));

                string name = codeNamespace.Name + "." + type.Name + "." + memberProperty.Name;
                string text =
                    $"Property \"{name}\" is not localized. The corresponding resource \"{resources}\" does not contain an entry named \"{nameResource}\".";
                state.GeneratorExecutionContext?.LogWarning(text, Warning.NoLocalization);
            }

            memberProperty.CustomAttributes.Add(displayAttribute);
        }

        private static bool UseResourceType(
            this CodeAttributeDeclaration displayAttribute, string resources, CodeContext state, string name, string description)
        {
            // A key counts as present if either source has it: a property of the resolved type, or
            // an entry in the loaded resources.
            var type = state.FindExternalOrSourceType(resources);
            state.Resources.TryGetValue(resources, out ConcurrentDictionary<string, string> source);
            // Only the name key decides success; the description is added when it is also present.
            if ((type != null && type.Properties.TryGetValue(name, out var _))
                || source != null && source.TryGetValue(name, out string _))
            {
                displayAttribute.Arguments.Add(
                    new CodeAttributeArgument("Name", new CodePrimitiveExpression(name)));
                if ((type != null && type.Properties.TryGetValue(description, out var _))
                    || (source != null && source.TryGetValue(description, out string _)))
                {
                    displayAttribute.Arguments.Add(
                        new CodeAttributeArgument("Description", new CodePrimitiveExpression(description)));
                }
                // The resources string is used as a type name inside typeof.
                displayAttribute.Arguments.Add(
                    new CodeAttributeArgument("ResourceType", new CodeTypeReferenceExpression($"typeof({resources})")));
                return true;
            }

            // A failed attempt adds no arguments, so the caller can try the next source without
            // duplicates.
            return false;
        }
    }
}
