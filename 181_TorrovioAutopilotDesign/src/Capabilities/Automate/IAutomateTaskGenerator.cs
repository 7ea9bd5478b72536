/*
 * Turns a goal prompt into component tasks over the given project components, and revises an
 * original task list using user-edited tasks and the goal summary; both calls accept a
 * CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;

using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public interface IAutomateTaskGenerator
{
    ComponentTasksResponse GetComponentTasks(
        string goalPrompt,
        IReadOnlyList<ProjectComponent> projectComponents,
        CancellationToken cancellationToken);

    IEnumerable<ComponentTask> GetRevisedTasks(
        List<ComponentTask> originalTasks,
        string goalSummary,
        IEnumerable<ComponentTask> editedTasks,
        IReadOnlyList<ProjectComponent> projectComponents,
        CancellationToken cancellationToken);
}
