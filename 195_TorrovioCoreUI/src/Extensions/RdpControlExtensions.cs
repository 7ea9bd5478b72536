/*
 * Lets UI code ask whether a framework element is marked as disconnected from a remote desktop
 * session; only controls implementing IRdpSessionAwareControl can report it.
 */
using System.Windows;
using Torrovio.Core.Shared.Services;

namespace Torrovio.Core.UI.Extensions
{
    /// <summary>
    /// Extension method for control to determine if disconnected from remote server
    /// </summary>
    public static class RdpControlExtensions
    {
        /// <summary>
        /// Check if the framework element is disconnect from remote server
        /// <param name="control">Framework element to test</param>
        /// <returns>True if control is defined and has RdpRemoteDisconnect = true, otherwise false</returns>
        /// </summary>
        public static bool IsRdpRemoteDisconnect(this FrameworkElement control)
        {
            // Null, or any control not implementing the interface, yields false.
            return control is IRdpSessionAwareControl rdpAware && rdpAware.RdpRemoteDisconnect;
        }

    }
}
