/*
 * Helps autopilot find and create UI elements inside a running adapter. GetCandidateElements
 * serializes the adapter's current application model into a prompt along with the user's text. It
 * then maps the element reference ids the prompt engine returns back onto controls in that same
 * model, normalizing their names and top-level containers. GetOrCreateControl takes one such
 * control model and, on the UI thread, asks the interrogation controller to find or create the
 * matching control, reporting its identity, name and whether it already existed. Both methods call
 * EnsureInterrogating before reading from the adapter.
 */
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.AI.Services;
using Torrovio.Design;
using Torrovio.AI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides interrogation helper methods for Autopilot adapters.
/// </summary>
[Service(typeof(IAutopilotInterrogationHelper), ServiceType.ScopeBound, SupportedContainers.RaltaRixDesigner | SupportedContainers.Studio)]
public class AutopilotInterrogationHelper : IAutopilotInterrogationHelper
{
    /// <summary>
    /// Injected services, assigned once in the constructor and only read afterwards.
    /// </summary>
    private readonly IGlobalInterrogationController interrogationController;
    private readonly IUIAutomationHierarchyService automationHierarchyService;
    private readonly ILogger logger;
    private readonly IUIThreadInvoker uiThreadInvoker;
    private readonly IComponentInfoService compInfoService;
    private readonly IAutopilotPromptEngine autopilotPromptEngine;
    private readonly IComponentDictionaryService componentDictionary;
    private readonly ISerializerService serializerService;
    private readonly INamingService namingService;
    private readonly IAutopilotLogicHelper autopilotLogicHelper;
    private readonly IPromptMapService promptMapService;

    public AutopilotInterrogationHelper(
        IGlobalInterrogationController interrogationController,
        IUIAutomationHierarchyService automationHierarchyService,
        ILogger logger,
        IUIThreadInvoker uiThreadInvoker,
        IComponentInfoService compInfoService,
        IAutopilotPromptEngine autopilotPromptEngine,
        IComponentDictionaryService componentDictionary,
        ISerializerService serializerService,
        INamingService namingService,
        IAutopilotLogicHelper autopilotLogicHelper, 
        IPromptMapService promptMapService)
    {
        this.interrogationController = interrogationController;
        this.automationHierarchyService = automationHierarchyService;
        this.logger = logger;
        this.uiThreadInvoker = uiThreadInvoker;
        this.compInfoService = compInfoService;
        this.autopilotPromptEngine = autopilotPromptEngine;
        this.componentDictionary = componentDictionary;
        this.serializerService = serializerService;
        this.namingService = namingService;
        this.autopilotLogicHelper = autopilotLogicHelper;
        this.promptMapService = promptMapService;
    }

