using System;
using System.Collections.Generic;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// String helpers used to pair old family and type names with the downloaded ones.
    /// </summary>
    internal static class StringUtils
    {
        /// <summary>
        /// Returns the candidate closest to the value by edit (Levenshtein) distance; of equally close
        /// candidates the first one. Null when there is no candidate.
        /// </summary>
        public static string FindClosestString(string value, IEnumerable<string> candidates)
        {
            string closest = null;
            int closestDistance = int.MaxValue;

            foreach (string candidate in candidates)
            {
                // A null value or candidate is measured as empty, but a null candidate can still
                // be returned.
                int distance = EditDistance(value ?? string.Empty, candidate ?? string.Empty);
                if (distance < closestDistance)
                {
                    closest = candidate;
                    closestDistance = distance;
                }
            }

            return closest;
        }

        /// <summary>
        /// Number of single-character insertions, deletions and substitutions turning a into b.
        /// </summary>
        public static int EditDistance(string a, string b)
        {
            // Keeps two rows instead of the full matrix, so memory grows with b only. For example,
            // "kitten" to "sitting" is 3.
            int[] previous = new int[b.Length + 1];
            int[] current = new int[b.Length + 1];

            for (int j = 0; j <= b.Length; j++)
            {
                previous[j] = j;
            }

            for (int i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }

                // After the swap, previous holds the finished row. When a is empty, the result is
                // b.Length.
                int[] swap = previous;
                previous = current;
                current = swap;
            }

            return previous[b.Length];
        }
    }
}
