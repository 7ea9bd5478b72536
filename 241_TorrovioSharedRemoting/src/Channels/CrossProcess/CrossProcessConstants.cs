/*
 * Holds the shared string key named Port for the cross-process channel.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    [ExcludeFromCodeCoverage]
    public static class CrossProcessConstants
    {
        public static readonly string Port = "xProcessPort";
    }
}
