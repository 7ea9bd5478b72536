using RaltaRix.Adapters;
using Torrovio.RaltaRix;
using UIAutomationClient;

namespace Torrovio.Design
{
    /// <summary>
    /// The one COM UI Automation object of the process (created once by <see cref="COMUIAutomationHelper"/>).
    /// </summary>
    [Service(typeof(IComUIAutomationProvider), ServiceType.Singleton)]
    public class ComUIAutomationProvider : IComUIAutomationProvider
    {
        public IUIAutomation GetAutomationObject()
        {
            return COMUIAutomationHelper.UIAutomation;
        }
    }
}
