/*
 * Exposes a Cef browser window as a virtual browser target that talks to its native browser
 * through a sharing service. Initialize stores the window's process as the invoker, registers this
 * object as the service's handler, and replays documents that were already running. Later control
 * messages are queued onto that process thread by VirtualControlMessageHandler. Document targets
 * are filtered everywhere so only documents whose owner window id equals this target's handle are
 * listed or registered. A replacement target, found when Parent is set, can take over as
 * ParentTarget.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Adapters.Web.Cef
{
    [Designer("Torrovio.Adapters.Web.Cef.Design.VirtualCefBrowserTargetDesigner,Torrovio.Adapters.Web.Cef.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualCefBrowserTarget : VirtualBrowserTarget, IUniversalWebSharingHandler, ITargetReplacer
    {
        const string CLASS_NAME = "VirtualCefBrowserTarget";
        
        #region Member Fields
        // This is a unique UniversalWebSharingService instance per Cef (NativeBrowser) instance.
        // through the services methods, we communicate with the corresponding cef(NativeBrowser) instance and deal with all the HW interaction in the browser.
        private ISynchronizeInvoke mSynchronizeInvoke;
        /// <summary>
        /// Set only in Initialize; most members use it without a null check and so need Initialize
        /// to have run, while Dispose uses a null-conditional call so disposing first does not
        /// throw.
        /// </summary>
        private IUniversalWebSharingService mUniversalWebSharingService;
        /// <summary>
        /// Set only by ReplaceParentTarget; once non-null it takes precedence over the base parent
        /// in ParentTarget.
        /// </summary>
        private global::RaltaRix.Adapters.ITarget mParentReplacement;
        #endregion
        /// <summary>
        /// Each read rebuilds the list and queries the native browser once per document target, so
        /// callers that loop should read it once.
        /// </summary>
        public override IList<ITarget> VirtualTargets
        {
            get
            {
                return FilterTargetsByWindow(base.VirtualTargets);
            }
        }

        #region Public Methods
        /// <summary>
        /// Order matters: the invoker must be stored before any document is replayed, because
        /// VirtualControlMessageHandler queues work on it. The handler is registered before the
        /// running documents are fetched below.
        /// </summary>
        public void Initialize(IWindow defaultWindow, IUniversalWebSharingService universalWebSharingService)
        {
            string METHOD_NAME = CLASS_NAME + ".Initialize";
            this.mSynchronizeInvoke = defaultWindow.Process;
            this.mUniversalWebSharingService = universalWebSharingService;
            base.Initialize(defaultWindow.Handle, null, null, typeof (IVirtualCefBrowser));
            universalWebSharingService.RegisterHandler( this);
            // If the service is already connected, the messaging host handle is passed on and
            // match on idle is enabled now; otherwise neither happens here.
            if (this.mUniversalWebSharingService.Connected)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, null, $"{METHOD_NAME}: MessagingHost connected before VirtualCefBrowser target created. Updating window handle and allowing match on idle");
                this.AllowMatchOnIdle();
            }

            if (this.Adapter.DesignTime)
            {
                HtmlUtilities.GetBrowserRegistry(this.Adapter).RegisterBrowserWindow(this);
            }
            // Each running document's broker is marked to wait for a response, then the document
            // goes through the same handler as live messages. The handler only queues work, so the
            // catch below sees failures from SetWaitForResponse or from queueing, not from
            // processing.
            List<VirtualControlCreatedMessage> currentRunningDocuments = this.mUniversalWebSharingService.GetCurrentRunningDocuments();
            if (currentRunningDocuments.Count>0)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, null, $"{METHOD_NAME}: Active documents count={currentRunningDocuments.Count}. " +$"Catching up documents. These may not exist anymore.");
                foreach (VirtualControlCreatedMessage control in currentRunningDocuments)
                {
                    VirtualControlCreatedMessage localVarControl = control;
                    Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, null, $"{METHOD_NAME}: Processing {localVarControl.TargetType} with URI: {localVarControl.Uri}");
                    try
                    {
                        this.NativeBrowser.SetWaitForResponse(ref this.mObjectId, localVarControl.Uri.BrokerId, true);
                        VirtualControlMessageHandler( localVarControl);
                    }
                    catch (Exception exception)
                    {
                        Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, $"{METHOD_NAME}: The following exception will be ignored. " + $"The {exception.GetType()} exception was thrown while processing " + "previous active documents which no longer exist.");
                        Diagnostic.ExceptionReport(exception);
                    }
                }
            }
            Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, null, METHOD_NAME + ": CefBrowserTarget has processed all currently running documents.");
        }
        /// <summary>
        /// True only while the sharing service reports a connection; it is not cached.
        /// </summary>
        public bool IsReadyToMatch()
        {
            return this.mUniversalWebSharingService.Connected;
        }

        /// <summary>
        /// Unless this target is disposing or already disposed, the wait-for-response flag is
        /// cleared for each document broker in this window. Failures are only traced, and
        /// base.NotifyDestroy always runs.
        /// </summary>
        public override void NotifyDestroy()
        {
            string METHOD_NAME = CLASS_NAME + ".NotifyDestroy";
            try
            {
                if (!this.mIsDisposing && !this.IsDisposed)
                {
                    // VirtualTargets is the filtered override, so only documents owned by this
                    // window are cleared.
                    foreach (VirtualHtmlDocumentTarget item in this.VirtualTargets.OfType<VirtualHtmlDocumentTarget>())
                    {
                        ulong brokerId = item.Uri.BrokerId;
                        this.NativeBrowser.SetWaitForResponse(ref this.mObjectId, brokerId, false);
                    }
                }
            }
            catch (Exception exception)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, METHOD_NAME + ": Exception occurred while notifying window destroy, ExceptionMessage:" + exception.Message);
            }
            base.NotifyDestroy();
        }
        /// <summary>
        /// The messaging host handle is given to the container helper before MatchOnIdle is set, so
        /// matching never starts without it.
        /// </summary>
        public void AllowMatchOnIdle()
        {
            this.ContainerHelper.ProvideInvokeManagerHwnd(this.mUniversalWebSharingService.MessagingHostHwnd);
            this.MatchOnIdle = true;
        }
        /// <summary>
        /// Closes the native browser only in design mode with X-ray vision enabled; in every other
        /// case it does nothing. A close failure is traced and published rather than thrown.
        /// </summary>
        public void OnBrowserClosing()
        {
            string METHOD_NAME = CLASS_NAME + ".OnBrowserClosing";
            if (this.Adapter.InDesign && this.Adapter.EnableXrayVision)
            {
                try
                {
                    this.NativeBrowser.CloseBrowser(ref this.mObjectId);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, METHOD_NAME + ": Serialization failed");
                    Diagnostic.PublishException(ex, null);
                }
            }
        } 
        #endregion
        #region Private Methods
        /// <summary>
        /// Asks the native browser for the document's owner window id and compares it with this
        /// target's handle. For example, an owner id of 0x1234 matches only when Handle is 0x1234.
        /// </summary>
        private bool IsDocumentInWindow(VirtualHtmlDocumentTarget documentTarget)
        {
            int ownerWindowId = this.NativeBrowser.GetDocumentOwnerWindowId(ref this.mObjectId, documentTarget.Uri.BrokerId);
            return new System.IntPtr(ownerWindowId) == this.Handle;
        }
        /// <summary>
        /// Targets that are not VirtualHtmlDocumentTarget always pass through unchanged, in their
        /// original order; document targets are kept only when IsDocumentInWindow is true.
        /// </summary>
        private List<ITarget> FilterTargetsByWindow(IEnumerable allTargets)
        {
            List<global::RaltaRix.Adapters.ITarget> targetsInWindow = new List<global::RaltaRix.Adapters.ITarget>();
            foreach (global::RaltaRix.Adapters.ITarget current in allTargets)
            {
                VirtualHtmlDocumentTarget virtualHtmlDocumentTarget = current as VirtualHtmlDocumentTarget;
                if (virtualHtmlDocumentTarget != null)
                {
                    if (this.IsDocumentInWindow(virtualHtmlDocumentTarget))
                    {
                        targetsInWindow.Add(virtualHtmlDocumentTarget);
                    }
                }
                else
                {
                    targetsInWindow.Add(current);
                }
            }
            return targetsInWindow;
        }


        /// <summary>
        /// Accepts only a VirtualObject: a null or non-VirtualObject replacement is traced as an
        /// error and leaves mParentReplacement unchanged. On success this target is added to the
        /// replacement's targets and becomes the result of ParentTarget.
        /// </summary>
        private void ReplaceParentTarget(global::RaltaRix.Adapters.ITarget replacementTarget, string callingMethodName)
        {
            String METHOD_NAME = CLASS_NAME + ".ReplaceParentTarget";
            if (replacementTarget == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null, METHOD_NAME + ": Replacement target is null via call from " + callingMethodName + ".  Parent target replacement not performed.");
                return;
            }
            VirtualObject virtualObject = replacementTarget as VirtualObject;
            if (virtualObject == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null, $"{METHOD_NAME}: Replacement target {replacementTarget} is not a VirtualObject via call from {callingMethodName}." + " Parent target replacement not performed.");
                return;
            }
            if (virtualObject != null)
            {
                this.mParentReplacement = virtualObject;
                virtualObject.AddTarget(this);
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null, $"{METHOD_NAME}: Setting parent of {this} to {virtualObject} via the calling method {callingMethodName}.");
                return;
            }
            Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null, METHOD_NAME + ": Replacement is null from the calling method " + callingMethodName + ".");
        }
        #endregion

        #region public Methods

        /// <summary>
        /// Processes a control message from the sharing service on the owning process' thread
        /// </summary>
        /// <param name="virtualControlMessage"></param>
        public void VirtualControlMessageHandler(object virtualControlMessage)
        {
            String methodName = CLASS_NAME+ ".VirtualControlMessageHandler";
            // BeginInvoke returns at once, so callers never see processing errors. Inside the
            // queued action, ignorable web exceptions are traced as warnings with their innermost
            // description, and all others are published.
            this.mSynchronizeInvoke.BeginInvoke(new Action(() =>
            {
                try
                {
                    ProcessMessage(virtualControlMessage);
                }
                catch (Exception ex)
                {
                    if (HtmlUtilities.IsIgnorableWebException(ex))
                    {
                        string type = virtualControlMessage.GetType().Name;
                        Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null,
                            $"{methodName}: Ignorable exception occurred while processing {type} from sharing service - " +
                            HtmlUtilities.GetInnermostExceptionDescription(ex));
                    }
                    else
                    {
                        Diagnostic.PublishException(ex, null);
                    }
                }
            }), null);
        }

        /// <summary>
        /// A new object is built on every read. autoCreateContainers starts as true and, for a
        /// WindowsAdapter, takes the adapter's value only when Cef auto-create is supported or the
        /// host is an X-ray host. For example, with both false it stays true whatever
        /// ShouldAutoCreateContainers returns.
        /// </summary>
        public AdapterInfoProperties AdapterInfoProps
        {
            get
            {
                bool autoCreateContainers = true;
                if (this.Adapter is WindowsAdapter windowsAdapter)
                {
                    bool isXRayHost;
                    bool autoContainerProperty = windowsAdapter.ShouldAutoCreateContainers(out isXRayHost);
                    if (windowsAdapter.SupportsCefAutoCreateContainers | isXRayHost)
                        autoCreateContainers = autoContainerProperty;
                }
                return new AdapterInfoProperties(this.Adapter.ProjectPath, this.Adapter.InDesign, false, autoCreateContainers, this.Adapter.EnableXrayVision, this.Adapter.EnableRuntimeSelfHealing, this.Adapter.EnableXrayPropertyConsideration, this.Adapter.XrayWebIdleTimeout, this.Adapter.AdapterFeatureFlagsJson);
            }
        } 
        #endregion

        #region ITargetReplacer Members
        /// <summary>
        /// Zero when no parent window is set; otherwise the parent's handle.
        /// </summary>
        public nint ReplacementHwnd => this.Parent == null ? IntPtr.Zero : this.Parent.Handle;
        /// <summary>
        /// Called with the replacement target once it exists; it goes through the same checks as
        /// replacements found when Parent is set.
        /// </summary>
        public void OnReplacementCreated(ITarget target)
        {
            this.ReplaceParentTarget(target, "OnReplacementCreated");
        }
        #endregion
        /// <summary>
        /// Unregistering from the service happens only on an explicit dispose, before the base
        /// class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mUniversalWebSharingService?.UnregisterHandler(this);
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// A document is registered only if the native browser reports this window as its owner,
        /// matching the filtering used for target lists.
        /// </summary>
        protected override bool ShouldRegisterDocument(VirtualHtmlDocumentTarget document)
        {
            return this.IsDocumentInWindow(document);
        }

        public override nint GetInvokeManagerWindowHandle()
        {
            // Gets the messaging host handle from the sharing service, which corresponds to a single specific target.
            return this.mUniversalWebSharingService.MessagingHostHwnd;
        }
        /// <summary>
        /// The base result is filtered, so documents belonging to other windows of the same browser
        /// are dropped.
        /// </summary>
        public override ICollection GetTargets(IControl control)
        {
            List<ITarget> list = FilterTargetsByWindow(base.GetTargets(control));
            return list;
        }
        /// <summary>
        /// A replacement set by ReplaceParentTarget always wins over the base parent.
        /// </summary>
        public override global::RaltaRix.Adapters.ITarget ParentTarget
        {
            get
            {
                if (mParentReplacement != null)
                    return mParentReplacement;
                else
                    return base.ParentTarget;
            }
        }
        /// <summary>
        /// The base parent is assigned first so the replacement manager sees the new parent. A null
        /// value skips the lookup and leaves any earlier replacement in place.
        /// </summary>
        public override IWindow Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                base.Parent = value;
                if (value != null)
                {
                    ITarget orTrackReplacement = this.Adapter.ReplacementTargetManager.GetOrTrackReplacement(this);
                    if (orTrackReplacement != null)
                        this.ReplaceParentTarget(orTrackReplacement, "set_Parent");
                }
            }
        }

        /// <summary>
        /// Walks from this handle up through ancestor windows and returns the first non-empty
        /// title, reading at most 256 characters. If no window in the chain has a title, it returns
        /// an empty string.
        /// </summary>
        public override string Text
        {
            get
            {
                string text = string.Empty;
                for (IntPtr hWnd = this.Handle; hWnd != IntPtr.Zero; hWnd = WindowHelper.GetAncestorParent(hWnd))
                {
                    text = WindowHelper.GetWindowText(hWnd, 256);
                    if (text.Length > 0)
                        break;
                }

                return text;
            }
        }




        /// <summary>
        /// Returns 0 while the sharing service is disconnected; otherwise the handle is passed to
        /// the native browser as an unsigned 64-bit value to look up the window id.
        /// </summary>
        public override int NativeWindowId
        {
            get
            {
                int windowId = 0;
                if (this.mUniversalWebSharingService.Connected)
                {
                    windowId = ((IVirtualCefBrowser)this.NativeBrowser).GetWindowIdFromHandle(ref this.mObjectId, (ulong)Handle);
                }
                return windowId;
            }
        }

    }
}
