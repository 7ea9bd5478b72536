/*
 * One common type entry: its display name, assembly and type name, all as strings.
 */
namespace Torrovio.Design.Models
{
    public class CommonTypeItemModel
    {
        public string DisplayName { get; set; }

        public string Assembly { get; set; }

        public string Type { get; set; }
    }
}
