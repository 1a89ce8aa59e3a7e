using System;
using System.Collections.Generic;

namespace Briraria.Platform.Common.Algorithms
{
    public static class TopologicalSortExtension
    {
        /// <summary>
        /// Orders the nodes so that every node comes after its dependencies (depth-first, in the
        /// input order otherwise). Each node is yielded once, and dependencies that are not in
        /// <paramref name="nodes"/> are yielded too.
        /// </summary>
        public static IEnumerable<T> TopologicalSort<T>(this IEnumerable<T> nodes, Func<T, IEnumerable<T>> dependencies)
        {
            var sorted = new List<T>();
            var visited = new HashSet<T>();

            foreach (var node in nodes)
            {
                Visit(node, dependencies, visited, sorted);
            }

            return sorted;
        }

        private static void Visit<T>(T node, Func<T, IEnumerable<T>> dependencies, HashSet<T> visited, List<T> sorted)
        {
            // A node is marked before its dependencies are visited, so a cycle ends the walk
            // instead of recursing forever.
            if (!visited.Add(node))
            {
                return;
            }

            foreach (var dependency in dependencies(node))
            {
                Visit(dependency, dependencies, visited, sorted);
            }

            sorted.Add(node);
        }
    }
}
