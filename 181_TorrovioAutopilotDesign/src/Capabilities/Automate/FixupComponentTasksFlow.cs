/*
 * Applies an accepted task list by making sure every project item it names exists and is
 * configured. Tasks are walked in order. A new item is created through the Excel connector or
 * application capability, while automations use the global container. Every task sharing that name
 * is then rewritten in place with the real component and designer ids. For existing items, the
 * designer is opened on the UI thread. The user is prompted, by file browse or text input, for
 * each property the component reports invalid, repeating until none remain. Any failure or
 * cancellation stops processing, and Success reports false.
 */
using System.ComponentModel;
using Torrovio.Autopilot.Design.Capabilities.AddApplication;
using Torrovio.Autopilot.Design.Capabilities.AddExcelConnector;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

[Service(typeof(IFixupComponentTasksFlow), ServiceType.Torrovio, SupportedContainers.Shell)]
public class FixupComponentTasksFlow : BaseWorkflow, IFixupComponentTasksFlow
{
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IGlobalContainerHelper mGlobalContainerHelper;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly ILogger mLogger;

    public FixupComponentTasksFlow(
        IDIProvider diProvider,
        IComponentDictionaryService componentDictionary,
        IDesignerIndexService designerIndexService,
        IGlobalContainerHelper globalContainerHelper,
        IUIThreadInvoker uiThreadInvoker,
        ILogger logger) : base(diProvider)
    {
        mComponentDictionary = componentDictionary;
        mDesignerIndexService = designerIndexService;
        mGlobalContainerHelper = globalContainerHelper;
        mUIThreadInvoker = uiThreadInvoker;
        mLogger = logger;
    }

    /// <summary>
    /// False when any creation, lookup or property fix failed or was canceled.
    /// </summary>
    public bool Success { get; private set; }

    public override void Execute(params object[] inputs)
    {
        if (inputs == null)
            throw new ArgumentNullException(nameof(inputs));
        if (inputs.Length != 1)
            throw new ArgumentOutOfRangeException(nameof(inputs), "Expected exactly one input (task list).");

        // The tasks are changed in place, so the caller's list holds the real ids afterwards. Any
        // input other than a List of ComponentTask throws on this cast.
        var acceptedTasks = (List<ComponentTask>)inputs[0];

        AutopilotController.ShowIndicator("Configuring project items");
        try
        {
            Success = ProcessComponents(acceptedTasks);
        }
        finally
        {
            AutopilotController.ClearIndicator();
        }
    }

