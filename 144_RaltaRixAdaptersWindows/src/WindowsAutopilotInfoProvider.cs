/*
 * Builds an application model for a Windows adapter by walking its tree of targets.
 * GetApplicationModel first waits for the adapter to become interactable, then takes the adapter's
 * top-level targets, filters them through ShouldBuildControlModel and passes each one that remains
 * to BuildControlModel. BuildControlModel recursively turns a target and its child targets into
 * ControlModel nodes. One counter is passed by reference through the whole recursion, so every
 * node gets a unique ID in depth-first pre-order, and each descendant is tagged with the ID of the
 * top-level node it sits under. The control type config is loaded once from the configuration
 * service and then cached, the highlight and bounds members return fixed results, and lookup by ID
 * always throws.
 */
using Newtonsoft.Json;
using RaltaRix.Diagnostics;
using Torrovio.Shared;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Models.ControlTypes;
using System.Drawing;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// Implements the IAutopilotInfoProvider for the Windows adapter.
/// </summary>
public class WindowsAutopilotInfoProvider : IAutopilotInfoProvider
{
    #region fields

    /// <summary>
    /// Cache for GetControlTypeConfig. It stays null until the first call, and it is set back to
    /// null when loading fails, so a failed load is attempted again on the next call.
    /// </summary>
    private ITechnologyControlTypeConfig? mTechnologyControlTypeConfig = null;

    #endregion

    #region properties

    /// <summary>
    /// The window adapter this provider is attached to
    /// </summary>
    protected WindowsAdapter WindowsAdapter { get; set; }

    #endregion

    /// <summary>
    /// Create a new instance of the WindowsAutopilot provider.
    /// </summary>
    /// <param name="windowsAdapter">The adapter this provider is attached to.</param>
    public WindowsAutopilotInfoProvider(WindowsAdapter windowsAdapter)
    {
        // Rejecting null here lets every other member use WindowsAdapter without checking it.
        WindowsAdapter = windowsAdapter ?? throw new ArgumentNullException(nameof(windowsAdapter));
    }

    /// <summary>
    /// Gets the Application Model for the process. This provides a best effort inspection of the process controls.
    /// </summary>
    /// <param name="lastCompellingEventTimeout">The last compelling event timeout is the maximum amount of time in seconds to wait for a compelling event, after which a timeout response is returned</param>
    /// <param name="maxIdleTimeout">The max idle time is once all pending compelling events have been processed and additional compelling events are not received within this max idle timeout in seconds, the WaitForCompellingEvent API returns</param>
    /// <param name="lastAutomationEvent">Optionally includes a timestamp of the last automation event since the last call to GetApplicationModel to identify if the application model needs to be rebuilt..</param>
    /// <returns>The application model.</returns>
    public virtual ApplicationModel GetApplicationModel(
        int lastCompellingEventTimeout,
        int maxIdleTimeout,
        DateTime? lastAutomationEvent = null)
    {
        // check for interactability
        WindowsAdapter.AssureIsInteractable(lastCompellingEventTimeout, maxIdleTimeout);

        // The model's name comes from the adapter's FriendlyName, and its technology is always the
        // literal "Windows".
        ApplicationModel applicationModel = new()
        {
            ApplicationName = WindowsAdapter.FriendlyName,
            Technology = "Windows"
        };

        // Initialize element reference ID tracker
        var elementReferenceId = 0;

        // Process all top-level targets recursively
        IEnumerable<object> allTargets = WindowsAdapter.GetTargets(null)!.Cast<object>();
        // Top-level containers are added in the order the adapter returns its targets. Items that
        // do not implement ITarget are skipped without notice.
        foreach (object target in allTargets)
        {
            // Cast to ITarget to access properties and methods
            if (target is not ITarget interfaceTarget) continue;
            // A top-level target that fails the visibility filter is dropped together with its
            // whole subtree, because BuildControlModel is never called for it.
            if (!ShouldBuildControlModel(interfaceTarget, WindowsAdapter)) continue;

            // Use the ITarget interface
            var topLevelContainer = BuildControlModel(interfaceTarget, null, ref elementReferenceId);
            // Passing null as the top-level control makes the newly built node act as the
            // top-level reference for its own descendants.
            applicationModel.TopLevelContainers.Add(topLevelContainer);
        }

        // Example: two visible windows, where the first has two visible children and the second
        // has none. The first tree gets IDs 1, 2 and 3, and the second window gets 4, because the
        // counter is shared across all top-level calls.
        return applicationModel;
    }

