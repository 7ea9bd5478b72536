/*
 * Serializable process states, each with a Description. None is -1, Start is 1, Stop is 2 and All
 * is 255.
 */
using System;

namespace RaltaRix.Server.Events
{
    [Serializable]
    public enum ProcessState
    {
        /// <summary>
        /// No member equals 0, so a default ProcessState value matches none of the named states.
        /// </summary>
        [System.ComponentModel.Description("No process state")]
        None                    = -1,

        [System.ComponentModel.Description("Process is started")]
        Start                   = 1,

        [System.ComponentModel.Description("Process is stopped")]
        Stop                    = 2,

        [System.ComponentModel.Description("Summary state used for reporting only")]
        All                     = 255,
    }
}
