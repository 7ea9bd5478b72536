// Stands in for Raffinert.FuzzySharp.dll: the simple ratio of the FuzzyWuzzy algorithm.
using System;

namespace Raffinert.FuzzySharp
{
    public static class Fuzz
    {
        /// <summary>How alike two strings are, 0 to 100: the share of the characters of both that an optimal
        /// alignment keeps (insertions and deletions cost 1, a substitution costs 2).</summary>
        public static int Ratio(string input1, string input2)
        {
            input1 = input1 ?? string.Empty;
            input2 = input2 ?? string.Empty;
            int total = input1.Length + input2.Length;
            if (total == 0)
            {
                return 100;
            }
            var previous = new int[input2.Length + 1];
            var current = new int[input2.Length + 1];
            for (int j = 0; j <= input2.Length; j++) previous[j] = j;
            for (int i = 1; i <= input1.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= input2.Length; j++)
                {
                    int substitution = previous[j - 1] + (input1[i - 1] == input2[j - 1] ? 0 : 2);
                    current[j] = Math.Min(Math.Min(previous[j] + 1, current[j - 1] + 1), substitution);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            int distance = previous[input2.Length];
            return (int)Math.Round(100.0 * (total - distance) / total);
        }
    }
}