    /// <summary>
    /// Gets the target within the target model that is represented by the unique id in the URI
    /// </summary>
    /// <param name="uriString">An id returned by the GetControlTypes method.</param>
    /// <returns>ITargetBase</returns>
    public virtual ITargetBase GetTargetById(string uriString)
    {
        // Throws for every input. No target in this provider can be resolved from an ID.
        throw new UriForNativeControlException($"ID {uriString} cannot be found on non-virtual targets");
    }

    /// <summary>
    /// Indicates whether automation should wait for the application to become visible before continuing with the automation.
    /// </summary>
    /// <returns>True if there should be a halt and wait for the UI to appear.</returns>
    public virtual bool WaitForVisibility()
    {
        // Defers the decision entirely to the adapter.
        return WindowsAdapter.WaitForVisibility();
    }

    /// <summary>
    /// Gets the Windows technology control type configuration.
    /// </summary>
    /// <returns>The technology control type config for the application's windows.</returns>
    public virtual ITechnologyControlTypeConfig? GetControlTypeConfig()
    {
        // The service is queried only while nothing is cached, so a successful load happens once
        // for each provider instance.
        if (mTechnologyControlTypeConfig == null)
        {
            IConfigurationService configurationService =
                WindowsAdapter.Site.GetService<IConfigurationService>(true);

            // Load reports success through its return value. On false, the out value is ignored
            // and the cache is left null.
            mTechnologyControlTypeConfig = configurationService.Load<WindowsTechnologyControlTypeConfig>(out
                WindowsTechnologyControlTypeConfig winControlTypeConfig)
                ? winControlTypeConfig
                : null;
        }

        return mTechnologyControlTypeConfig;
    }

    /// <summary>
    /// Highlights a control element based on ID.
    /// </summary>
    /// <param name="idString">The element ID to highlight.</param>
    /// <param name="highlightJson">The JSON highlight definition (matching GetElementBounds result).</param>
    /// <returns>True if element was highlighted, false otherwise.</returns>
    public virtual bool TryHighlightElement(string idString, string highlightJson)
    {
        // Always reports that nothing was highlighted, whatever ID or JSON is given.
        return false;
    }

    /// <summary>
    /// Un-highlights an element using the element's id.
    /// </summary>
    /// <param name="idString">The element ID to un-highlight.</param>
    /// <returns>True if element was un-highlighted, false otherwise.</returns>
    public virtual bool TryUnHighlightElement(string idString)
    {
        // Always reports that nothing was un-highlighted.
        return false;
    }

    /// <summary>
    /// Gets candidate element metadata for analysis and debugging.
    /// </summary>
    /// <returns>A dictionary containing candidate element metadata.</returns>
    public virtual Dictionary<string, object>? GetCandidateElementMetadata()
    {
        // No metadata is available, so callers must handle a null result.
        return null;
    }

    /// <inheritdoc />
    public virtual string GetControlContainerName(ControlModel controlModel)
    {
        // Returns the same empty name for every control model.
        return "";
    }

    /// <summary>
    /// Obtains the bounding rectangle for a control
    /// </summary>
    /// <param name="uriString">Torrovio Robot identifier for an control's bounding rectangle</param>
    /// <param name="boundingRectangle">The bounding rectangle on screen</param>
    /// <returns>true if the control was found and the boundingRectangle was established.</returns>
    public bool GetControlBoundingRectangle(string uriString, out Rectangle boundingRectangle)
    {
        // The out parameter must be assigned before returning, so it is set to Rectangle.Empty.
        // The method then always reports that the control was not found.
        boundingRectangle = Rectangle.Empty;
        return false;
    }

    /// <summary>
    /// Add technology-specific metadata to the control model
    /// </summary>
    /// <param name="target">The target to inspect for metadata.</param>
    /// <param name="controlModel">The control model to to set metadata on.</param>
    protected virtual void AddMetadata(ITarget target, ControlModel controlModel)
    {
        // Only the control model is checked for null. The target is dereferenced on the next line
        // without a check.
        if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
        target.AddControlMetadata(controlModel);
    }

