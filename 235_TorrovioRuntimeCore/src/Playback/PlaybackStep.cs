/*
 * Defines the record that is handed to the replay service and serialized into the playback log for
 * each step, along with the enum of step kinds. Execution and data steps carry automation, part
 * and session identity, while match and unmatch steps carry a component id instead.
 */
using OS = RaltaRix;
using System;
using System.ComponentModel;

namespace Torrovio.Runtime.Core.Playback
{
    /// <summary>
    /// Every property is settable. Only IsReplayable starts at a non-default value, true, which
    /// agrees with its DefaultValue attribute.
    /// </summary>
    public class PlaybackStep
    {
        /// <summary>
        /// Execution time for this step
        /// </summary>
        public DateTime ExecutionTime { get; set; }
        /// <summary>
        /// Automation for this step
        /// </summary>
        public OS.Design.ComponentIdentity AutomationId { get; set; }
        /// <summary>
        /// Component id. Include only used for match status playback steps.
        /// </summary>
        public OS.Design.ComponentIdentity ComponentId { get; set; }
        /// <summary>
        /// Part id of step itself
        /// </summary>
        public int PartId { get; set; }
        /// <summary>
        /// Type of step. <see cref="PlaybackStepType"/>
        /// </summary>
        public PlaybackStepType StepType { get; set; }
        /// <summary>
        /// Description of step
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Thread id of step execution
        /// </summary>
        public int ThreadId { get; set; }
        /// <summary>
        /// Flag to specify if step has sensitive data in it.
        /// </summary>
        public bool IsSensitive { get; set; }
        /// <summary>
        /// Property to store any data associated with step (like item for read command, text for Type command etc.). 
        /// Could be empty.
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Session of playback execution. Used to indicate members of execution chain.
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// Id for specific set of values passed to automation as execution arguments. 
        /// </summary>
        public int ExecutionArgsHashCode { get; set; }
        /// <summary>
        /// Flag to specify if step can be replayed.
        /// Default value - true.
        /// </summary>
        [DefaultValue(true)]
        public bool IsReplayable { get; set; } = true;
    }

    /// <summary>
    /// Values are implicit, counting from 0 in declaration order, so reordering members changes the
    /// number that any stored or serialized step carries.
    /// </summary>
    public enum PlaybackStepType
    {
        Execution,
        Data,
        Match,
        Unmatch,
        Exception
    }
}