    /// <summary>
    /// Gets candidate elements from the adapter's application model based on user input.
    /// </summary>
    /// <param name="adapterId">The component identity of the adapter to inspect.</param>
    /// <param name="userInput">The user's requested action or element name.</param>
    /// <returns>List of candidate elements found in the application interface.</returns>
    /// <exception cref="ArgumentNullException">Thrown when adapterId is null or empty, or when userInput is null or empty.</exception>
    public IEnumerable<CandidateElementModel>? GetCandidateElements(ComponentIdentity adapterId, string userInput)
    {
        // userInput is checked before adapterId, so when both are missing the exception names
        // userInput.
        if (string.IsNullOrEmpty(userInput))
        {
            throw new ArgumentNullException(nameof(userInput));
        }

        if (ComponentIdentity.IsNullOrEmpty(adapterId))
        {
            throw new ArgumentNullException(nameof(adapterId));
        }

        // Interrogation is started with true as the second argument. The design component it
        // returns must be an IAutopilotAdapter, otherwise an ApplicationException is thrown.
        this.interrogationController.EnsureInterrogating(adapterId, true, out var designComponent);

        if (designComponent is not IAutopilotAdapter autopilotAdapter)
        {
            throw new ApplicationException("Design component is not an Autopilot adapter");
        }

        var serializedApplicationModel = "";

        // Zero wait times and no stop time take the model as it is now. The same appModel instance
        // is later searched for the ids the prompt returns, so those ids refer to this snapshot.
        var appModel = autopilotAdapter.AutopilotInfoProvider.GetApplicationModel(0, 0, null);

        serializedApplicationModel = this.serializerService.Serialize(appModel, [new ApplicationModelJsonConverter()]);

        // Classifier files for the CandidateElements prompt are looked up by the model's
        // technology.
        var filesToUse = this.promptMapService.GetClassifierFilesByAppType("CandidateElements", appModel?.Technology).ToArray();

        // Prepare the prompt with the application model
        var candidateElementsPrompt = new PromptData()
        {
            UseLocalPrompts = true,
            Area = "Autopilot",
            PromptKey = "CandidateElements",
            ClassifierFiles = filesToUse,
            Placeholders = new Dictionary<string, string>
            {
                { "uiaElementHierarchy", serializedApplicationModel },
                { "element", userInput }
            }
        };

        // Execute the prompt
        var isTextApp = appModel.Technology == "Text";
        // Text applications are read as TextCandidateElementsResponse and gathered into a
        // CandidateElementsResponse so both paths share the loop below. A null response from
        // either path returns null rather than an empty list.
        CandidateElementsResponse? response;
        if (isTextApp)
        {
            var textResponse = this.autopilotPromptEngine.ExecutePrompt<TextCandidateElementsResponse>(candidateElementsPrompt);
            if (textResponse == null)
            {
                return null;
            }
            response = new CandidateElementsResponse
            {
                Candidates = [.. textResponse.Candidates]
            };
        }
        else
        {
            response = this.autopilotPromptEngine.ExecutePrompt<CandidateElementsResponse>(candidateElementsPrompt);
            if (response == null)
            {
                return null;
            }
        }

        var resolvedCandidates = new List<CandidateElementModel>();

        // Candidates whose reference id is not found in the model are logged and dropped, so the
        // result can be shorter than the prompt's list, or empty.
        foreach (var candidate in response.Candidates)
        {
            var elementControl = this.automationHierarchyService.GetElementById(appModel, candidate.ElementReferenceId);

            if (elementControl == null)
            {
                this.logger.LogWarning<AutopilotInterrogationHelper>(StudioLoggerConsts.AUTOPILOT, $"Unable to find element with id: {candidate.ElementReferenceId}");
                continue;
            }

            candidate.AdapterId = adapterId;
            candidate.ControlModel = elementControl as ControlModel;

            // Non-blank control ids are normalized with CreateName.
            if (!string.IsNullOrWhiteSpace(candidate.ControlModel!.ControlId))
            {
                candidate.ControlModel.ControlId = this.namingService.CreateName(candidate.ControlModel.ControlId);
            }

            // For text applications the id is replaced by a name built from the prompt's
            // ElementName, and text candidates also record their container name in the metadata.
            if (isTextApp)
            {
                candidate.ControlModel.ControlId = this.namingService.CreateName(candidate.ElementName);

                if (candidate is TextCandidateElementModel textCandidate)
                {
                    var containerName = textCandidate.ElementContainerName;
                    candidate.ControlModel.Metadata["ContainerName"] = containerName;
                }
            }

            // The Name tag becomes the normalized existing name, or falls back to ControlId when
            // that result is blank, the same rule the hierarchy provider applies to whole models.
            var controlModelName = this.namingService.CreateName(candidate.ControlModel!.GetMetadataValue<string>("Name"));
            if (!string.IsNullOrWhiteSpace(controlModelName))
            {
                candidate.ControlModel.Metadata["Name"] = controlModelName;
            }
            else if (!string.IsNullOrWhiteSpace(candidate.ControlModel.ControlId))
            {
                candidate.ControlModel.Metadata["Name"] = candidate.ControlModel.ControlId;
            }

            // A TopLevelReferenceId of 0, or one not found in the model, makes the control its own
            // top-level container.
            var topLevelRef = candidate.ControlModel.GetMetadataValue<int>("TopLevelReferenceId");

            var topLevelContainer = topLevelRef != 0 ? this.automationHierarchyService.GetElementById(appModel, topLevelRef) : null;

            if (topLevelContainer == null)
            {
                candidate.TopLevelContainer = candidate.ControlModel;
            }
            else
            {
                candidate.TopLevelContainer = topLevelContainer!;
            }

            // Each candidate is passed with the model and design component to the logic helper
            // before it is added to the result.
            this.autopilotLogicHelper.FixupCandidateElementModel(candidate, appModel, designComponent);

            resolvedCandidates.Add(candidate);
        }

        // Return the candidates
        return resolvedCandidates;
    }

