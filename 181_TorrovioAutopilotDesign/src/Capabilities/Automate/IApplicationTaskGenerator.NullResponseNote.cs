/*
 * Declares how a goal prompt and an optional application id become application tasks; callers must
 * allow for a null response.
 */
using System.Threading;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public interface IApplicationTaskGenerator
    {
        ApplicationTasksResponse GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, CancellationToken cancellationToken);
    }
}
