/*
 * Classifier file entry; lookups map FileName to Id, filter by IsRequired/AppType.
 */
namespace Torrovio.AI.Models
{
    public class ClassifierFileModel
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public bool IsRequired { get; set; }
        public string AppType { get; set; }
    }
}
