/*
 * A playback step that carries an exception; its step type is set to Exception on construction.
 */
using System;

namespace Torrovio.Runtime.Core.Playback
{
    public class PlaybackExceptionStep : PlaybackStep
    {
        public PlaybackExceptionStep()
        {
            StepType = PlaybackStepType.Exception;
        }

        public Exception Exception { get; set; }
    }
}
