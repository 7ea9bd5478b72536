/*
 * Pairs a type name with the text shown for it.
 */
namespace Torrovio.Recording.Models
{
    public class TypeDisplayNameModel
    {
        public string DisplayName { get; set; }
        public string TypeName { get; set; }
    }
}
