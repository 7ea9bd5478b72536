/*
 * Adds a read-only ButtonType to the common element and form item members for button element
 * targets.
 */
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML button element target.
    /// </summary>
    public interface IHtmlButtonElementTarget : IHtmlElementTarget, IHtmlFormElementItem
    {
        ButtonType Type { get; }
    }
}
