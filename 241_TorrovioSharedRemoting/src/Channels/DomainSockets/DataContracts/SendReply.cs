/*
 * Carries the compressed string result returned by a gRPC Send call.
 */
using System.Runtime.Serialization;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts
{
	[DataContract]
	public class SendReply
	{
		[DataMember(Order = 1)]
		public string Result { get; set; }
	}
}
