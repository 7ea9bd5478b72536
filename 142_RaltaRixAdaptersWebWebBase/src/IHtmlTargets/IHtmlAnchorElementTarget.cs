/*
 * Declares what an anchor element target adds to the common element contract: settable href and
 * target strings.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML anchor element target.
    /// </summary>
    public interface IHtmlAnchorElementTarget : IHtmlElementTarget
    {
        string Href { get; set; }

        string Target { get; set; }
    }
}
