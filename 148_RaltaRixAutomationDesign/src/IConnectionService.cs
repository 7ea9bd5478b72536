/*
 * Connection events for ports and links. The designer calls the On methods, which match the
 * PortConnected, PortDisconnected, LinkPortChanged and LinkRemoved events.
 */
namespace RaltaRix.Automation.Design
{
    public delegate void PortConnectionEventHandler(object sender, PortConnectionEventArgs e);
    public delegate void PortDisconnectionEventHandler(object sender, PortDisconnectionEventArgs e);
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);

    public interface IConnectionService
    {
        event PortConnectionEventHandler PortConnected;
        event PortDisconnectionEventHandler PortDisconnected;
        event LinkEventHandler LinkRemoved;
        event LinkEventHandler LinkPortChanged;
        /// <summary>
        /// Besides the link and both ends, OnPortConnected also receives the port being
        /// disconnected from, and OnPortDisconnected the port being connected to. These extra ports
        /// describe a link that is moving rather than only being made or broken.
        /// </summary>
        void OnPortConnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort disconnectingFromPort);
        void OnPortDisconnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort connectingToPort);
        void OnLinkPortChanged(AutomationLink link);
        void OnLinkRemoved(AutomationLink link);
    }
}
