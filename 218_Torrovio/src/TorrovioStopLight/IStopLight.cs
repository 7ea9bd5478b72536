/*
 * Declares a gate that is entered and exited under a settable timeout, with the outcomes reported
 * as status enums.
 */
using System;

namespace Torrovio.TorrovioStopLight
{
    public enum StopLightEnterStatus
    {
        /// <summary>
        /// Numbering from 1 leaves 0, the default value, outside both enums.
        /// </summary>
        Success = 1,
        AlreadyEntered,
        NotSetUp,
        TimedOut,
        Failure
    }

    public enum StopLightExitStatus
    {
        Success = 1,
        NotEntered,
        NotSetUp
    }

    public interface IStopLight : IDisposable
    {
        int Timeout { get; set; }

        StopLightEnterStatus Enter();

        StopLightExitStatus Exit();
    }
}
