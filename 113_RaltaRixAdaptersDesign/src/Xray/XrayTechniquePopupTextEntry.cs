/*
 * One Xray popup block: an optional header over its text lines.
 */
namespace RaltaRix.Adapters.Design.Xray
{
    public class XrayTechniquePopupTextEntry
    {
        public string Header { get; set; }

        public string[] Lines { get; set; }
    }
}
