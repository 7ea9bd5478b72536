using System;
using Torrovio.Runtime.Core.Playback;

namespace Torrovio.Studio.Debugging.Models.Playback
{
    /// <summary>
    /// A playback step shown and replayed by the playback debugger.
    /// </summary>
    public class PlaybackStepModel : PlaybackStep
    {
        public PlaybackStepModel()
        {
        }

        public PlaybackStepModel(PlaybackStep step)
        {
            if (step == null)
            {
                throw new ArgumentNullException(nameof(step));
            }

            ExecutionTime = step.ExecutionTime;
            AutomationId = step.AutomationId;
            ComponentId = step.ComponentId;
            PartId = step.PartId;
            StepType = step.StepType;
            Description = step.Description;
            ThreadId = step.ThreadId;
            IsSensitive = step.IsSensitive;
            Data = step.Data;
            SessionId = step.SessionId;
            ExecutionArgsHashCode = step.ExecutionArgsHashCode;
            IsReplayable = step.IsReplayable;
        }

        /// <summary>
        /// Gets or sets the line of the log file the step was read from.
        /// </summary>
        public int LineNumber { get; set; }
    }
}
