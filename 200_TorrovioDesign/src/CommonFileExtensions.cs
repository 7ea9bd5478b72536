/*
 * Extensions include the leading dot, so they append directly to file names.
 */
namespace Torrovio.Design
{
    /// <summary>Contains the most commonly used file extensions</summary>
    public static class CommonFileExtensions
    {
        public const string XML = ".xml";
        public const string CSV = ".csv";
    }
}
