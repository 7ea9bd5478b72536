/*
 * Builds a ComponentHierarchyResult describing the element structure of the component an autopilot
 * task targets, choosing a path by task type and component kind. Automation tasks return only the
 * name and id. ExcelConnector tasks ask the component itself for a hierarchy string. Running
 * adapters supply a live application model, which is renamed and normalized in place, then
 * serialized into the result together with method and interrogated-control JSON. Normalization
 * walks every control once, sharing one counter so controls whose id equals the component name get
 * distinct numbered ids.
 */
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;
using DataModel = Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides the <see cref="ComponentHierarchyResult"/> for an Autopilot task's target component.
/// This is a per-task concept: automation components typically have no hierarchy (durable memory is
/// used instead), while adapters and connectors expose a hierarchy for element selection.
/// </summary>
[Service(typeof(IAutopilotHierarchyProvider), ServiceType.ScopeBound, SupportedContainers.RaltaRixDesigner | SupportedContainers.Studio)]
public class AutopilotHierarchyProvider(
    IComponentInfoService componentInfoService,
    IComponentDictionaryService componentDictionary,
    IAutopilotConfigurationService autopilotConfigurationService,
    IAutomationAIHelper automationAIHelper,
    ISerializerService serializerService,
    INamingService namingService,
    ILogger logger) : IAutopilotHierarchyProvider
{
    /// <inheritdoc/>
    public ComponentHierarchyResult GetComponentHierarchy(ComponentTask task, DateTime? testExecutionStopTime)
    {
        // A null task, or one with a null or empty ComponentId, is rejected before any service is
        // called.
        if (task is null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        var componentId = task.ComponentId;
        if (ComponentIdentity.IsNullOrEmpty(componentId))
        {
            throw new ArgumentException("Task has no ComponentId.", nameof(task));
        }

        // The result always carries the name and id, even on branches that add no hierarchy.
        var componentName = componentInfoService.GetRaslName(componentId);
        var result = new ComponentHierarchyResult
        {
            ComponentName = componentName,
            ComponentId = componentId.ToString(),
        };

        // Automation tasks return before the component kind is looked up.
        if (task.ComponentType == ComponentTaskType.Automation)
        {
            logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Automation task '{componentName}' requires no hierarchy; relying on durable memory.");
            return result;
        }

        // The connector test uses the task's declared type, while the adapter test asks the
        // component info service about the component itself, so the connector branch wins if both
        // would match.
        if (task.ComponentType == ComponentTaskType.ExcelConnector)
        {
            logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Hierarchy path: Connector for component '{componentName}' ({componentId}).");
            this.PopulateExcelHierarchy(result, componentId);
        }
        else if (componentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
        {
            logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Hierarchy path: Adapter for component '{componentName}' ({componentId}).");
            this.PopulateAdapterHierarchy(result, componentId, componentName, testExecutionStopTime);
        }
        else
        {
            logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Hierarchy path: no hierarchy provider for component '{componentName}' ({componentId}), TaskType={task.ComponentType}.");
        }

        logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Hierarchy result: ComponentName='{result.ComponentName}', Technology='{result.Technology}', HasHierarchyJson={result.HierarchyJson != null}, HasApplicationModel={result.ApplicationModel != null}.");
        return result;
    }

    private void PopulateAdapterHierarchy(ComponentHierarchyResult result, ComponentIdentity componentId, string componentName, DateTime? testExecutionStopTime)
    {
        // A design component that is not running, or is not an IAutopilotAdapter, leaves the
        // result with only name and id and raises no error.
        var designComponent = componentDictionary.GetDesignComponent(componentId, true);
        if (!designComponent.IsRunning || designComponent is not IAutopilotAdapter adapter)
        {
            return;
        }
        logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, "Fetching hierarchy for: " + componentName + ".");
        // The page transition waits come from configuration, and the optional stop time is passed
        // through unchanged.
        var applicationModel = adapter.AutopilotInfoProvider.GetApplicationModel(autopilotConfigurationService.PageTransitionEventWait, autopilotConfigurationService.PageTransitionMaxWait, testExecutionStopTime);
        // The model is renamed and normalized in place before it is serialized, so the JSON and
        // the ApplicationModel reference both carry the rewritten ids and Name tags.
        applicationModel.ApplicationName = componentName;
        this.ProcessApplicationModel(componentName, applicationModel);
        result.ApplicationModel = applicationModel;
        result.HierarchyJson = serializerService.Serialize(applicationModel, [new DataModel.ApplicationModelJsonConverter()]);
        result.MethodJson = automationAIHelper.GetDesignComponentMethodJson(componentId);
        result.InterrogatedHierarchyJson = automationAIHelper.GetDesignComponentMatchedControlsHierarchyJson(componentId);
        result.Technology = applicationModel.Technology;
    }

    private void PopulateExcelHierarchy(ComponentHierarchyResult result, ComponentIdentity componentId)
    {
        // A connector missing from the dictionary is logged as a warning, and the result is
        // returned unchanged rather than throwing.
        var component = componentDictionary.Get(componentId, false);
        if (component is null)
        {
            logger.LogWarning<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Connector '{result.ComponentName}' ({componentId}) not found in component dictionary.");
            return;
        }

        // Prefer the site name when one is set
        if (!string.IsNullOrWhiteSpace(component.Site?.Name))
        {
            result.ComponentName = component.Site.Name;
        }
        // Only components implementing IAutopilotHierarchyProviderComponent supply a Technology
        // and a hierarchy string; others are logged and left without either.
        if (component is IAutopilotHierarchyProviderComponent hierarchyComponent)
        {
            result.Technology = hierarchyComponent.Technology;
            logger.LogDebug<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Building hierarchy for connector '{result.ComponentName}', Technology='{hierarchyComponent.Technology}'.");
            result.HierarchyJson = hierarchyComponent.GetHierarchy();
        }
        else
        {
            logger.LogWarning<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, $"Connector '{result.ComponentName}' does not implement {nameof(IAutopilotHierarchyProviderComponent)}. No hierarchy available.");
        }
    }

    /// <summary>
    /// Skips a blank component name or a null model. Any exception during the walk is logged as a
    /// warning, which can leave the model only partly processed without failing the request.
    /// </summary>
    private void ProcessApplicationModel(string componentName, ApplicationModel applicationModel)
    {
        if (string.IsNullOrWhiteSpace(componentName) || applicationModel is null)
        {
            return;
        }

        try
        {
            // Create a counter for generating unique control IDs
            int counter = 1;

            // Process all control models in the application model recursively
            foreach (ControlModel controlModel in applicationModel.TopLevelContainers)
            {
                // The counter is passed by ref, so numbering continues across all top-level
                // containers instead of restarting for each one.
                this.ProcessControlModelRecursively(controlModel, componentName, ref counter);
            }
        }
        catch (Exception ex)
        {
            // Log the error but don't fail the entire operation
            logger.LogWarning<AutopilotHierarchyProvider>(StudioLoggerConsts.AUTOPILOT, ex, $"Error processing application model for: {componentName}");
        }
    }

    private void ProcessControlModelRecursively(ControlModel controlModel, string componentName, ref int counter)
    {
        if (controlModel is null)
        {
            return;
        }

        // A control whose id equals the component name, ignoring case, takes the current counter;
        // with component "Calc" and two such controls the ids become "Calc1" and "Calc2".
        if (!string.IsNullOrWhiteSpace(controlModel.ControlId) && string.Equals(controlModel.ControlId, componentName, StringComparison.OrdinalIgnoreCase))
        {
            controlModel.ControlId = $"{componentName}{counter}";
            counter++;
        }

        if (!string.IsNullOrWhiteSpace(controlModel.ControlId))
        {
            // Every non-blank id goes through CreateName, including ids that were just numbered.
            controlModel.ControlId = namingService.CreateName(controlModel.ControlId);
        }

        // Add or update the "Name" metadata tag
        if (controlModel.Metadata is not null)
        {
            // Check if the Metadata already has a Name element
            var existingName = controlModel.GetMetadataValue<string>("Name");

            // An existing Name tag is normalized with CreateName, and the ControlId is copied in
            // only when the tag is blank. Controls with null Metadata get no Name tag at all.
            if (!string.IsNullOrWhiteSpace(existingName))
            {
                controlModel.Metadata["Name"] = namingService.CreateName(existingName);
            }
            else if (!string.IsNullOrWhiteSpace(controlModel.ControlId))
            {
                // Add a new Name tag with the ControlId
                controlModel.Metadata["Name"] = controlModel.ControlId;
            }
        }

        // Recursively process all child controls
        if (controlModel.ChildControls is not null)
        {
            // Children are visited depth first after their parent is updated, all sharing the same
            // counter.
            foreach (ControlModel childControl in controlModel.ChildControls)
            {
                this.ProcessControlModelRecursively(childControl, componentName, ref counter);
            }
        }
    }
}
