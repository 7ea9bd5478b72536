/*
 * Browser names as const strings, which the compiler copies into every caller.
 */
namespace Torrovio.Core
{
    public static class BrowserConstants
    {
        public const string EDGE = @"Edge";
        public const string CHROME = @"Chrome";
    }
}