    /// <summary>
    /// Ensures a window control exists for the supplied automation element.
    /// </summary>
    /// <param name="adapterId">The component identity of the adapter to inspect.</param>
    /// <param name="element">The control model for the element to interrogate.</param>
    /// <param name="result">An output object containing the created or existing control and whether it already existed.</param>
    /// <returns><c>true</c> when the control already exists or was created successfully; otherwise, <c>false</c>.</returns>
    public bool GetOrCreateControl(ComponentIdentity adapterId, ControlModel element, out CreateControlResult? result)
    {
        // Both arguments are required, and interrogation is started before the element's metadata
        // is read.
        if (ComponentIdentity.IsNullOrEmpty(adapterId))
        {
            throw new ArgumentNullException(nameof(adapterId));
        }

        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        this.interrogationController.EnsureInterrogating(adapterId, true, out var designComponent);

        var boundingRect = element.GetMetadataValue<System.Drawing.Rectangle>("BoundingRectangle");

        // Pick a point just inside the top-left corner of the bounding rectangle
        var centerX = Convert.ToInt32(boundingRect.X);
        var centerY = Convert.ToInt32(boundingRect.Y);
        // With a bounding rectangle at X 100, Y 40 the interrogation point is (102, 42); width and
        // height are not used.
        var interrogationPoint = new System.Drawing.Point(centerX + 2, centerY + 2);

        // Retrieve the adapter instance from the component dictionary
        var adapter = this.componentDictionary.GetDesignComponent(adapterId, true) as IAutopilotAdapter;

        // When the design component is not an IAutopilotAdapter, the top window handle is
        // IntPtr.Zero and the container name stays empty, but the create call is still attempted.
        var mainHwnd = adapter?.TopWindowHandle ?? IntPtr.Zero;

        var success = false;
        ComponentIdentity? compId = null;
        var newlyCreated = false;
        string containerName = "";
        if (adapter != null)
        {
            containerName = adapter!.AutopilotInfoProvider.GetControlContainerName(element);
        }

        // The controller call runs on the UI thread; success, compId and newlyCreated are written
        // inside the lambda and read only after Invoke returns.
        this.uiThreadInvoker.Invoke(() =>
        {
            // Every element detail comes from the control model: the window handle, id, position
            // and length from its metadata, and its ControlId as the control name.
            var args = new CreateControlArgs
            {
                AdapterId = adapterId.ToString(),
                ControlHwnd = element.GetMetadataValue<IntPtr>("WindowHandle"),
                Point = interrogationPoint,
                TopLevelHwnd = mainHwnd,
                ContainerName = containerName,
                ControlName = element.ControlId,
                Id = element.GetMetadataValue<string>("Id")!,
                Position = element.GetMetadataValue<int>("Position"),
                Length = element.GetMetadataValue<int>("Length")
            };

            success = this.interrogationController.TryGetOrCreateControl(args, out compId, out newlyCreated);
        });

        // On failure the out result is null and false is returned, with no exception raised.
        if (!success)
        {
            result = null;
            return false;
        }

        // The name is looked up through the component info service rather than taken from the
        // element, and AlreadyExisted is the inverse of the controller's newlyCreated flag.
        result = new CreateControlResult
        {
            Id = compId!,
            ControlName = this.compInfoService.GetName(compId!),
            AlreadyExisted = !newlyCreated
        };
        return true;
    }
}
