/*
 * Declares the coordinator contract that turns a goal prompt, application id and computer-use
 * session into an ApplicationTaskResult, cancellable by token.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public interface IApplicationTaskCoordinator
    {
        ApplicationTaskResult GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, CancellationToken cancellationToken);
    }
}
