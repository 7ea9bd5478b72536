using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Describes methods needed by value test recorders.
    /// </summary>
    public interface IStepCreator
    {
        #region Method Definitions

        /// <summary>
        /// Add an action step to a test.
        /// </summary>
        /// <param name="controlId">The name assigned to the target control.</param>
        /// <param name="targetData">The target for which the action step is being added.</param>
        /// <param name="inputValue">The value associated with the action. Can be null if not applicable for the action step.</param>
        void AddActionStep(ComponentIdentity controlId, TargetData targetData, object inputValue);

        /// <summary>
        /// Add a set value step to a test.
        /// </summary>
        /// <param name="controlId">The name assigned to the target control.</param>
        /// <param name="targetData">The target for which the action step is being added.</param>
        void AddSetValueStep(ComponentIdentity controlId, TargetData targetData);
        #endregion
    }
}
