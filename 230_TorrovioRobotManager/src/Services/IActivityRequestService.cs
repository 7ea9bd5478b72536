using System;
using System.Collections.Generic;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Starts, for the robot manager, the activities the runtime's interaction hosts know.
    /// </summary>
    public interface IActivityRequestService
    {
        /// <summary>
        /// Takes the interaction hosts and activity managers from the runtime container (and its child runtimes).
        /// </summary>
        void Initialize(IServiceProvider serviceProvider);

        /// <summary>
        /// True if an activity of that name can be started.
        /// </summary>
        bool ActivityExists(string activityName);

        /// <summary>
        /// Starts the activity with the given input and returns its modified values and completion status.
        /// </summary>
        void StartActivity(string activityName, Dictionary<string, object> inputData, out Dictionary<string, object> modifiedValues, out string completionStatus, out string code, out string message);
    }
}
