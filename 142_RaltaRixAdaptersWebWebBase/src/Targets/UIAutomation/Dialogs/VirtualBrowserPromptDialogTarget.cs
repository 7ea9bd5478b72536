namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// The browser shows a prompt (a question and a text to answer).
    /// </summary>
    public class VirtualBrowserPromptDialogTarget : VirtualBrowserDialogTarget
    {
    }
}
