/*
 * Extension helpers that add validation attributes (MaxLength, Range, Required) to CodeDom members
 * and full-named marker attributes to types. Each validation attribute gets error-message resource
 * arguments from the first key found in a three-step fallback. CodeWriter filters emitted types by
 * the Shared, Context, Configuration and External markers added here.
 */
using System.CodeDom;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class DataAnnotationExtension
    {
        /// <summary>
        /// Resource set used as the last fallback for the generic keys.
        /// </summary>
        internal const string PlatformResources = "Briraria.Platform.Common.Properties.Resources";

        public static void AddMaxLengthAttribute(this CodeMemberProperty memberProperty, string resources, int maxLength, CodeContext state, string className)
        {
            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference("MaxLength"),
                new CodeAttributeArgument(new CodePrimitiveExpression(maxLength)));

            // Example: for class Order and property Name, this tries Order_Name_maxlength in
            // resources, then maxlength there, then maxlength in PlatformResources.
            // Short-circuiting stops at the first hit, so at most one pair of message arguments is
            // added; with no hit, the attribute gets none.
            if (!UseResourceKey(attribute, resources, state, className + "_" + memberProperty.Name + "_maxlength") &&
                !UseResourceKey(attribute, resources, state, "maxlength"))
                UseResourceKey(attribute, PlatformResources, state, "maxlength");

            memberProperty.CustomAttributes.Add(attribute);
        }

        public static void AddRangeAttribute<T>(this CodeMemberProperty memberProperty, string resources, T minValue, T maxValue, CodeContext state, string className)
        {
            // Both bounds become literal arguments of the same type T, for example Range(0, 100)
            // for int.
            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference("Range"),
                new CodeAttributeArgument(new CodePrimitiveExpression(minValue)),
                new CodeAttributeArgument(new CodePrimitiveExpression(maxValue))
                );

            if (!UseResourceKey(attribute, resources, state, className + "_" + memberProperty.Name + "_range") &&
                !UseResourceKey(attribute, resources, state, "range"))
                UseResourceKey(attribute, PlatformResources, state, "range");

            memberProperty.CustomAttributes.Add(attribute);
        }

        public static void AddRequiredAttribute(this CodeMemberProperty memberProperty, string resources, CodeContext state, string className)
        {
            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference("Required"));

            if (!UseResourceKey(attribute, resources, state, className + "_" + memberProperty.Name + "_required") &&
                !UseResourceKey(attribute, resources, state, "required"))
                UseResourceKey(attribute, PlatformResources, state, "required");

            memberProperty.CustomAttributes.Add(attribute);
        }

        public static void AddNotMappedAttribute(this CodeTypeMember codeTypeMember)
        {
            // Skips a member that is already marked, so repeated calls add one attribute.
            if (codeTypeMember.CustomAttributes.OfType<CodeAttributeDeclaration>().Any(a => a.Name == "NotMapped"))
            {
                return;
            }

            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference("NotMapped"));
            codeTypeMember.CustomAttributes.Add(attribute);
        }

        public static void AddContextAttribute(this CodeTypeDeclaration type)
        {
            // This and the other marker helpers do not check for an existing attribute, so calling
            // one twice adds the attribute twice.
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.Context")));
        }

        public static void AddContextInterfaceAttribute(this CodeTypeDeclaration type)
        {
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.ContextInterface")));
        }

        public static void AddConfigurationAttribute(this CodeTypeDeclaration type)
        {
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.Configuration")));
        }

        public static void AddSharedAttribute(this CodeTypeDeclaration type)
        {
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.Shared")));
        }

        public static void AddStaticAttribute(this CodeTypeDeclaration type)
        {
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.Static")));
        }

        public static void AddExternalAttribute(this CodeTypeDeclaration type)
        {
            // Types with this marker are dropped from every unit CodeWriter emits.
            type.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Metadata.Attributes.External")));
        }

        /// <summary>
        /// A key counts as found when it is a property of the resource type looked up by name, or
        /// an entry in the loaded table for that name; either source is enough.
        /// </summary>
        private static bool UseResourceKey(this CodeAttributeDeclaration attribute, string resources, CodeContext state, string key)
        {
            var type = state.FindExternalOrSourceType(resources);
            state.Resources.TryGetValue(resources, out var table);

            if (type != null && type.Properties.TryGetValue(key, out var _) ||
                table != null && table.TryGetValue(key, out var _))
            {
                attribute.Arguments.Add(new CodeAttributeArgument("ErrorMessageResourceName", new CodePrimitiveExpression(key)));
                // The type argument is written as the literal text typeof(resources), using the
                // given resource name unchanged.
                CodeTypeReferenceExpression typeReferenceExpression = new CodeTypeReferenceExpression($"typeof({resources})");
                attribute.Arguments.Add(new CodeAttributeArgument("ErrorMessageResourceType", typeReferenceExpression));
                return true;
            }

            return false;
        }
    }
}
