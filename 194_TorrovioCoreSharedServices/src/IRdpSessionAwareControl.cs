/*
 * Marks a control with a settable RdpRemoteDisconnect flag; IRdpSessionMonitor registers controls
 * of this type.
 */
namespace Torrovio.Core.Shared.Services
{
    public interface IRdpSessionAwareControl
    {
        bool RdpRemoteDisconnect { get; set; }
    }
}
