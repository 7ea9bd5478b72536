using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Matching
{
    /// <summary>
    /// How the text of a region match rule is matched when it is not plain text.
    /// </summary>
    public enum RegionTextMatchMode
    {
        [Description("Contains text")]
        Contains,

        [Description("Does not contain")]
        DoesNotContain,

        [Description("Regular expression")]
        Regex
    }
}
