/*
 * A serialization message stamped MessageType.XraySerialization with a required unsigned broker
 * id, like SerializeXrayJson's ulong brokerId, whereas InvokeMethodMessage.BrokerId is a signed
 * long.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
	public class XraySerializationMessage : MessageBase
	{
		public ulong BrokerId { get; set; }

		public XraySerializationMessage(ulong brokerId)
        {
            MessageType = MessageType.XraySerialization;
            BrokerId    = brokerId;
        }
    }
}
