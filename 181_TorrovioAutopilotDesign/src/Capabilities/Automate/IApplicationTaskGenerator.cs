/*
 * Declares the contract for turning a goal prompt, an optional application id and a session into a
 * response of application tasks.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Services;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public interface IApplicationTaskGenerator
    {
        ApplicationTasksResponse GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, CancellationToken cancellationToken);
    }
}
