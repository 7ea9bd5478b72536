using UIAutomationClient;

namespace Torrovio.Design
{
    /// <summary>
    /// Hands out the COM UI Automation object the element lookups and hierarchies walk from.
    /// </summary>
    public interface IComUIAutomationProvider
    {
        IUIAutomation GetAutomationObject();
    }
}
