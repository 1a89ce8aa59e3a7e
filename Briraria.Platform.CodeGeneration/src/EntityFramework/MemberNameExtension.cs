using System.CodeDom;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class MemberNameExtension
    {
        /// <summary>
        /// Returns <paramref name="name"/> if no member of <paramref name="type"/> has it,
        /// otherwise the name with the first number from 1 up that makes it free, e.g. "Orders1".
        /// </summary>
        public static string MakeUnique(this string name, CodeTypeDeclaration type)
        {
            var names = type.Members.OfType<CodeTypeMember>().Select(m => m.Name).ToList();
            var result = name;
            for (var i = 1; names.Contains(result); i++)
            {
                result = name + i;
            }

            return result;
        }
    }
}
