/*
 * Each member is one bit, so options combine: SendTraceMessage with DebugTrace is 5, and None (0),
 * the FeatureFlags default, sets nothing.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    [System.Flags]
    public enum TraceOptionFlag
    {
        None = 0,
        SendTraceMessage = 1,
        LogTraceToConsole = 2,
        DebugTrace = 4,
    }
}
