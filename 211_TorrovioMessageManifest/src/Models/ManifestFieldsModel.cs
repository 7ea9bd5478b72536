/*
 * Holds one parsed CSV row, meaning its field values plus the line number where the row began.
 */
namespace Torrovio.MessageManifest.Models
{
    public class ManifestFieldsModel
    {
        public ManifestFieldsModel(long lineNumber, string[] fields)
        {
            LineNumber = lineNumber;
            Fields = fields;
        }
        public long LineNumber { get; }
        public string[] Fields { get; }
    }
}
