/*
 * Settable remoting options: server and client timing, connect retries, a compression switch, and
 * named-pipe sizes and timeouts.
 */
using System;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IRemotingConfigurationService
    {
        /// <summary>
        /// CrossProcessServerChannel reads this value as milliseconds, with -1 meaning no limit.
        /// </summary>
        int           ServerCloseTimeout          { get; set; }
        int           ClientDisconnectTimeout     { get; set; }
        int           ClientConnectRetryAttempts  { get; set; }
        int           ClientConnectRetryInterval  { get; set; }
        bool          CompressionEnabled          { get; set; }

        /// <summary>
        /// ServiceHostFactory copies these pipe values into every binding it creates.
        /// </summary>
        int           PipeMaxBufferSize           { get; set; }
        int           PipeMaxReceivedMessageSize  { get; set; }
        TimeSpan      PipeCloseTimeout            { get; set; }
        TimeSpan      PipeReceiveTimeout          { get; set; }
        TimeSpan      PipeSendTimeout             { get; set; }
    }
}
