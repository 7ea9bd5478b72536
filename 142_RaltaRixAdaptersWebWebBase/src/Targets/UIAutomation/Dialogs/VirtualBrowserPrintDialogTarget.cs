namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows the print dialog.
    /// </summary>
    public class VirtualBrowserPrintDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
