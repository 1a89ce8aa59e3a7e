/*
 * Decides whether two C# type names refer to the same type, treating a keyword and its CLR name as
 * equal (int and Int32, int? and Int32?) and comparing an optional project part only when both
 * names carry one. Only Equals is implemented. The static Map is completed by the static
 * constructor before its first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class CSharpTypeNameComparer : StringComparer
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so no other instance can be created.
        /// </summary>
        internal static readonly CSharpTypeNameComparer Default = new CSharpTypeNameComparer();

        private CSharpTypeNameComparer()
        {
        }

        public override int Compare(string x, string y)
        {
            // Ordering is unsupported, so this comparer cannot be used for sorting.
            throw new NotSupportedException();
        }

        public override bool Equals(string x, string y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }
            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            var (xProject, xName) = x.Deconstruct();
            var (yProject, yName) = y.Deconstruct();

            // A project on only one side decides nothing: a name with a project and the same name
            // without one go on to the name checks.
            if ((xProject != null) && (yProject != null) && (xProject != yProject))
            {
                return false;
            }
            if (string.Equals(xName, yName))
            {
                return true;
            }
            // Example: for x "int" and y "Int32", Map["int"] is "Int32", so the result is true.
            // Swapped, Map["Int32"] is "int" through the reverse entries. Lookups are
            // case-sensitive, so "INT" matches nothing.
            return (Map.ContainsKey(xName) && Map.ContainsKey(yName) && string.Equals(Map[xName], yName, StringComparison.Ordinal));
        }

        private static readonly Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "bool", "Boolean" },
            { "byte", "Byte" },
            { "short", "Int16" },
            { "int", "Int32" },
            { "long", "Int64" },
            { "double", "Double" },
            { "decimal", "Decimal" },
            { "string", "String" },
            { "float", "Single" },
            { "DateTime","DateTime"},
            { "TimeSpan","TimeSpan"},
        };

        /// <summary>
        /// Adds the nullable forms and the reverse entries; self-mapped names such as "DateTime" get
        /// no duplicate reverse key.
        /// </summary>
        static CSharpTypeNameComparer()
        {
            // Iterates a snapshot because adding to the dictionary while enumerating it would
            // throw.
            foreach (var kv in Map.ToArray())
            {
                Map.Add($"{kv.Key}?", $"{kv.Value}?");
                if (!Map.ContainsKey(kv.Value))
                {
                    Map.Add(kv.Value, kv.Key);
                }
                if (!Map.ContainsKey($"{kv.Value}?"))
                {
                    Map.Add($"{kv.Value}?", $"{kv.Key}?");
                }
            }
        }

        public override int GetHashCode(string obj)
        {
            // Hashing is unsupported, so this comparer cannot key a dictionary or set.
            throw new NotSupportedException();
        }
    }
}
