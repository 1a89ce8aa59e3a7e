/*
 * Reports whether an assembly is backed by a file that exists on disk; dynamic assemblies and
 * assemblies with an empty or missing location give false.
 */
using System.IO;
using System.Reflection;

namespace Briraria.Platform.Common.Extensions
{
    public static class AssemblyExtensions
    {
        public static bool IsReferenceAssembly(this Assembly assembly)
        {
            if (assembly.IsDynamic)
                return false;

            if (string.IsNullOrEmpty(assembly.Location))
                return false;

            if (!File.Exists(assembly.Location))
                return false;

            return true;
        }
    }
}