    private bool ProcessComponents(List<ComponentTask> acceptedTasks)
    {
        // The rename loop below also rewrites the current task, so the id recorded here for a new
        // item is the created one. For example, two tasks for a new item named Sales create it
        // once, and the second task is then skipped as already processed.
        var processed = new HashSet<ComponentIdentity>();

        foreach (var task in acceptedTasks)
        {
            if (processed.Contains(task.ComponentId))
                continue;

            if (task.IsNewComponent)
            {
                var createdId = CreateProjectItem(task);
                // Cancellation is checked before the empty-id check, so a canceled creation also
                // returns false.
                if (IsCanceled)
                    return false;

                // An empty id means no item was created, and every later task stops.
                if (ComponentIdentity.IsNullOrEmpty(createdId))
                    return false;

                // Update all in-memory tasks sharing this name so later steps have real IDs
                foreach (var t in acceptedTasks)
                {
                    // Names match case-insensitively, so Sales and sales are treated as the same
                    // new item.
                    if (!string.Equals(t.ComponentName, task.ComponentName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    t.ComponentId = createdId;
                    t.IsNewComponent = false;

                    // The current task's type decides the designer for every matching task.
                    // Connectors and automations live in the global container's designer, while an
                    // application uses its own id.
                    t.DesignerId = task.ComponentType == ComponentTaskType.ExcelConnector ||
                                   task.ComponentType == ComponentTaskType.Automation
                        ? mGlobalContainerHelper.GetGlobalContainerId(throwOnError: true)
                        : createdId;
                }
            }
            else
            {
                // The designer is opened on the UI thread before its properties are checked and
                // saved.
                mUIThreadInvoker.Invoke(() => mDesignerIndexService.OpenDesigner(task.DesignerId.ToString(), false));
                if (!FixInvalidProperties(task))
                    return false;
            }

            processed.Add(task.ComponentId);
        }

        return true;
    }

    private ComponentIdentity CreateProjectItem(ComponentTask task)
    {
        if (task.ComponentType == ComponentTaskType.Automation)
        {
            mLogger.LogDebug<FixupComponentTasksFlow>(
                StudioLoggerConsts.AUTOPILOT,
                $"Automation task '{task.ComponentName}' requires no project item; using global container.");
            // Automations create nothing. They return the global container id, which the caller
            // then treats as created.
            return mGlobalContainerHelper.GetGlobalContainerId(throwOnError: true);
        }

        if (task.ComponentType == ComponentTaskType.ExcelConnector)
        {
            var capability = ExecuteCapability<IAddExcelConnectorCapability>(
                c => { c.ConnectorName = task.ComponentName; });
            return capability.CreatedConnectorId;
        }

        // Any type other than Automation or ExcelConnector is created as an application. A failed
        // capability can yield an empty id, which the caller rejects.
        var appCapability = ExecuteCapability<IAddApplicationCapability>(
            c => { c.ApplicationName = task.ComponentName; });
        return appCapability.CreatedAdapterId;
    }

    private bool FixInvalidProperties(ComponentTask task)
    {
        if (task.ComponentType == ComponentTaskType.Automation)
            return true;

        // A component id that is not found in the dictionary fails the whole run.
        if (!mComponentDictionary.TryGet(task.ComponentId, out IComponent? component))
            return false;

        // A running component has prior configurations saved and should not be
        // checked for invalid properties — skip the check entirely
        if (component is IDesignComponent { IsRunning: true })
            return true;

        if (component is not IRequiredPropertyProvider provider)
            return true;

        var invalidProperties = provider.GetInvalidProperties();
        // Each pass tries to fix every reported property, then asks again. The loop ends only when
        // none are reported, or when a fix fails or is canceled.
        while (invalidProperties.Any())
        {
            foreach (var info in invalidProperties)
            {
                if (!TryFixInvalidProperty(task, info))
                    return false;

                if (IsCanceled)
                    return false;
            }

            // Re-query — setting one property may reveal others that are now invalid
            invalidProperties = provider.GetInvalidProperties();
        }

        return true;
    }

    private bool TryFixInvalidProperty(ComponentTask task, InvalidPropertyInfo info)
    {
        // The prompt is a format string whose placeholder {0} receives the component name.
        var prompt = string.Format(info.Prompt, task.ComponentName);
        string? value;

        if (info.InputType == RequiredPropertyInputType.FileBrowse)
        {
            var result = ExecuteWorkflow<IBrowseFileWorkflow>(prompt, info.FileFilter);
            value = result.SelectedFilePath;
        }
        else
        {
            value = AutopilotController.GetUserInput(prompt);
        }

        // A blank answer or a cancel aborts the whole flow, not just this property.
        if (IsCanceled || string.IsNullOrWhiteSpace(value))
            return false;

        // The property is set on the UI thread, then the designer is saved, so each fix is
        // persisted at once.
        mUIThreadInvoker.Invoke(() => info.UpdateProperty(value));
        mDesignerIndexService.SaveDesigner(task.DesignerId.ToString());

        // A custom message gets the component name as {0} and the entered value as {1}. Otherwise
        // a default sentence is used.
        var responseMessage = info.ResponseMessage != null
            ? string.Format(info.ResponseMessage, task.ComponentName, value)
            : $"Added '{task.ComponentName}' and configured the required property to '{value}'.";
        AutopilotController.AddResponse(responseMessage);

        return true;
    }
}
