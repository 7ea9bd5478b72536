/*
 * Gives a frame target its own browser and content document, typed as VirtualBrowserTarget and
 * VirtualHtmlDocumentTarget, and a Refresh that takes a RefreshOption.
 */
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML frame element target.
    /// </summary>
    public interface IHtmlFrameElementTarget : IHtmlElementTarget
    {
        VirtualBrowserTarget FrameBrowser { get; }

        VirtualHtmlDocumentTarget ContentDocument { get; }

        void Refresh(RefreshOption opt);
    }
}
