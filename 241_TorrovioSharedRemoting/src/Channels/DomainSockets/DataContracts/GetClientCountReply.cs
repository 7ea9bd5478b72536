/*
 * Carries the number of registered clients as a serializable reply to GetClientCount.
 */
using System.Runtime.Serialization;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets.DataContracts
{
	[DataContract]
	public class GetClientCountReply
	{
		[DataMember(Order = 1)]
		public int Count { get; set; }
	}
}
