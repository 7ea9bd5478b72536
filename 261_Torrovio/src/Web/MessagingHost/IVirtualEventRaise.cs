/*
 * Declares outgoing notifications keyed by IpcUri: a control's creation (with its parent,
 * interface, target and native type names and native version), its destruction, and a named event
 * carrying JSON arguments.
 */
using Torrovio.Remoting;

namespace Torrovio.Web.MessagingHost
{
    public interface IVirtualEventRaise
    {
        void SendControlCreatedNotification(IpcUri uri, IpcUri parentUri, string virtualInterfaceTypeName, string targetTypeName, string nativeTypeName, string nativeVersion);

        void SendControlDestroyedNotification(IpcUri uri);

        void ThrowEvent(IpcUri uri, string eventName, string jsonArgs);
    }
}
