/*
 * Carries the compressed message payload passed to a gRPC Send call.
 */
using System.Runtime.Serialization;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts
{
	[DataContract]
	public class SendRequest
	{
		[DataMember(Order = 1)]
		public string MessageData { get; set; }
	}
}
