/*
 * String constants for command delivery statuses and for the start, kill and profile command
 * types, plus an unknown value.
 */
namespace Torrovio.RpaService.Service.Client
{
	public class RpaServiceConsts
	{
		public class DeliveryStatus
		{
			public const string DELIVERED = "delivered";
			public const string NOT_DELIVERED = "NotDelivered";
		}

		public class CommandType
		{
			public const string START = "start";
			public const string KILL = "kill";
			public const string PROFILE = "profile";
			public const string UNKNOWN = "unknown";
		}
	}
}
