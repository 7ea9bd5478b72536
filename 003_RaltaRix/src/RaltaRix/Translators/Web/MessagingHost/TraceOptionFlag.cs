/*
 * Trace option bits that can be combined with bitwise OR, since each value is a distinct bit.
 */
using System;

namespace RaltaRix.Translators.Web.MessagingHost
{
    [Flags]
    public enum TraceOptionFlag
    {
        None = 0x00,
        SendTraceMessage = 0x01,
        LogTraceToConsole = 0x02,
        DebugTrace = 0x04
    }
}
