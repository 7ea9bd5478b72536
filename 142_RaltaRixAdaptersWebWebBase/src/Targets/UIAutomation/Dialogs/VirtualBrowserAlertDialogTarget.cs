namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows an alert (a message and OK).
    /// </summary>
    public class VirtualBrowserAlertDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
