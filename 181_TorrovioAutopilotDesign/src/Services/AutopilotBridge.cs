/*
 * Chooses which Autopilot window to show for an automation. When the service is disconnected or a
 * capability is running, the full Autopilot window is shown. Otherwise the automation's designer
 * is asked for its current selection. A non-read-only selection of at least one block opens a
 * context-action window next to the selection, listing the capabilities marked as context actions.
 * Any other selection falls back to the full window.
 */
namespace Torrovio.Autopilot.Design.Services;

using System.Drawing;
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Studio.Shared;
using global::RaltaRix.Automation.Design.Services;
using global::RaltaRix.Design;
using global::RaltaRix.Utils.Extensions;
using global::RaltaRix.Automation.Design;
using Torrovio.Studio.Exports;
using Torrovio.AI.Services;

[Service(typeof(IAutopilotBridge), ServiceType.Transient, SupportedContainers.Design | SupportedContainers.Studio)]
public class AutopilotBridge : IAutopilotBridge
{
    public AutopilotBridge(IAutopilotController autopilotController, 
        IAutopilotService autopilotService,
        ICapabilityExecutor capabilityExecutor,
        ICapabilityProfileService capabilityProfileService,
        IComponentDictionaryService componentDictionaryService,
        IContextActionWindowManagementService contextActionWindowManagementService,
        IAutopilotConnectionService autopilotConnectionService)
    {
        this.mAutopilotController = autopilotController;
        this.mAutopilotService = autopilotService;
        this.mCapabilityExecutor = capabilityExecutor;
        this.mCapabilityProfileService = capabilityProfileService;
        this.mComponentDictionaryService = componentDictionaryService;
        this.mContextActionWindowManagementService = contextActionWindowManagementService;
        this.mAutopilotConnectionService = autopilotConnectionService;
    }

    /// <summary>
    /// Throws ArgumentNullException for a null or empty identity. The component is resolved through
    /// the component dictionary, and the designer is taken from its site.
    /// </summary>
    public void ShowWindow(ComponentIdentity automationId)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        // Early return: if not connected or capability is running, show full Autopilot window
        if (!mAutopilotConnectionService.IsConnected || mCapabilityExecutor.ExecutionInProgress)
        {
            ShowAutopilotWindow();
            return;
        }

        var designComponent = this.mComponentDictionaryService.Get<IDesignComponent>(
            automationId, true);
        var designer = designComponent.Site.GetService<IAutomationDesigner>(true);
        var selectionInfo = designer.GetAutopilotSelectionInfo();

        if (IsContextSelection(selectionInfo))
        {
            ShowContextActionWindow(designer, selectionInfo);
        }
        else
        {
            ShowAutopilotWindow();
        }
    }

    /// <summary>
    /// Returns false for a missing selection, a read-only one or one with no selected blocks.
    /// </summary>
    private bool IsContextSelection(AutopilotSelectionInfo selectionInfo)
    {
        return selectionInfo != null &&
               !selectionInfo.IsReadOnly &&
               selectionInfo.SelectedBlockCount > 0;
    }

    /// <summary>
    /// User input is enabled only when no capability is executing; the early-return path in
    /// ShowWindow can reach here while an execution is in progress.
    /// </summary>
    private void ShowAutopilotWindow()
    {
        this.mAutopilotService.ShowWindow(true);
        
        if (!this.mCapabilityExecutor.ExecutionInProgress)
        {
            this.mAutopilotController.EnableUserInput();
        }
    }

    /// <summary>
    /// Each capability is labelled by its display name, or by its profile name when there is none.
    /// Profiles are sorted by that label, and duplicate labels are collapsed to the first profile
    /// in sort order. For example, two profiles both shown as "Explain" produce a single entry.
    /// </summary>
    private void ShowContextActionWindow(IAutomationDesigner designer, AutopilotSelectionInfo selectionInfo)
    {
        // Position dialog to the right of the selection rectangle
        var position = new Point(
            selectionInfo.ScreenPoint.X + 5,
            selectionInfo.ScreenPoint.Y);

        // Get capabilities with IsContextAction = true
        var contextActionCapabilities = this.mCapabilityProfileService.GetCapabilityProfiles()
            .Where(c => c.IsContextAction)
            .OrderBy(c => (c.DisplayName ?? this.mCapabilityProfileService.GetCapabilityProfileName(c)))
            .GroupBy(c => c.DisplayName ?? this.mCapabilityProfileService.GetCapabilityProfileName(c)).Select(g => g.First())
            .Select(c => new ContextActionCapabilityModel
            {
                CapabilityName = this.mCapabilityProfileService.GetCapabilityProfileName(c),
                DisplayName = c.DisplayName ?? this.mCapabilityProfileService.GetCapabilityProfileName(c)
            })
            .ToList();

        // Create context action model from selection info
        var contextActionModel = new ContextActionModel
        {
            AutomationId = designer.AutomationId,
            SelectedBlockPartIds = selectionInfo.SelectedBlockPartIds,
            SelectedBlocksCount = selectionInfo.SelectedBlockCount,
            ContextActionDialogPosition = position,
            Capabilities = contextActionCapabilities
        };

        // The callback given to the window service resets the designer's selection bounds to an
        // empty rectangle.
        this.mContextActionWindowManagementService.ShowWindow(
            contextActionModel, () =>
            {
                designer.SetAutopilotSelectionBounds(RectangleF.Empty);
            });
    }

    // Private fields
    private readonly IAutopilotController mAutopilotController;
    private readonly IAutopilotService mAutopilotService;
    private readonly ICapabilityExecutor mCapabilityExecutor;
    private readonly ICapabilityProfileService mCapabilityProfileService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IContextActionWindowManagementService mContextActionWindowManagementService;
    private readonly IAutopilotConnectionService mAutopilotConnectionService;
}
