/*
 * Lazily yields every ordered sequence of the given length drawn from the collection with repeats;
 * for example, {a,b} with length 2 gives aa, ab, ba and bb.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.Common.Algorithms
{
    public static class CombinationsExtension
    {
        public static IEnumerable<string[]> CombinationsWithRepetition(
            this IReadOnlyCollection<string> input,
            int length)
        {
            // Zero or negative length yields one empty array, which ends the recursion.
            if (length <= 0)
            {
                yield return Array.Empty<string>();
                yield break;
            }

            foreach (var s in input)
                foreach (var j in input.CombinationsWithRepetition(length - 1))
                    yield return new[] { s }.Concat(j).ToArray();
        }
    }
}
