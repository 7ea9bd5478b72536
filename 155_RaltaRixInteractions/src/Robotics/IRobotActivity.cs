/*
 * Declares a component that exposes an activity name, the fields of its data class and a
 * completion status. SetCompletionStatus stores a status with an optional code and message, and
 * GetCompletionStatus returns all three through out parameters.
 */
using Torrovio.RaltaRix;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Interactions.Robotics
{
    /// <summary>
    /// Extends IComponent, so an activity can be sited in a component container and disposed along
    /// with it.
    /// </summary>
    public interface IRobotActivity : IComponent
    {  
        /// <summary>
        /// The name of the activity in the robot project being scanned.
        /// </summary>
        string ActivityName { get; }

        /// <summary>
        /// The complete list of fields for the activity's data class.
        /// </summary>
        List<ClassField> Fields { get; }

        /// <summary>
        /// Sets the activity completion status.
        /// </summary>
        /// <param name="status">The completion status.</param>
        /// <param name="code">An optional code; can be null.</param>
        /// <param name="message">An optional message; can be null.</param>
        void SetCompletionStatus(CompletionStatus status, string code, string message);

        /// <summary>
        /// Returns the activity completion status.
        /// </summary>
        /// <param name="status">The completion status.</param>
        /// <param name="code">An optional code; can be null.</param>
        /// <param name="message">An optional message; can be null.</param>
        void GetCompletionStatus(out CompletionStatus status, out string code, out string message);
    }
}
