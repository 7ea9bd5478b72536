/*
 * Replaces a placeholder block in an automation designer with a real control found in the running
 * application. TryResolvePlaceholder reads the UI element JSON stored on the placeholder and waits
 * on a background task for the matching live element. It then switches to the UI thread to open
 * the adapter's designer and create the control through the interrogation controller. On success
 * it raises RecordingPlaceholderChanged with the new control id, then removes the placeholder from
 * the component dictionary and from its designer host. Every cross-thread step blocks the caller
 * until its work finishes, so the whole replacement runs synchronously.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Threading.Tasks;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Design.Services;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RASL.Design.Recording.Models;

namespace Torrovio.RASL.Design.Recording.Services
{
    [Service(typeof(IRecordingPlaceholderResolver), ServiceType.GLOBAL)]
    public class RecordingPlaceholderResolver : IRecordingPlaceholderResolver
    {
        /// <summary>
        /// Raised only after a control was created, carrying the host, placeholder and new control
        /// ids, and before the placeholder is removed.
        /// </summary>
        public event EventHandler<ConfirmReplacementEventArgs> RecordingPlaceholderChanged;

        private readonly IGlobalInterrogationController mGlobalInterrogationController;
        private readonly IElementLookupService mElementLookupService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly ISerializerService mSerializerService;
        private readonly ILogger mLogger;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IAutomationUIBridge mAutomationUIBridge;
        private readonly IPauseService mPauseService;
        private readonly ITaskRunner mTaskRunner;

        public RecordingPlaceholderResolver(
            IGlobalInterrogationController globalInterrogationController,
            IElementLookupService elementLookupService,
            IUIThreadInvoker uiThreadInvoker,
            IComponentDictionaryService componentDictionary,
            ISerializerService serializerService,
            ILogger logger,
            IDesignerIndexService designerIndexService,
            IAutomationUIBridge automationUIBridge,
            IPauseService pauseService,
            ITaskRunner taskRunner)
        {
            this.mGlobalInterrogationController = globalInterrogationController;
            this.mElementLookupService = elementLookupService;
            this.mUIThreadInvoker = uiThreadInvoker;
            this.mComponentDictionaryService = componentDictionary;
            this.mSerializerService = serializerService;
            this.mLogger = logger;
            this.mDesignerIndexService = designerIndexService ;
            this.mAutomationUIBridge = automationUIBridge;
            this.mPauseService = pauseService;
            this.mTaskRunner = taskRunner;
        }

        /// <summary>
        /// Returns true when the control was created, or when no placeholder exists under
        /// placeholderId, in which case newControlId stays empty. Returns false when no live
        /// element appears within FindLiveElement's wait or when control creation fails. Throws
        /// when any id or name is blank, or when the placeholder has no readable element JSON.
        /// </summary>
        public bool TryResolvePlaceholder(
            string connectableHostId, string adapterId, string placeholderId, 
            string controlName, out string newControlId)
        {
            if (String.IsNullOrWhiteSpace(connectableHostId))
                throw new ArgumentNullException(nameof(connectableHostId));
            if (String.IsNullOrWhiteSpace(adapterId))
                throw new ArgumentNullException(nameof(adapterId));
            if (String.IsNullOrWhiteSpace(placeholderId))
                throw new ArgumentNullException(nameof(placeholderId));
            if (String.IsNullOrWhiteSpace(controlName))
                throw new ArgumentNullException(nameof(controlName));
            
            newControlId = string.Empty;
            
            var placeHolderCompId = new ComponentIdentity(placeholderId);
            // A missing placeholder counts as already handled, so nothing is created and no event
            // is raised.
            if (!GetSerializedStoredElement(placeHolderCompId, controlName, out var placeHolder, out var storedElement))
                return true;

            if (!FindLiveElement(placeHolderCompId, storedElement, out UIElement liveElement, out IntPtr mainWindowHandle, out bool isWebApp))
            {
                return false;
            }

            ComponentIdentity newControlCompId = null;
            bool controlCreated = false;
            bool controlNewlyCreated = false;
            // The UI-thread work reports its outcome through this source, so the calling thread
            // can wait for it below.
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
            mUIThreadInvoker.Invoke(() =>
            {
                // The adapter is the parent of the connectable host. When a different designer is
                // active, the adapter's designer is opened and arranged first, with a 500 ms
                // pause, before the host is scrolled into view.
                var adapterComponentId = new ComponentIdentity(connectableHostId).ParentId;
                var currentDesigner = mDesignerIndexService.GetActiveDesigner();
                if (currentDesigner != null && currentDesigner.Id != adapterComponentId.ToString())
                {
                    mDesignerIndexService.OpenDesigner(adapterComponentId.ToString(), true);
                    mAutomationUIBridge.ArrangeBlocks(adapterComponentId);
                    mPauseService.Sleep(500);
                }
                var adapterComponent = mComponentDictionaryService.GetDesignComponent(adapterComponentId, true);
                // When no automation designer is available, scrolling is skipped.
                var autoDesigner = ((IComponent)adapterComponent).Site?.GetService<IAutomationDesigner>(false);
                autoDesigner?.ScrollToVisible(new ComponentIdentity(connectableHostId), true);

                var placeholderComponent = placeHolder as IPlaceholderComponent;
                if (placeholderComponent != null)
                    placeholderComponent.Site.Name = "Replacing-" + controlName; // Rename the placeholder component while it is being replaced.

                //try-catch to prevent modal dialog
                try
                {
                    if (isWebApp)
                    {
                        // Web controls are targeted five pixels inside the element's top-left
                        // corner, so an element at (100, 200) is hit at (105, 205). They also
                        // carry the recorded web element name and tag hierarchy.
                        Point p = new Point((int)(liveElement.Rect.X + 5), (int)(liveElement.Rect.Y + 5));
                        CreateControlArgs args = new CreateControlArgs
                        {
                            AdapterId = placeHolderCompId.ParentId.ToString(),
                            TopLevelHwnd = mainWindowHandle,
                            ControlHwnd = liveElement.Hwnd,
                            Point = p,
                            ControlName = controlName,
                            ContainerName = liveElement.AppName,
                            FromRecording = true,

                            ElementName = storedElement.AttachedWebElement.ElementName,
                            ElementTagHierarchy = storedElement.AttachedWebElement.ElementTagHierarchy
                        };
                        controlCreated = mGlobalInterrogationController.TryGetOrCreateControl(args, out newControlCompId, out controlNewlyCreated);
                    }
                    else
                    {
                        // Desktop controls use a two-pixel offset and an empty container name.
                        Point p = new Point((int)(liveElement.Rect.X + 2), (int)(liveElement.Rect.Y + 2));
                        CreateControlArgs args = new CreateControlArgs
                        {
                            AdapterId = placeHolderCompId.ParentId.ToString(),
                            TopLevelHwnd = mainWindowHandle,
                            ControlHwnd = liveElement.Hwnd,
                            Point = p,
                            ControlName = controlName,
                            ContainerName = string.Empty
                        };
                        controlCreated = mGlobalInterrogationController.TryGetOrCreateControl(args, out newControlCompId, out controlNewlyCreated);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged and treated as a failed creation, so the failure
                    // path below runs.
                    mLogger.LogError("PlaceholderReplacement",
                        $"Exception while creating control: {ex.Message}");
                    controlCreated = false;
                }
                if (!controlCreated)
                {
                    // On failure the source is completed with false, which releases the waiting
                    // thread and makes the method return false.
                    mLogger.LogError("PlaceholderReplacement",
                        $"Control creation failed. Placeholder: {placeholderId}, Control: {controlName}");
                    // Revert the placeholder rename since the replacement failed.
                    if (placeholderComponent != null)
                        placeholderComponent.Site.Name = controlName;
                    completionSource.SetResult(false);
                    return;
                }
                // Arranges the adapter designer again so the new block is laid out.
                mAutomationUIBridge.ArrangeBlocks(adapterComponentId);
                completionSource.SetResult(true);
            });
            // Blocks until the UI-thread delegate has set a result.
            completionSource.Task.Wait();
            // newControlCompId is null when creation failed, which gives an empty id.
            newControlId = newControlCompId?.ToString() ?? string.Empty;

            if (controlCreated)
            {
                RecordingPlaceholderChanged?.Invoke(this, 
                    new ConfirmReplacementEventArgs(connectableHostId, placeholderId, newControlId));
                CleanupPlaceholder(adapterId, placeholderId, placeHolder as IComponent);
            }

            return controlCreated;
        }

        /// <summary>
        /// Carries the three results of the background lookup out of the task, because a lambda
        /// cannot assign the method's out parameters.
        /// </summary>
        public class FindElementResult
        {
            public UIElement LocalLiveElement { get; set; }
            public bool LocalIsWebApp { get; set; }
            public IntPtr LocalMainWindowHandle { get; set; } = IntPtr.Zero;
        }

        /// <summary>
        /// Runs the lookup through the task runner and blocks on its Result. It starts
        /// interrogation of the placeholder's parent adapter and waits for its top window. It then
        /// polls FindMatch once a second for up to 60 tries, re-reading the top window handle after
        /// each miss. Returns false with a null element when the parent is not an
        /// IAutopilotAdapter, when its top window never appears, or when no match is found in time.
        /// </summary>
        private bool FindLiveElement(ComponentIdentity placeHolderCompId,
            UIElement storedElement,
            out UIElement liveElement,
            out IntPtr mainWindowHandle,
            out bool isWebApp)
        {
            mainWindowHandle = IntPtr.Zero;
            isWebApp = false;
            liveElement = null;

            var task = mTaskRunner.Run(() =>
            {

                var outcome = new FindElementResult();
                mGlobalInterrogationController.EnsureInterrogating(placeHolderCompId.ParentId, true, out _);

                var appComponent = mComponentDictionaryService.GetDesignComponent(placeHolderCompId.ParentId, true);
                if (appComponent is IAutopilotAdapter adapterComponent && adapterComponent.WaitForTopWindow())
                {
                    outcome.LocalMainWindowHandle = adapterComponent.TopWindowHandle;

                    outcome.LocalIsWebApp = false;
                    // Only a stored element recorded with web technology switches the lookup and
                    // control creation to the web path.
                    if (storedElement.Technology == TechnologyType.Web)
                    {
                        outcome.LocalIsWebApp = true;
                    }
                    const int millisecondsTimeout = 60 * 1000;  // wait for maximum of 1 minute.
                    const int millisecondsSleepTime = 1000; // 1 second
                    // 60,000 ms divided by 1,000 ms gives 60 attempts.
                    const int iterations = millisecondsTimeout / millisecondsSleepTime;
                    for (int i = 0; i < iterations; i++)
                    {
                        outcome.LocalLiveElement = mElementLookupService.FindMatch(storedElement, placeHolderCompId.ParentId,
                        outcome.LocalMainWindowHandle, outcome.LocalIsWebApp);
                        if (outcome.LocalLiveElement != null) break;
                        mPauseService.Sleep(millisecondsSleepTime);
                        // Re-reads the handle so the next attempt uses the adapter's current top
                        // window.
                        outcome.LocalMainWindowHandle = adapterComponent.TopWindowHandle;
                    }
                }
                return outcome;
            });
            var result = task.Result;
            liveElement = result.LocalLiveElement;
            mainWindowHandle = result.LocalMainWindowHandle;
            isWebApp = result.LocalIsWebApp;
            return liveElement != null;
        }

        /// <summary>
        /// Returns false only when no IPlaceholder is registered under the id, leaving
        /// storedElement null. Otherwise the placeholder must carry JSON that deserializes to a
        /// UIElement. Empty JSON throws ApplicationException. A deserialization error is logged
        /// first and then rethrown as ApplicationException wrapping the original exception.
        /// </summary>
        private bool GetSerializedStoredElement(ComponentIdentity placeHolderCompId, string controlName,
            out IPlaceholder placeHolder, out UIElement storedElement)
        {
            storedElement = null;
            placeHolder = mComponentDictionaryService.Get(placeHolderCompId, true) as IPlaceholder;
            if (placeHolder == null)
            {
                return false;
            }

            var placeHolderJson = placeHolder.GetUIElementJson();
            if (string.IsNullOrEmpty(placeHolderJson))
            {
                throw new ApplicationException(
                    $"No UiElement info attached to Placeholder. Name: {controlName}, Id: {placeHolderCompId}");
            }

            try
            {
                storedElement = mSerializerService.Deserialize<UIElement>(placeHolderJson);
            }
            catch (Exception ex)
            {
                mLogger.LogError("PlaceholderReplacement",
                    $"Failed to deserialize UIElement JSON. Placeholder: {placeHolderCompId}, Error: {ex.Message}");
                throw new ApplicationException(
                    $"Failed to deserialize UIElement info attached to Placeholder. Name: {controlName}, Id: {placeHolderCompId}", ex);
            }

            return true;
        }

        /// <summary>
        /// On the UI thread, removes the placeholder's child id from the component dictionary, then
        /// destroys the component through the adapter's designer host. Blocks until this is done.
        /// </summary>
        private void CleanupPlaceholder(string adapterID, string placeholderID, IComponent placeholder)
        {
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            mUIThreadInvoker.Invoke(() =>
            {
                mComponentDictionaryService.Remove(new ComponentIdentity(placeholderID).ChildId);
                var adapter = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(adapterID), true);
                var designer = ((IComponent)adapter).Site.GetService<IDesignerHost>(true);

                designer?.DestroyComponent(placeholder);
                completionSource.SetResult(true);
            });
            completionSource.Task.Wait();
        }

    }
}
