namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// The view that shows the summary of an automation.
    /// </summary>
    public interface IAutomationSummaryView
    {
    }
}
