using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.Application;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Completes the steps the AI proposes for a task: an application step gets from the application model (the
/// hierarchy the AI was shown, by the step's ElementReferenceId or else its control name) what the hierarchy
/// sent to the AI left out (window handles, bounds, depth, its top-level container and container); a connector
/// task's steps get the connector's technology; best practices are those of the autopilot flow.
/// </summary>
[Service(typeof(IStepHelper), ServiceType.Singleton, SupportedContainers.Studio)]
public class StepHelper : IStepHelper
{
    private readonly IBestPracticesHelper mBestPracticesHelper;
    private readonly IComponentDictionaryService mComponentDictionary;

    public StepHelper(IBestPracticesHelper bestPracticesHelper, IComponentDictionaryService componentDictionary)
    {
        mBestPracticesHelper = bestPracticesHelper;
        mComponentDictionary = componentDictionary;
    }

    public IEnumerable<BaseAutomationStep> ApplyBestPractices(IEnumerable<BaseAutomationStep> steps)
        => mBestPracticesHelper.ApplyBestPractices(steps, BestPracticesMode.Autopilot);

    public void FixupWindowsApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel)
        => FixupApplicationSteps(steps, applicationModel, TechnologyType.Windows);

    public void FixupTextApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel)
        => FixupApplicationSteps(steps, applicationModel, TechnologyType.Text);

    public void FixupUwaApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel)
        => FixupApplicationSteps(steps, applicationModel, TechnologyType.Web);

    public void FixupConnectorSteps(IEnumerable<BaseAutomationStep> steps, ComponentTask task)
    {
        if (steps == null)
        {
            throw new ArgumentNullException(nameof(steps));
        }
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (task.ComponentType != ComponentTaskType.ExcelConnector || ComponentIdentity.IsNullOrEmpty(task.ComponentId)
            || mComponentDictionary.Get(task.ComponentId, false) is not IAutopilotHierarchyProviderComponent connector)
        {
            return;
        }

        foreach (BaseAutomationStep step in AllSteps(steps).Where(s => string.IsNullOrEmpty(s.ApplicationType)))
        {
            step.ApplicationType = connector.Technology;
        }
    }

    private static void FixupApplicationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel, TechnologyType technology)
    {
        if (steps == null)
        {
            throw new ArgumentNullException(nameof(steps));
        }
        if (applicationModel == null)
        {
            throw new ArgumentNullException(nameof(applicationModel));
        }

        foreach (BaseApplicationStep step in AllSteps(steps).OfType<BaseApplicationStep>())
        {
            step.Technology = technology;
            step.ApplicationType = technology.ToString();
            if (string.IsNullOrEmpty(step.ApplicationName))
            {
                step.ApplicationName = applicationModel.ApplicationName;
            }

            ControlModel? control = step.ElementReferenceId > 0 ? Find(applicationModel, c => c.ElementReferenceId == step.ElementReferenceId) : null;
            control ??= string.IsNullOrEmpty(step.ControlName) ? null
                : Find(applicationModel, c => string.Equals(c.ControlId, step.ControlName, StringComparison.OrdinalIgnoreCase));
            if (control == null)
            {
                continue;
            }

            int topLevelReferenceId = control.GetMetadataValue<int>(MetadataConsts.TOP_LEVEL_REFERENCE_ID);
            ControlModel topLevel = (topLevelReferenceId > 0 ? Find(applicationModel, c => c.ElementReferenceId == topLevelReferenceId) : null)
                ?? applicationModel.TopLevelContainers.FirstOrDefault(t => Find(t, c => c == control) != null)
                ?? control;

            step.ElementReferenceId = control.ElementReferenceId;
            if (!string.IsNullOrEmpty(control.ControlId))
            {
                step.ControlName = control.ControlId;
            }
            if (string.IsNullOrEmpty(step.ControlType))
            {
                step.ControlType = control.ControlType;
            }
            step.Id = Convert.ToString(control.GetMetadataValue(MetadataConsts.ID)) is { Length: > 0 } id ? id : step.Id;
            step.Depth = control.GetMetadataValue<int>(MetadataConsts.DEPTH);
            step.GlobalBoundingRectangle = step.ApplicationBoundingRectangle = control.GetMetadataValue<Rectangle>(MetadataConsts.BOUNDING_RECTANGLE);
            step.WindowHandle = control.GetMetadataValue<IntPtr>(MetadataConsts.WINDOW_HANDLE);
            if (step.WindowHandle == IntPtr.Zero && technology == TechnologyType.Web)
            {
                step.WindowHandle = topLevel.GetMetadataValue<IntPtr>(MetadataConsts.WINDOW_HANDLE); // a page's elements have the browser's window
            }
            if (technology == TechnologyType.Text)
            {
                step.Position = control.GetMetadataValue<int>("Position");
                step.Length = control.GetMetadataValue<int>("Length");
            }

            step.TopLevelContainerName = topLevel.ControlId;
            step.TopLevelContainerControlType = topLevel.ControlType;
            step.TopLevelContainerWindowHandle = topLevel.GetMetadataValue<IntPtr>(MetadataConsts.WINDOW_HANDLE);

            string? containerName = Convert.ToString(control.GetMetadataValue(MetadataConsts.CONTAINER_NAME));
            if (!string.IsNullOrEmpty(containerName))
            {
                step.ContainerName = containerName;
            }
            if (string.IsNullOrEmpty(step.ContainerName))
            {
                step.ContainerName = topLevel.ControlId;
            }
            ControlModel container = Find(applicationModel, c => string.Equals(c.ControlId, step.ContainerName, StringComparison.OrdinalIgnoreCase)) ?? topLevel;
            step.ContainerWindowHandle = container.GetMetadataValue<IntPtr>(MetadataConsts.WINDOW_HANDLE);
            step.ContainerBoundingRectangle = container.GetMetadataValue<Rectangle>(MetadataConsts.BOUNDING_RECTANGLE);
            step.ContainerDepth = container.GetMetadataValue<int>(MetadataConsts.DEPTH);
        }
    }

    private static IEnumerable<BaseAutomationStep> AllSteps(IEnumerable<BaseAutomationStep> steps)
    {
        foreach (BaseAutomationStep step in steps.Where(s => s != null))
        {
            yield return step;
            if (step is INestedStep nestedStep)
            {
                foreach (BaseAutomationStep nested in AllSteps(nestedStep.GetAllNestedSteps()))
                {
                    yield return nested;
                }
            }
        }
    }

    private static ControlModel? Find(IApplicationControlModel model, Func<ControlModel, bool> match)
    {
        if (model is ControlModel control && match(control))
        {
            return control;
        }

        return (model.GetChildren() ?? new List<ControlModel>()).Select(child => Find(child, match)).FirstOrDefault(found => found != null);
    }
}
