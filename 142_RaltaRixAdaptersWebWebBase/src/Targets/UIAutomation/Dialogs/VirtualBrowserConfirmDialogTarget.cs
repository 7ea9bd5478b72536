namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows a confirm dialog (a question, OK and Cancel).
    /// </summary>
    public class VirtualBrowserConfirmDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
