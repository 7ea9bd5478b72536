/*
 * Holds mutable remoting settings with defaults. RemotingRegistrationService registers it as a
 * singleton, so every service reads one shared instance. The retry count and retry interval have
 * no initializer and start at 0.
 */
using System;
using System.Threading;

namespace Torrovio.Shared.Remoting.Services
{
	public class RemotingConfigurationService : IRemotingConfigurationService
	{
		/// <summary>
		/// The number of times the client will attempt to connect to the server before throwing an error of some kind.
		/// Note: To turn off retries, set the value to 0.
		/// </summary>
		public int ClientConnectRetryAttempts { get; set; }

		/// <summary>
		/// The interval (in milliseconds) between successive attempts to connect.
		/// </summary>
		public int ClientConnectRetryInterval { get; set; }

		/// <summary>
		/// Amount of time (in milliseconds) that the server allows for pending operations to complete after indicating that it should exit.
		/// default: Infinite (-1)
		/// </summary>
		public int ServerCloseTimeout { get; set; } = Timeout.Infinite;

		/// <summary>
		/// Amount of time (in milliseconds) to wait for a remote server running in a different process to shutdown.
		/// default: Infinite (-1)
		/// </summary>
		public int ClientDisconnectTimeout { get; set; } = Timeout.Infinite;

		/// <summary>
		/// within the Stream and Pipe Channels denote if to Compress the data being transfered.
		/// Should Default to True.
		/// </summary>
		public bool CompressionEnabled { get; set; } = true;

		/// <summary>
		/// 65536 bytes, which is 64 KiB, for both the buffer and the largest received message.
		/// </summary>
		public int PipeMaxBufferSize { get; set; } = 65536;

		public int PipeMaxReceivedMessageSize { get; set; } = 65536;

		/// <summary>
		/// TimeSpan(days, hours, minutes, seconds): one minute to close, ten minutes to receive and
		/// one minute to send.
		/// </summary>
		public TimeSpan PipeCloseTimeout { get; set; } = new TimeSpan(0, 0, 1, 0);

		public TimeSpan PipeReceiveTimeout { get; set; } = new TimeSpan(0, 0, 10, 0);

		public TimeSpan PipeSendTimeout { get; set; } = new TimeSpan(0, 0, 1, 0);
	}
}
