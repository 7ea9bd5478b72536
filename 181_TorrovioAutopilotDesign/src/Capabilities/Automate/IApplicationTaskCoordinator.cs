/*
 * Defines the result of task planning, a task sequence plus a message for the user, and the
 * coordinator interface that returns it for a goal and application.
 */
using System.Collections.Generic;
using Torrovio.Autopilot.Design.ResponseModels;
using RaltaRix.Design;
using Torrovio.Core;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public class ApplicationTaskResult
    {
        public IEnumerable<ApplicationTask> Tasks { get; set; }
        public string UserMessage { get; set; }
    }

    public interface IApplicationTaskCoordinator
    {
        ApplicationTaskResult GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, System.Threading.CancellationToken cancellationToken);
    }
}
