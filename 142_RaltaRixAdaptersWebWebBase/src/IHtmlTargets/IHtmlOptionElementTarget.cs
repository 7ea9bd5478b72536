/*
 * Adds a settable Selected flag to the common element members for option element targets.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML option element target.
    /// </summary>
    public interface IHtmlOptionElementTarget : IHtmlElementTarget
    {
        bool Selected { get; set; }
    }
}
