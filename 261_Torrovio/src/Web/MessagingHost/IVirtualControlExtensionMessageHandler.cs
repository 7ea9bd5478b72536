/*
 * Declares a handler for extension-side traffic. It exposes the adapter feature version and flags
 * JSON, and receives invoke replies and control events. It also sends feature flags and handles
 * Xray deserialization, ghost-list and serialization work, plus profile notifications.
 */
using Torrovio.Web.MessagingHost.Messaging;

namespace Torrovio.Web.MessagingHost
{
    public interface IVirtualControlExtensionMessageHandler
    {


        int AdapterFeatureVersion { get; }
        string AdapterFeatureFlagsJson { get; }

        void HandleInvokeReply(InvokeMethodReply methodReply);
        void HandleVirtualControlEvent(EventRaiseMessage virtualControlEvent);

        void SendFeatureFlagsMessage(FeatureFlagsMessage featureFlagsMessage);
        void HandleXrayDeserializationMessage(XrayDeserializationMessage xrayDeserializationMessage);
        void HandleSendingGhostListMessage(XrayGhostListMessage xrayGhostListMessage);
        void SerializeXrayJson(string jsonString, ulong brokerId);

        void HandleProfileNotification(string extensionId);
    }
}