    /// <summary>
    /// Adds the 'TopLevelReference' metadata key value pair to the child control model.
    /// </summary>
    /// <param name="childControlModel">The control model to add the tlrc too.</param>
    /// <param name="topLevelControl">The top level control model.</param>
    protected virtual void AddTopLevelMetadata(ControlModel childControlModel, ControlModel topLevelControl)
    {
        // Uses indexer assignment, so an existing TopLevelReferenceId value is overwritten rather
        // than causing an exception.
        childControlModel.Metadata["TopLevelReferenceId"] = topLevelControl.ElementReferenceId;
    }

    /// <summary>
    /// Determine if a control model should be built for the target.
    /// </summary>
    /// <param name="target">The target we are checking.</param>
    /// <param name="targetProvider">The parent target provider.</param>
    /// <returns></returns>
    protected virtual bool ShouldBuildControlModel(ITarget target, ITargetProvider targetProvider)
    {
        // Targets without a window handle (zero) are always kept. Targets with a handle are kept
        // only while WindowHelper reports that window as visible.
        IntPtr handle = target.GetHandle();
        return handle == IntPtr.Zero || WindowHelper.IsVisible(handle);
    }

    /// <summary>
    /// Recursively builds the control model hierarchy from a target.
    /// </summary>
    /// <param name="target">The target to build the control model from.</param>
    /// <param name="topLevelControl">The parent control model (used for rectangle containment).</param>
    /// <param name="elementReferenceId">
    /// Reference to the current element reference ID tracker.
    /// This method owns the increment operation - it increments the counter before creating
    /// the control model and assigns the new value to the control's ElementReferenceId.
    /// Note: The increment happens when creating this control, not when recursing to children.
    /// </param>
    /// <returns>A control model representing the target and its children.</returns>
    protected virtual ControlModel BuildControlModel(
        ITarget target,
        ControlModel? topLevelControl,
        ref int elementReferenceId)
    {
        // Pre-increment means a counter at 0 gives this node ID 1 and leaves the counter at 1.
        // After the call returns, the counter holds the highest ID assigned anywhere in this
        // subtree.
        var controlModel = new ControlModel
        {
            ElementReferenceId = ++elementReferenceId,
            ControlId = target.Name,
            ControlType = target.NativeTypeName
        };

        // add any technology specific metadata before adding in any children
        AddMetadata(target, controlModel);

        // Use the current control as the top-level for children
        // (rectangle containment check ensures only children within this control's bounds are added)
        topLevelControl ??= controlModel;

        // Process children if this target is a provider
        if (target is ITargetProvider targetProvider)
        {
            // Only targets that are also ITargetProvider reach this point. Leaf targets return a
            // model with no children.
            var allChildren = targetProvider.GetTargets(null)!;
            foreach (object child in allChildren)
            {
                // Cast to ITarget to access properties and methods
                if (child is not ITarget childTarget) continue;
                // The same visibility filter applies at every depth, so a hidden child prunes its
                // entire branch.
                if (!ShouldBuildControlModel(childTarget, targetProvider)) continue;

                // Recursively build child control model
                // Pass the top-level control so descendants can be checked for rectangle containment
                var childModel = BuildControlModel(childTarget, topLevelControl, ref elementReferenceId);

                // Add the top-level reference metadata
                AddTopLevelMetadata(childModel, topLevelControl);

                // A child is appended only after its own subtree is complete, so ChildControls
                // keeps the provider's enumeration order.
                controlModel.ChildControls.Add(childModel);
            }
        }

        // Only descendants carry TopLevelReferenceId. The top-level node itself never gets the
        // key. Example: window 1 has child 2, which has grandchild 3. Both 2 and 3 get
        // TopLevelReferenceId 1, because the top-level model is passed unchanged through the
        // recursion.
        return controlModel;
    }

    /// <summary>
    /// Logs the application model hierarchy as JSON.
    /// </summary>
    /// <param name="applicationModel">The application model to log.</param>
    protected virtual void LogApplicationModelHierarchy(ApplicationModel? applicationModel)
    {
        // A null model produces no trace output.
        if (applicationModel == null)
            return;

        // Serializes the whole tree with indentation, so the output grows with the number of
        // controls.
        string modelJson = JsonConvert.SerializeObject(applicationModel, Formatting.Indented);
        // Written at verbose level under the WINDOWS category, with the adapter passed as the
        // trace source.
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS, WindowsAdapter, null,
            $"{nameof(WindowsAutopilotInfoProvider)}.{nameof(LogApplicationModelHierarchy)}: {modelJson}");
    }
}
