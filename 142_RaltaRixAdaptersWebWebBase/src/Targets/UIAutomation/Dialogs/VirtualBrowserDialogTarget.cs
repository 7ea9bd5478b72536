using System.ComponentModel;
using Torrovio.UIAutomation;

namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// A dialog the browser shows for a document (alert, confirm, prompt, print, ...); the dialog monitor
    /// creates it from the dialog's UI Automation element and tells it the document's url and whether the
    /// dialog blocks the page.
    /// </summary>
    [ToolboxItem(false)]
    public abstract class VirtualBrowserDialogTarget : VirtualDialogTarget
    {
        /// <summary>Gets or sets the full url of the document that created this dialog.</summary>
        [Description("The full Url of the document that created this dialog")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets whether the dialog blocks the page until it is answered (false for a toast-type popup
        /// the page does not wait for).
        /// </summary>
        [Browsable(false)]
        public bool IsBlocking { get; set; }

        /// <summary>
        /// Gets the browser window the dialog shows over (the window of the dialog's top-level window), null when
        /// the adapter knows no such browser window.
        /// </summary>
        [Browsable(false)]
        public VirtualBrowserFormTarget FormTarget
        {
            get
            {
                if (NativeElement == null || Adapter == null)
                    return null;

                System.IntPtr topLevelWindow = UIAutomationUtilities.GetToplevelWindowHwnd(NativeElement);
                return HtmlUtilities.GetBrowserRegistry(Adapter).GetBrowserWindow(topLevelWindow) as VirtualBrowserFormTarget;
            }
        }
    }
}
