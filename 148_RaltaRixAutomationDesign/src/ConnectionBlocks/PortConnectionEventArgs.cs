using System;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Tells that one end of a link has been connected to a port.
    /// </summary>
    public class PortConnectionEventArgs : EventArgs
    {
        public PortConnectionEventArgs(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort disconnectingFromPort)
        {
            Link = link;
            Port = port;
            OtherPort = otherPort;
            DisconnectingFromPort = disconnectingFromPort;
        }

        /// <summary>The link being changed.</summary>
        public AutomationLink Link { get; }

        /// <summary>The new port at one end of the link.</summary>
        public ConnectionPort Port { get; }

        /// <summary>The port at the other end of the link (if any).</summary>
        public ConnectionPort OtherPort { get; }

        /// <summary>The port this end of the link was connected to before (null for a new link).</summary>
        public ConnectionPort DisconnectingFromPort { get; }
    }

    /// <summary>
    /// Tells that one end of a link has been disconnected from a port.
    /// </summary>
    public class PortDisconnectionEventArgs : EventArgs
    {
        public PortDisconnectionEventArgs(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort connectingToPort)
        {
            Link = link;
            Port = port;
            OtherPort = otherPort;
            ConnectingToPort = connectingToPort;
        }

        /// <summary>The link being changed.</summary>
        public AutomationLink Link { get; }

        /// <summary>The port that has been disconnected.</summary>
        public ConnectionPort Port { get; }

        /// <summary>The port at the other end of the link.</summary>
        public ConnectionPort OtherPort { get; }

        /// <summary>The port this end of the link goes to instead (null when the link is removed).</summary>
        public ConnectionPort ConnectingToPort { get; }
    }

    /// <summary>
    /// Tells of a change to a link of the automation designer.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(AutomationLink link)
        {
            Link = link ?? throw new ArgumentNullException("link");
        }

        public AutomationLink Link { get; }
    }
}
