/*
 * Copies XML doc comments from resource tables onto generated types and members: a name entry
 * becomes the summary and a description entry the remarks. Keys are built from the class name,
 * plus the member name for members, for example Order_Total_name.
 */
namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    using System.CodeDom;
    using Metadata;

    internal static class CommentsExtension
    {
        public static void AddComments(this CodeTypeDeclaration interfaceType, string resources, CodeContext state, string className)
        {
            // Any existing comment skips both lookups, so repeated calls add nothing.
            if (interfaceType.Comments.Count > 0)
                return;

            AddComments(interfaceType, className + "_name", resources, state, "summary");
            AddComments(interfaceType, className + "_description", resources, state, "remarks");
        }

        public static void AddComments(this CodeTypeMember memberProperty, string resources, CodeContext state, string className)
        {
            if (memberProperty.Comments.Count > 0)
                return;

            AddComments(memberProperty, $"{className}_{memberProperty.Name}_name", resources, state, "summary");
            AddComments(memberProperty, $"{className}_{memberProperty.Name}_description", resources, state, "remarks");
        }

        private static void AddComments(CodeTypeMember destination, string key, string resources, CodeContext state, string element)
        {
            // A missing table or key adds no element; summary and remarks are looked up
            // independently.
            state.Resources.TryGetValue(resources, out var table);
            if (table != null && table.TryGetValue(key, out var comment))
            {
                destination.Comments.Add(new CodeCommentStatement($"<{element}>", true));
                destination.Comments.Add(new CodeCommentStatement(comment, true));
                destination.Comments.Add(new CodeCommentStatement($"</{element}>", true));
            }
        }
    }
}
