/*
 * Turns a user's goal into a component task list the user has reviewed and accepted. It reads the
 * autopilot-enabled project components and asks a task generator for tasks. It then loops a review
 * control until the user accepts the list without edits. After each round of edits, the original
 * tasks, the edited tasks and a freshly read component list go back to the generator, and the
 * revised list is reviewed again. A cancellation token source exists only for the length of one
 * Execute call and is shared by both generator calls. The accepted list is formatted into a chat
 * message and exposed through Result.
 */
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;
using Torrovio.Autopilot.Design.UI.TasksHubUI;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

[Service(typeof(IDetermineAutomateTasksFlow), ServiceType.Torrovio, SupportedContainers.Shell)]
public class DetermineAutomateTasksFlow : BaseWorkflow, IDetermineAutomateTasksFlow
{
    private readonly IAutopilotEnabledComponentService mAutopilotEnabledComponentService;
    private readonly ISyncEventFactory mSyncEventFactory;
    private readonly ITaskMessageFormatter mTaskMessageFormatter;
    /// <summary>
    /// Created at the start of each Execute, then disposed and nulled in its finally block, so a
    /// Cancel between runs has nothing to signal. The generator calls dereference it with ! and
    /// rely on it existing during a run.
    /// </summary>
    private CancellationTokenSource? mCancellationTokenSource;

    public DetermineAutomateTasksFlow(
        IDIProvider diProvider,
        IAutopilotEnabledComponentService autopilotEnabledComponentService,
        ISyncEventFactory syncEventFactory,
        ITaskMessageFormatter taskMessageFormatter) : base(diProvider)
    {
        mAutopilotEnabledComponentService = autopilotEnabledComponentService;
        mSyncEventFactory = syncEventFactory;
        mTaskMessageFormatter = taskMessageFormatter;
    }

    /// <summary>
    /// Stays null when the run is canceled, when the generator returns nothing, or when no tasks
    /// are found. It is set only after review returns an accepted list.
    /// </summary>
    public ComponentTaskResult? Result { get; private set; }

    public override void Execute(params object[] inputs)
    {
        if (inputs == null)
            throw new ArgumentNullException(nameof(inputs));
        if (inputs.Length != 1)
            throw new ArgumentOutOfRangeException(nameof(inputs), "Expected exactly one input (goal string).");

        mCancellationTokenSource = new CancellationTokenSource();
        try
        {
            // An input that is not a string throws InvalidCastException here, and the finally
            // block still disposes the token source.
            var goal = (string)inputs[0];

            var projectComponents = mAutopilotEnabledComponentService.GetAutopilotEnabledComponents();

            var result = GenerateTasks(goal, projectComponents);
            // A null result means the generator gave no response, so Execute returns without a
            // message, unlike the empty-list case below.
            if (result == null || IsCanceled)
                return;

            if (result?.Tasks == null || !result.Tasks.Any())
            {
                AutopilotController.AddResponse("I could not determine any component tasks to accomplish this goal. Please try again.");
                return;
            }

            // Review may replace the result with revised lists several times. A null return means
            // the review or the workflow was canceled.
            result = ReviewTasks(result, projectComponents);
            if (result == null || IsCanceled)
                return;

            var message = mTaskMessageFormatter.FormatTasksMessage(result.Tasks, result.GoalSummary);
            if (!string.IsNullOrWhiteSpace(message))
                AutopilotController.AddResponse(message);

            Result = result;
        }
        finally
        {
            mCancellationTokenSource?.Dispose();
            mCancellationTokenSource = null;
        }
    }

    public override void Cancel()
    {
        // Cancels the token passed to any in-flight generator call before the base workflow's own
        // cancellation runs.
        mCancellationTokenSource?.Cancel();
        base.Cancel();
    }

    private ComponentTaskResult? GenerateTasks(
        string goal,
        IReadOnlyList<ProjectComponent> projectComponents)
    {
        try
        {
            AutopilotController.ShowIndicator("Thinking");

            var generator = DIProvider.GetInstance<IAutomateTaskGenerator>();
            var response = generator.GetComponentTasks(goal, projectComponents, mCancellationTokenSource!.Token);
            if (response == null)
                return null;

            // A missing or empty task list becomes an empty result with no summary, so Execute can
            // tell the user nothing was found instead of returning silently.
            if (response.ComponentTasks == null || !response.ComponentTasks.Any())
            {
                return new ComponentTaskResult
                {
                    Tasks = new List<ComponentTask>()
                };
            }

            return new ComponentTaskResult
            {
                Tasks = response.ComponentTasks.ToList(),
                GoalSummary = response.GoalSummary,
                DurableMemoryWrites = response.DurableMemoryWrites
            };
        }
        catch (Exception ex)
        {
            // The error is logged and the user is told, then the exception is rethrown out of
            // Execute. The finally block still clears the indicator.
            var logger = DIProvider.GetInstance<ILogger>();
            logger.LogError<DetermineAutomateTasksFlow>(StudioLoggerConsts.AUTOPILOT, ex, "Error generating component tasks.");

            AutopilotController.AddResponse("I can't help with this right now. Check the log for more details.");
            throw;
        }
        finally
        {
            AutopilotController.ClearIndicator();
        }
    }

