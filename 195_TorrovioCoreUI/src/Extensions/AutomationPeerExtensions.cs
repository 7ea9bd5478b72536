/*
 * Tells a caller whether automation peers may be created, by checking only that the Telerik
 * AutomationManager mode is not Disabled.
 */
using System.Windows;
using Telerik.Windows.Automation.Peers;

namespace Torrovio.Core.UI.Extensions
{
    public static class AutomationPeerExtensions
    {
        public static bool CanCreateAutomationPeers(this FrameworkElement element)
        {
            return AutomationManager.AutomationMode != AutomationMode.Disabled;
        }
    }
}
