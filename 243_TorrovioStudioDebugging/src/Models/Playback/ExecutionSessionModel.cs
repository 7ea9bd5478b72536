using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Debugging.Models.Playback
{
    /// <summary>
    /// One execution session of a playback log and the steps executed in it.
    /// </summary>
    public class ExecutionSessionModel
    {
        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the title (first automation and step) of the session.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the time the session started.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets how long the session ran.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets whether the session stop was logged.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Gets or sets the number of data link steps.
        /// </summary>
        public int DataLinkCount { get; set; }

        /// <summary>
        /// Gets or sets the number of event link steps.
        /// </summary>
        public int EventLinkCount { get; set; }

        /// <summary>
        /// Gets or sets the number of automations the session executed.
        /// </summary>
        public int AutomationCount { get; set; }

        /// <summary>
        /// Gets or sets the number of threads the session executed on.
        /// </summary>
        public int ThreadCount { get; set; }

        /// <summary>
        /// Gets or sets the largest number of steps of one part.
        /// </summary>
        public int LongestLoop { get; set; }

        /// <summary>
        /// Gets the steps of the session in execution order.
        /// </summary>
        public List<PlaybackStepModel> Steps { get; } = new List<PlaybackStepModel>();
    }
}
