using System;

namespace Torrovio.Xray
{
    /// <summary>
    /// Splits container identifiers on separators, ignoring separators inside bracketed sections.
    /// </summary>
    public class ContainerIdUtils
    {
        // Only checks for matched values going forward -- does not support fuzzy matching
        private static int MakeSeparatorList(string torrovioId, char[] separator, char skipStart, char skipEnd, ref int[] sepList)
        {
            int foundCount = 0;

            // With no separators, any whitespace splits and skipStart/skipEnd are ignored.
            if (separator == null || separator.Length == 0)
            {
                char[] chArray = torrovioId.ToCharArray();
                for (int i = 0; i < chArray.Length && foundCount < sepList.Length; i++)
                {
                    if (char.IsWhiteSpace(chArray[i]))
                    {
                        sepList[foundCount++] = i;
                    }
                }
            }
            else
            {
                char[] chArray = torrovioId.ToCharArray();

                bool skip = false;
                for (int i = 0; i < chArray.Length && foundCount < sepList.Length; i++)
                {
                    // Skip sections do not nest: the first skipEnd ends skipping. If skipStart
                    // equals skipEnd, skipping never ends once begun. A skipStart that is also a
                    // separator is not recorded.
                    if (chArray[i] == skipStart)
                    {
                        skip = true;
                    }
                    else if (chArray[i] == skipEnd)
                    {
                        skip = false;
                    }

                    if (!skip)
                    {
                        // Example: "a.b[c.d].e" with '.', '[' and ']' records positions 1 and 8,
                        // giving "a", "b[c.d]" and "e".
                        for (int j = 0; j < separator.Length; j++)
                        {
                            if (chArray[i] == separator[j])
                            {
                                sepList[foundCount++] = i;
                                break;
                            }
                        }
                    }
                }
            }
            return foundCount;
        }

        private static string[] InternalSplitKeepEmptyEntries(string torrovioId, int[] sepList, int[] lengthList, int numReplaces, int count)
        {
            int arrayIndex = 0;
            int curIndex = 0;

            // count is the most pieces wanted, so at most count - 1 separators are used.
            count--;
            int numActualReplaces = (numReplaces < count) ? numReplaces : count;

            String[] stringArray = new String[numActualReplaces + 1];

            // Adjacent separators keep empty entries: "a..b" gives "a", "" and "b".
            for (int i = 0; i < numActualReplaces && arrayIndex < torrovioId.Length; i++)
            {
                stringArray[curIndex++] = torrovioId.Substring(arrayIndex, sepList[i] - arrayIndex);
                // With no lengthList, every separator is one character wide.
                arrayIndex = sepList[i] + ((lengthList == null) ? 1 : lengthList[i]);
            }

            // Handle the last string at the end of the array if there is one.
            if (arrayIndex < torrovioId.Length && numActualReplaces >= 0)
            {
                stringArray[curIndex] = torrovioId.Substring(arrayIndex);
            }
            else if (curIndex == numActualReplaces)
            {
                // We had a separator character at the end of the string.  Rather than just ignoring
                // it, we handle it by returning a third array with an empty cell at the end.
                stringArray[curIndex] = String.Empty;
            }
            return stringArray;
        }

        /// <summary>
        /// A null torrovioId throws and an empty one returns an empty array. If no separator is
        /// found, the whole string is the only entry.
        /// </summary>
        public static string[] SplitTorrovioId(string torrovioId, char[] separator, char skipStart, char skipEnd)
        {
            // There is no limit on pieces, so the count == 1 branch is never taken.
            int count = int.MaxValue;

            if (torrovioId.Length == 0)
            {
                return new string[0];
            }

            // There is one slot per character, so the separator list cannot overflow.
            int[] sepList = new int[torrovioId.Length];
            int numReplaces = MakeSeparatorList(torrovioId, separator, skipStart, skipEnd, ref sepList);

            if (numReplaces == 0 || count == 1)
            {
                return new string[] { torrovioId };
            }

            return InternalSplitKeepEmptyEntries(torrovioId, sepList, null, numReplaces, count);
        }
    }
}
