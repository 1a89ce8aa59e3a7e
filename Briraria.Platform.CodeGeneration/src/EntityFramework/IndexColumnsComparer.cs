/*
 * Orders column names by where they appear in a space-separated index name, ignoring case. Names
 * absent from the index sort after all of them, numbered 100, 101 and so on in the order they are
 * first seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    internal class IndexColumnsComparer : IComparer<string>
    {
        /// <summary>
        /// Each distinct word gets its 0-based position; for example "b a" gives (b, 0) and (a, 1).
        /// </summary>
        private readonly (string Name, int Position)[] _split;

        private int _position = 100;

        private readonly Dictionary<string, int> _unknownPositions = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        public IndexColumnsComparer(string indexName)
        {
            _split = indexName.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct().Select((name, position) => (name, position)).ToArray();
        }

        /// <summary>
        /// Length counts the distinct words of the index name.
        /// </summary>
        public int Length => _split.Length;

        public int Compare(string x, string y)
        {
            int xPosition = GetPosition(x);
            int yPosition = GetPosition(y);

            return Comparer<int>.Default.Compare(xPosition, yPosition);
        }

        private int GetPosition(string name)
        {
            var found = _split.FirstOrDefault(x => string.Equals(name, x.Name, StringComparison.InvariantCultureIgnoreCase));
            // A lookup miss yields the default tuple (null, 0), which marks the name as unknown.
            if (found == default((string, int)))
            {
                if (!_unknownPositions.TryGetValue(name, out var position))
                {
                    // Unknown names keep their first number on later lookups; with "b a",
                    // Compare("a", "x") compares 1 with 100 and returns negative.
                    _unknownPositions.Add(name, position = _position++);
                }
                return position;
            }
            return found.Position;
        }
    }
}