    private ComponentTaskResult? ReviewTasks(
        ComponentTaskResult result,
        IReadOnlyList<ProjectComponent> projectComponents)
    {
        while (true)
        {
            // Each pass gets a new unsignalled event, so WaitForCompletion blocks until this
            // pass's review finishes.
            var reviewTasksEvent = mSyncEventFactory.CreateManualResetEvent(initialState: false);
            var reviewData = new ReviewTasksData(result, projectComponents, reviewTasksEvent);

            AutopilotController.AddControl<IReviewTasksControl>(reviewData);
            reviewData.WaitForCompletion();

            AutopilotController.DeleteLastResponse();

            if (reviewData.IsCanceled || IsCanceled)
            {
                // Only a cancel from the review control sends the cancellation-completed notice. A
                // workflow-level cancel returns null quietly.
                if (reviewData.IsCanceled)
                    AutopilotController.NotifyCancellationCompleted(false);
                return null;
            }

            var editedTasks = reviewData.AcceptedTasks!;
            // Copies user-edited names onto the original tasks before the comparison. A returned
            // list therefore carries the new names even when only names changed.
            UpdateTaskComponentNames(result.Tasks, editedTasks);

            // If nothing was edited, the list is final
            if (!TasksWereEdited(result.Tasks, editedTasks))
                return result;

            // Ask the generator to revise the plan with the edits as ground truth
            IEnumerable<ComponentTask>? revisedTasks;
            try
            {
                AutopilotController.ShowIndicator("Reviewing changes");
                // Components are read again so the revision sees the project as it is now, not as
                // it was at the start.
                projectComponents = mAutopilotEnabledComponentService.GetAutopilotEnabledComponents();
                var generator = DIProvider.GetInstance<IAutomateTaskGenerator>();
                revisedTasks = generator.GetRevisedTasks(
                    result.Tasks.ToList(),
                    result.GoalSummary,
                    editedTasks,
                    projectComponents,
                    mCancellationTokenSource!.Token);
            }
            finally
            {
                AutopilotController.ClearIndicator();
            }

            if (revisedTasks == null || IsCanceled)
                return null;

            // Only Tasks is replaced. The goal summary and durable memory writes carry over, and
            // the next pass shows the revised list for review.
            result = new ComponentTaskResult { Tasks = revisedTasks, GoalSummary = result.GoalSummary, DurableMemoryWrites = result.DurableMemoryWrites };
        }
    }

    /// <summary>
    /// Only originals that have a component id are updated, each taking the name of the first
    /// edited task with the same id. For example, an original task with id X named Foo and an
    /// edited task with id X named Bar leave the original named Bar.
    /// </summary>
    private void UpdateTaskComponentNames(IEnumerable<ComponentTask> original, List<ComponentTask> edited)
    {
        foreach (var originalTask in original)
        {
            if (ComponentIdentity.IsNullOrEmpty(originalTask.ComponentId))
                continue;

            var editedTask = edited.FirstOrDefault(editedTask => editedTask.ComponentId == originalTask.ComponentId);
            if (editedTask != null)
                originalTask.ComponentName = editedTask.ComponentName;
        }
    }

    /// <summary>
    /// Lists are compared position by position, so a different count or a reordering counts as an
    /// edit.
    /// </summary>
    private bool TasksWereEdited(IEnumerable<ComponentTask> original, List<ComponentTask> edited)
    {
        var originalList = original.ToList();
        if (originalList.Count != edited.Count)
            return true;

        for (var i = 0; i < originalList.Count; i++)
        {
            if (IsTaskChanged(originalList[i], edited[i]))
                return true;
        }

        return false;
    }

    private bool IsTaskChanged(ComponentTask original, ComponentTask edited)
    {
        // The summary is compared case-sensitively and the component type by equality. Either
        // difference is an edit.
        if (!string.Equals(original.TaskSummary, edited.TaskSummary, StringComparison.Ordinal) ||
            original.ComponentType != edited.ComponentType)
            return true;

        var originalHasComponentId = !ComponentIdentity.IsNullOrEmpty(original.ComponentId);
        var editedHasComponentId = !ComponentIdentity.IsNullOrEmpty(edited.ComponentId);

        // When both tasks have an id, only the ids decide. Names are ignored here because they
        // were already synced from the edits.
        if (originalHasComponentId && editedHasComponentId)
            return original.ComponentId != edited.ComponentId;

        // A task switching between an existing component and a new one counts as an edit.
        if (originalHasComponentId != editedHasComponentId)
            return true;

        // Both new — compare names (case-sensitive since user may have corrected casing)
        return !string.Equals(original.ComponentName, edited.ComponentName, StringComparison.Ordinal);
    }
}
