/*
 * Capitalisation helpers for display text; both throw ArgumentNullException for null, empty or
 * whitespace-only input.
 */
namespace Torrovio.Studio.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Trims, then splits on single spaces, so "open new file" gives "File"; tabs are not
        /// treated as separators.
        /// </summary>
        public static string GetLastWord(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            var words = text.Trim().Split(' ');
            var lastWord = words.Last();

            return ToCapitalize(lastWord);
        }

        /// <summary>
        /// Keeps leading whitespace and upper-cases the first visible character with the current
        /// culture: "  hello" becomes "  Hello".
        /// </summary>
        public static string ToCapitalize(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            var trimmedSegment = text.TrimStart();
            var leadingWhiteSpaceCount = text.Length - trimmedSegment.Length;
            var chars = text.ToCharArray();

            chars[leadingWhiteSpaceCount] = char.ToUpper(chars[leadingWhiteSpaceCount]);

            return new string(chars);
        }
    }
}
