using System.ComponentModel;

namespace RaltaRix.Adapters.Web.WebBase.MatchRules
{
    /// <summary>
    /// Matches a web element by its indexed path in the page (its "torrovio_indexed_path" property).
    /// </summary>
    [Description("Indexed Path Rule")]
    public class IndexedPathMatchRule : VirtualPropertyMatchRule
    {
        public IndexedPathMatchRule() : base("torrovio_indexed_path")
        {
        }
    }
}
