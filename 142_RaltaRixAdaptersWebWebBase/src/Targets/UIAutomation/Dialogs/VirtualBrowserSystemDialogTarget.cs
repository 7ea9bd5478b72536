namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows a dialog of the browser itself (not raised by the page).
    /// </summary>
    public class VirtualBrowserSystemDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
