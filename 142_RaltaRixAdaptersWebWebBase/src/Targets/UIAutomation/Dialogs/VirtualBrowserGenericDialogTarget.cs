namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows a dialog of the browser of no more specific kind.
    /// </summary>
    public class VirtualBrowserGenericDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
