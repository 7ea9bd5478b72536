/*
 * Provides targets for a Siebel OpenUI view. It returns a one-element array holding the current
 * view's target from the document, or null when the helper finds no view.
 */
using System.Collections;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web;

namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
    /// <summary>
    /// Represents a Siebel OpenUI View Body ("_ViewBody") or Entry Form.
    /// </summary>
    public class SiebelOpenUIViewControl : WebControl, IWebTargetProvider
    {
        public ICollection GetTargets(HtmlDocument document)
        {
            SiebelOpenUIViewTarget target = SiebelOpenUIHelper.GetTargetForCurrentView(document);
            if (target != null)
            {
                return new HtmlElement[] { target };
            }
            else
            {
                // Callers receive null, not an empty collection, when there is no view.
                return null;
            }
        }
    }
}
