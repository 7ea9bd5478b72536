using System;

namespace Torrovio.ScoutRemoting
{
    /// <summary>
    /// Parses the custom IPC messages that one custom application sends; it is registered with
    /// the scout remoting service under that application's id.
    /// </summary>
    public interface IIpcCustomMessageParser
    {
        /// <summary>
        /// Parses the specified application id.
        /// </summary>
        /// <returns><c>null</c> if the message was invalid, or the parsed message.</returns>
        object Parse(UInt32 applicationId, UInt32 messageId, UInt64 messageData);
    }
}
