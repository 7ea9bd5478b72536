namespace Torrovio.Design.Services
{
    /// <summary>
    /// Keeps an automation's RASL file in step with its designer: loaded when the designer starts, written when it is saved,
    /// moved and removed with the automation's file.
    /// </summary>
    public interface IAutomationDesignerMonitor
    {
    }
}
