using System.Text;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class StringBuilderExtension
    {
        /// <summary>
        /// One level is four spaces, the indent of the CodeDOM output that the snippets are
        /// placed in.
        /// </summary>
        private const string IndentUnit = "    ";

        /// <summary>
        /// Appends <paramref name="level"/> indent units and returns the builder, so a line can
        /// follow in the same chain. A level of zero or less appends nothing.
        /// </summary>
        public static StringBuilder Indent(this StringBuilder builder, int level)
        {
            for (var i = 0; i < level; i++)
            {
                builder.Append(IndentUnit);
            }

            return builder;
        }
    }
}
