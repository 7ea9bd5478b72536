using System;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Represents the RaltaRix Citrix extension settings model.
    /// </summary>
    public class CitrixModel
    {
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, to wait for a managed server to close.
        /// </summary>
        public int ServerCloseTimeout { get; set; }
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, to wait for a response to a message sent by a managed client.
        /// </summary>
        public int ClientDisconnectTimeout { get; set; }
        /// <summary>
        /// Gets or sets the number of attempts made to connect to a unmanaged server.
        /// </summary>
        public int ClientConnectRetryAttempts { get; set; }
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, between retry attempts.
        /// </summary>
        public int ClientConnectRetryInterval { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether or not named pipe message compression is enabled.
        /// </summary>
        public bool CompressionEnabled { get; set; }

        /// <summary>
        /// Gets or sets the maximum buffer size for named pipe messages send between the managed server and the managed client.
        /// </summary>
        public int PipeMaxBufferSize { get; set; }

        /// <summary>
        /// Gets or sets the maximum receive size for named pipe messages send between the managed server and the managed client.
        /// </summary>
        public int PipeMaxReceivedMessageSize { get; set; }

        /// <summary>
        /// Gets or sets the  amount of time allocated to close an input or output session before terminating the session.
        /// </summary>
        public TimeSpan PipeCloseTimeout { get; set; }

        /// <summary>
        /// Gets or sets the amount of time allocated for the receive operation to complete before throwing a timeout exception.
        /// </summary>
        public TimeSpan PipeReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets the amount of time allocated for the named pipe send operation to complete before throwing a timeout exception.
        /// </summary>
        public TimeSpan PipeSendTimeout { get; set; }

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, between virtual channel pings sent by the managed server.
        /// </summary>
        public int VirtualChannelPingInterval { get; set; }
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, in which the virtual channel must start or an error will be thrown.
        /// </summary>
        public int VirtualChannelStartupTimeout { get; set; }
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, to wait for a response from a message processed by the Citrix host side plugins.
        /// </summary>
        public int CitrixMessageResponseWaitTimeout { get; set; }
    }
}
