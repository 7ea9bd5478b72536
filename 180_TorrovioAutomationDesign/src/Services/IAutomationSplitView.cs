namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// The view that shows an automation and its proposed update side by side.
    /// </summary>
    public interface IAutomationSplitView
    {
    }
}
