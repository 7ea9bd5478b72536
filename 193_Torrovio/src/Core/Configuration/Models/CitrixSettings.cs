/*
 * Holds Citrix-related runtime options as plain strings: timeouts, retry attempts and intervals, a
 * compression flag, and pipe buffer and message sizes. No property has a JsonProperty attribute,
 * so each binds by its own name, and renaming a property changes which key fills it.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class CitrixSettings
    {
        public string ServerCloseTimeout { get; set; }
        public string ClientDisconnectTimeout { get; set; }
        public string ClientConnectRetryAttempts { get; set; }
        public string ClientConnectRetryInterval { get; set; }
        public string CompressionEnabled { get; set; }
        public string PipeMaxBufferSize { get; set; }
        public string PipeMaxReceivedMessageSize { get; set; }
        public string PipeCloseTimeout { get; set; }
        public string PipeReceiveTimeout { get; set; }
        public string PipeSendTimeout { get; set; }
        public string VirtualChannelPingInterval { get; set; }
        public string VirtualChannelStartupTimeout { get; set; }
        public string CitrixMessageResponseWaitTimeout { get; set; }
    }
}
