/*
 * Represents the single browser-level broker object. Initialize builds an IPC proxy to the native
 * browser and registers this target with the adapter's browser registry. Most operations then
 * forward to that proxy, passing the shared mObjectId by reference. As child targets are created,
 * OnTargetCreated sorts them by type: documents must pass ShouldRegisterDocument before they enter
 * the universal HTML matching service, browser windows go to the browser registry, and the first
 * download manager is stored and announced. Extension calls that an installed extension may lack
 * are wrapped so that a missing translator method becomes a warning or a default value instead of
 * an exception.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Utils;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Automation;
using RaltaRix.Utils.Extensions;
using RaltaRix.Adapters.Windows;
using Torrovio.RaltaRix;
using System.Linq;
using Torrovio.Remoting;
using Torrovio.RaltaRix.Services;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Web.WebBase.Targets;

/// <summary>
/// There is only one VirtualBrowser per broker.  Everything visible, the content area, the toolbars,
/// etc. are siblings at the top level broker level. All these are encompassed by this component.
/// </summary>
[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualBrowserDesigner,RaltaRix.Adapters.Web.WebBase.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class VirtualBrowserTarget : VirtualControlContainer, IBrowserWindow {
    #region DownloadManagerCreatedDelegate

    /// <summary>
    /// Signature of DownloadManagerCreated; it receives the manager that was just assigned to
    /// DownloadManager.
    /// </summary>
    public delegate void DownloadManagerCreatedDelegate(VirtualBrowserDownloadManagerTarget downloadManager);

    /// <summary>
    /// Raised synchronously from the DownloadManager setter, and so from inside OnTargetCreated, at
    /// most once per browser target.
    /// </summary>
    public event DownloadManagerCreatedDelegate DownloadManagerCreated;

    #endregion

    #region Constructors

    #region Class Variables

    /// <summary>
    /// Prefix used in every trace message written by this class.
    /// </summary>
    private const string CLASS_NAME = "VirtualBrowserTarget";

    /// <summary>
    /// Message text that IsExceptionMissingMethod searches for in the inner exception of a failed
    /// proxy call. It separates "the installed extension lacks this method" from other failures.
    /// </summary>
    private const string MISSING_EXTENSION_TRANSLATOR_METHOD_ERROR =
        "ExtensionTranslatorManager.isValidMethod: Extension translator does not have a method with name";

    /// <summary>
    /// Proxy created in Initialize and null before then, which is why the tab and close methods
    /// check it before use.
    /// </summary>
    private IVirtualBrowser mBrowser;

    #endregion

    #endregion

    #region Target interface

    /// <summary>
    /// Base initialization runs before this.Handle and mContainerHelper are used below. The proxy
    /// is created for interfaceType and cast to IVirtualBrowser, so a type that does not implement
    /// that interface makes the cast throw InvalidCastException before the browser is registered.
    /// </summary>
    public virtual void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, Type interfaceType) {
        base.Initialize(hwnd, broker, brokerInvokeManager, GenericEventsSupport.Native);

        // The IPC address of the native browser is derived from this target's window handle.
        IpcUri uri = IpcUri.GetUriForBroker(this.Handle);
        mBrowser = (IVirtualBrowser)RaltaRixIPCProxy.CreateProxyByType(interfaceType, uri,
            mContainerHelper.InvokeManager, true);
        HtmlUtilities.GetBrowserRegistry(Adapter).RegisterBrowser(this);
        // Local time taken once initialization completes; exposed read-only through
        // CreationDateTime.
        mCreationDateTime = DateTime.Now;
    }

    /// <summary>
    /// Handles retrieving top-level documents for the WebPage controls. The search area will still always
    /// be our root, but top-level document discovery is handled entirely by UniversalHTMLMatchingService.
    /// </summary>
    /// <param name="control"></param>
    /// <returns></returns>
    public override System.Collections.ICollection GetTargets(IControl control) {
        // WebPage controls are matched against the documents known to the matching service, not
        // against this container's children.
        if (control is WebPage) {
            WebPage wp = control as WebPage;

            // If it's global, return all documents. Otherwise, return only top-level documents.
            if (wp.IsGlobal) {
                // A global WebPage searches every tracked document. The result is copied into an
                // array so that later registrations do not change the collection the caller is
                // iterating.
                return (from i in HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).AllDocuments
                    select i).ToArray();
            } else {
                // A non-global WebPage searches only top-level documents, again as an array
                // snapshot.
                return (from i in HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).TopLevelDocuments
                    select i).ToArray();
            }
        }
        // Every other control uses the container's normal target lookup.
        return base.GetTargets(control);
    }

    /// <summary>
    /// Builds a new array on every read, so repeated reads in a loop each query the matching
    /// service.
    /// </summary>
    public VirtualHtmlDocumentTarget[] TopLevelDocuments {
        get { return (from i in HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).TopLevelDocuments select i).ToArray(); }
    }

    /// <summary>
    /// Just like IBrowser support, we shouldn't map orphan targets (block frames, windows, etc.) to the root.
    /// </summary>
    public override bool ParentOrphanTargetsToRoot {
        // Returning false means orphan targets stay unparented instead of being attached to this
        // browser.
        get { return false; }
    }

    /// <summary>
    /// The adapter is notified before base handling runs, so the notification happens while the
    /// target is still part of the container.
    /// </summary>
    public override void OnTargetDestroyed(VirtualTargetEventArgs args) {
        var adapter = this.Adapter as IUniversalWebAdapter;
        if (adapter != null) {
            adapter.NotifyCompellingEvent(string.Format("before {0} destroyed", args.Target));
        }

        base.OnTargetDestroyed(args);
    }

    /// <summary>
    /// The adapter is told about the creation first; the type-specific tracking below runs only
    /// after base handling has finished.
    /// </summary>
    public override void OnTargetCreated(VirtualTargetEventArgs args) {
        var adapter = this.Adapter as IUniversalWebAdapter;
        if (adapter != null) {
            adapter.NotifyCompellingEvent(string.Format("before {0} created", args.Target));
        }

        base.OnTargetCreated(args);

        // Dispatches on the runtime type. Types not listed here get only the notification and base
        // handling.
        switch (args.Target) {
            case VirtualHtmlDocumentTarget document:
                //track all new documents
                // Make sure the target isn't rejected for domain or frame reasons
                try {
                    // An accepted document is traced, registered with the matching service and
                    // announced to a universal web adapter. The extension version is logged only
                    // once per browser, on the first accepted document.
                    if (this.ShouldRegisterDocument(document)) {
                        document.TraceDocumentDetails();
                        HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).RegisterDocument(document);
                        var universalWebAdapter = this.Adapter as IUniversalWebAdapter;
                        if (universalWebAdapter != null) {
                            universalWebAdapter.NotifyDocumentCreated(document);
                        }
                        //Perform the logging here for better control over it
                        if (!this.mLoggedExtensionVersion) {
                            //Log it
                            BrowserExtensionHelper.LogVersion(this.GetExtensionVersion());
                            // The flag is set only after LogVersion returns. If
                            // GetExtensionVersion rethrows, the catch below handles it, the flag
                            // stays false, and the next accepted document tries again.
                            this.mLoggedExtensionVersion = true;
                        }
                    } else {
                        //We have decided not to track this document.
                        //Even though not tracked, sometimes we still need to do stuff
                        document.RejectDocument();
                        Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                            $"{CLASS_NAME}: {document} has been rejected");
                    }
                } catch (Exception ex) {
                    //Although the creation of the document is not at risk at this point, you
                    //can still miss open events and hit exceptions somewhere down in the stack
                    //trying to deal with a frame that won't let you attach to console events or whatever.
                    //While this information will be traced, it won't throw errors to the test developer.
                    //This is not ideal because there may have been some risk to the main window that
                    //wasn't dealt with, but without logging these exceptions, we can't know for sure.
                    Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                        $"{CLASS_NAME}: {document} has been rejected because the frame threw an exception.");
                    // The exception is published but not rethrown, so target creation continues
                    // and the document may be only partly registered.
                    Diagnostic.PublishException(ex);
                }

                break;
            case VirtualBrowserFormTarget browserForm:
                //track all new document windows
                IBrowserRegistry registry = HtmlUtilities.GetBrowserRegistry(Adapter);
                // Every browser window is registered, with no filtering.
                registry.RegisterBrowserWindow(browserForm);
                break;
            // The DownloadManager setter throws InvalidOperationException when a second non-null
            // manager arrives. That exception is not caught here, so it leaves OnTargetCreated.
            case VirtualBrowserDownloadManagerTarget downloadManager:
                //track all new download managers
                this.DownloadManager = downloadManager;
                break;
        }
    }

    /// <summary>
    /// Creates an IVirtualHtmlCollection proxy at uri, using the same invoke manager as the browser
    /// proxy.
    /// </summary>
    public IVirtualHtmlCollection GetVirtualInterfaceProxy(Type virtualInterface, IpcUri uri) {
        return RaltaRixIPCProxy.CreateProxy<IVirtualHtmlCollection>(uri, mContainerHelper.InvokeManager, true);
    }

    #endregion

    #region IBrowser Interface

    public IVirtualBrowser NativeBrowser {
        get {
            // Throws once the target is disposed; before Initialize it returns null rather than
            // throwing.
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

            return mBrowser;
        }
    }

    public override bool ReflectionSupported {
        get { return true; }
    }


    /// <summary>
    /// Sends WM_OS_GET_FOCUS to the broker window, waits up to timeout, and compares the returned
    /// handle with this target's own handle. Any exception is traced, published and reported as not
    /// focused.
    /// </summary>
    public bool GetFocused(int timeout) {
        try {
            IntPtr currentFocus = SendMessageService.SendMessage(this.Handle, BrokersInterop.WM_OS_GET_FOCUS,
                IntPtr.Zero,
                IntPtr.Zero,
                timeout);
            return this.Handle == currentFocus;
        } catch (Exception ex) {
            Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, this,
                $"{CLASS_NAME}.GetFocused" + " : " + ex.GetType().Name + " occurred while getting Focused");
            Diagnostic.PublishException(ex);
            return false;
        }
    }

    /// <summary>
    /// Asks the native browser for the broker id of the window's active document, then looks that
    /// id up among registered top-level documents. It returns null when no registered document has
    /// the id or when either step throws.
    /// </summary>
    public VirtualHtmlDocumentTarget GetActiveDocument(IBrowserWindow browserForm) {
        string method = "VirtualBrowserTarget.GetActiveDocument";
        int brokerId;
        try {
            // mObjectId is passed by ref, so the native call may update the shared id used by
            // later calls.
            brokerId = this.NativeBrowser.GetActiveDocumentForWindow(ref mObjectId, browserForm.NativeWindowId);
            return HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).GetTopLevelDocument(brokerId);
        } catch (Exception ex) {
            HtmlUtilities.TraceTargetWebException(ex, Adapter, method,
                $"active document for form {WindowHelper.HwndToString(browserForm.Handle)}");
        }
        return null;
    }

    public void SetWaitForResponse(IBrowserWindow browserForm, ulong brokerId, bool wait) {
        this.NativeBrowser.SetWaitForResponse(ref mObjectId, brokerId, wait);
    }

    //Check if there is any browser dialog showing
    public virtual bool BrowserDialogShowing {
        // Rebuilds the full dialog list on each read.
        get { return this.GetBrowserDialogs().Count > 0; }
    }

    //Get the first blocking dialog if any
    public VirtualBrowserDialogTarget FirstBlockingDialog {
        // Returns the first blocking dialog in VirtualTargets order, or null if there is none.
        get { return this.GetBrowserDialogs().Where(dt => dt.IsBlocking).FirstOrDefault(); }
    }

    /// <summary>
    /// This method provides a way for the client application to access a list of top level documents which
    /// the extension has determined to be unresponsive for at least the given threshold.
    /// </summary>
    /// <param name="thresholdMs"></param>
    /// <returns></returns>
    public int[] GetUnresponsiveTopLevelDocuments(int thresholdMs) {
        // Forwards directly to the extension with no error handling, so proxy failures reach the
        // caller.
        return this.NativeBrowser.GetUnresponsiveTopLevelDocuments(ref mObjectId, thresholdMs);
    }

    /// <summary>
    /// Can be overridden to extend the querying of browser dialogs to any other sub class
    /// Returns the browser specific dialogs but subclasses can override to add any of their dialogs
    /// based on their implementation.
    /// </summary>
    /// <returns>List of classes which derives from VirtualBrowserDialogTarget</returns>
    public virtual ICollection<VirtualBrowserDialogTarget> GetBrowserDialogs() {
        // Collects only the entries of VirtualTargets whose runtime type is a browser dialog,
        // keeping their order.
        List<VirtualBrowserDialogTarget> retVal = new List<VirtualBrowserDialogTarget>();
        foreach (ITarget child in this.VirtualTargets) {
            if (child is VirtualBrowserDialogTarget browserDialog) {
                retVal.Add(browserDialog);
            }
        }
        return retVal;
    }

    /// <summary>
    /// Can be overridden by sub classes to add their specific checks for queried browser dialogs
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public virtual bool IsOwnedByBrowserDialog(ITarget target) {
        //Filter object types which does not have dialogs as ancestors in their hierarchy
        if (target is VirtualHtmlElementTarget) {
            // HTML elements are answered false without walking their parents.
            return false;
        }
        // Walks the ParentTarget chain starting with the target itself, so a dialog counts as
        // owned by itself. The walk stops at the first null parent.
        ITarget current = target;
        while (current != null) {
            if (current is VirtualBrowserDialogTarget) {
                return true;
            }
            current = current.ParentTarget;
        }
        return false;
    }

    public void EnableBlockingDialogQueue(bool enable) {
        try {
            this.NativeBrowser.EnableBlockingDialogQueue(ref mObjectId, enable);
        } catch (Exception ex) {
            // When the method is missing, the call returns normally after a warning, so callers
            // cannot tell that the queue was not enabled.
            if (IsExceptionMissingMethod(ex)) {
                Diagnostic.PublishException(ex);
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this,
                    $"{CLASS_NAME}.EnableBlockingDialogQueue: Failed to invoke method {nameof(this.EnableBlockingDialogQueue)}, most likely because it doesn't exist in the currently installed extension.");
            } else {
                Diagnostic.PublishException(ex);
                throw;
            }
        }
    }

    public string DequeueBlockingDialog(bool isPrintDialogExpected) {
        try {
            return this.NativeBrowser.DequeueBlockingDialog(ref mObjectId, isPrintDialogExpected);
        } catch (Exception ex) {
            // When the method is missing, the call returns an empty string without publishing
            // anything. Any other failure is published and rethrown.
            if (IsExceptionMissingMethod(ex)) {
                return string.Empty;
            } else {
                Diagnostic.PublishException(ex);
                throw;
            }
        }
    }

    public string GetExtensionVersion() {
        try {
            // Returns null when the proxy is null. A disposed target throws
            // ObjectDisposedException, which is not a TargetInvocationException and is therefore
            // rethrown below.
            return NativeBrowser?.GetExtensionVersion(ref mObjectId);
        } catch (Exception ex) {
            if (IsExceptionMissingMethod(ex)) {
                Diagnostic.PublishException(ex);
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this,
                    $"{CLASS_NAME}.GetExtensionVersion: Failed to invoke method {nameof(this.GetExtensionVersion)}, most likely because it doesn't exist in the currently installed extension.");
                // A fixed non-null placeholder is returned, so the one-time version logging in
                // OnTargetCreated still has a value to log.
                return "Error;Error";
            } else {
                Diagnostic.PublishException(ex);
                throw;
            }
        }
    }

    /// <summary>
    /// Same native call as GetActiveDocument, but it returns the raw id and lets exceptions
    /// propagate.
    /// </summary>
    public int GetActiveBrokerId(int nativeWindowId) {
        return this.NativeBrowser.GetActiveDocumentForWindow(ref mObjectId, nativeWindowId);
    }

    /// <summary>
    /// This method helps by simplifying the handling for the case where the requested method
    /// is not supported by the currently installed version of the extension. 
    /// </summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    public static bool IsExceptionMissingMethod(Exception ex) {
        bool retVal = false;
        // Only a TargetInvocationException that has an inner exception qualifies, and the match is
        // a substring test. An inner message that continues the prefix with a method name returns
        // true; an ObjectDisposedException returns false.
        if (ex is System.Reflection.TargetInvocationException tiex && tiex.InnerException != null) {
            retVal = tiex.InnerException.Message.Contains(MISSING_EXTENSION_TRANSLATOR_METHOD_ERROR);
        }

        return retVal;
    }

    /// <summary>
    /// Provides a common mechanism for whether a freshly detected document, for services or others, should 
    /// by included in the registry or considered a valid target. 
    /// </summary>
    /// <param name="document"></param>
    /// <returns></returns>
    protected virtual bool ShouldRegisterDocument(VirtualHtmlDocumentTarget document) {
        // Decision rules: a top-level document is accepted when there is no IDomainFiltering or
        // its Url is accepted. A frame document is rejected if the filter applies to frames and
        // rejects its Url; otherwise its top-level document's registration decides.
        string method = "VirtualBrowserTarget.ShouldRegisterDocument";
        bool shouldRegister = true;
        IDomainFiltering domainFiltering = this.Adapter as IDomainFiltering;
        if (document.IsFrameContentDocument) {
            //Frames which return true for the ShouldApplyDomainToFrameContentDoc, have the intent
            //of ignoring the main document's domain. So, those frames cannot decide domain exclusions
            //for their parents and so, will be deemed acceptable for tracking no matter what.
            //In these situations, the adapter should perform the domain checks for the frames as well.
            //Frames which return false for the ShouldApplyDomainToFrameContentDoc, have the intent
            //of not performing their domain checks but rely on their parents domain. So, these frames
            //also rely on their parents domain too. These frames therefore get to decide their own
            //exclusion based on their parents, while their parents receive acceptance into the registry blindly.
            //A good example of this is the Innova or CKEditor. They each contain an iframe which,
            //for security reasons, changes its Url each time due to a new tab toggle. In these cases
            //the domain checking should be performed against the parent (document tab) instead.
            if (domainFiltering != null && domainFiltering.ShouldApplyDomainToFrameContentDoc()
                && !domainFiltering.IsDomainAccepted(document.Url)) {
                Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                    $"{method}: Frame content document blocked by accepted domain Uri:{document.Uri}");
                return false; //Frame content does not fall into the domain filter. Exclude it and move on.
            }

            VirtualHtmlDocumentTarget topDocument = document.GetTopLevelDocument();
            // When no top-level document is found, an error is traced but shouldRegister stays
            // true, so the frame is still accepted.
            if (topDocument == null) {
                Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                    $"{method}: No top-level document found for frame {document.Uri}, {document.Url}");
            } else {
                IUniversalHtmlMatchingService universalService = HtmlUtilities.GetUniversalHtmlMatchingService(Adapter);
                // The lookup covers registered documents only. A frame whose top-level document is
                // not registered at this point is rejected, whatever the reason the parent is
                // missing.
                if (universalService.GetTopLevelDocument((int)topDocument.Uri.BrokerId) == null) {
                    //If the parent doc was rejected based on the domain filter, we should honor that
                    //and not track this frame either
                    shouldRegister = false;
                    Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                        $"{method}: Parent excluded based on domain, ignoring frame {document.Uri}, {document.Url}");
                }
            }
        } else {
            if (domainFiltering != null) {
                // With no domain filter, every top-level document is accepted.
                shouldRegister = domainFiltering.IsDomainAccepted(document.Url);
            }
        }
        return shouldRegister;
    }

    /// <summary>
    /// Delegates to the broker; returns an empty string when there is no broker.
    /// </summary>
    public string GetTypeString(ref ObjectUri o) {
        if (this.mBroker != null) {
            return this.mBroker.GetTypeString(ref o);
        }

        return string.Empty;
    }

    public string GetWindowName(ref ObjectUri o) {
        throw new NotImplementedException();
    }

    public bool XrayIsClone(ref ObjectUri o) {
        // Always false for this browser target.
        return false;
    }

    /// <summary>
    /// Always 0 here; subclasses that represent a real native window override it.
    /// </summary>
    public virtual int NativeWindowId => 0; //make a virtual method so this can be overridden

    #endregion

    #region Properties

    #region Variables

    /// <summary>
    /// Shared object id passed by ref on every native browser call. It is protected so subclasses
    /// pass the same instance, and calls may update it.
    /// </summary>
    protected ObjectUri mObjectId = new ObjectUri(ulong.MaxValue);

    /// <summary>
    /// Guards the one-time extension version log in OnTargetCreated.
    /// </summary>
    private bool mLoggedExtensionVersion;
    private DateTime mCreationDateTime;

    #endregion

    /// <summary>
    /// Brokers need a way to know if we are processing a request or not.  If we are not processing a request,
    /// then the broker shouldn't wait for a response. This is a broker-level bool.  
    /// </summary>
    public bool IsBusy { get; set; }

    public bool PreviousVisibleValue { get; set; }

    #endregion

    #region Methods

    public override System.Drawing.Image GetScreenShot() {
        // Defaults to drawing the highlight rectangle.
        return GetScreenShot(true);
    }

    public override System.Drawing.Image GetScreenShot(bool drawRectangle) {
        IWindow parent = null;
        // The screenshot is captured relative to the topmost parent form rather than this target
        // alone.
        parent = base.GetTopParentForm();

        return ScreenShotHelper.GetRaltaRixScreenShot(parent, this, drawRectangle);
    }

    #endregion

    #region Public Properties

    public DateTime CreationDateTime {
        get { return mCreationDateTime; }
    }

    /// <summary>
    /// Null assignments are ignored. The first non-null value is stored and then announced, so
    /// handlers that read DownloadManager see the new manager. A second non-null value throws.
    /// </summary>
    public VirtualBrowserDownloadManagerTarget DownloadManager {
        get { return this.mDownloadManager; }
        private set {
            if (value != null) {
                if (this.mDownloadManager != null) {
                    throw new InvalidOperationException("DownloadManager can only be set once");
                }
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null,
                    "VirtualBrowserTarget.DownloadManager: Setting DownloadManager");
                this.mDownloadManager = value;
                if (DownloadManagerCreated != null) {
                    DownloadManagerCreated(this.mDownloadManager);
                }
            }
        }
    }

    #endregion

    #region Private Variables

    private VirtualBrowserDownloadManagerTarget mDownloadManager;

    #endregion

    public override bool ContainsWebControls {
        get {
            return true;
        }
    }

    protected ITargetCacheDataProvider TargetCacheDataProvider {
        get {
            // Throws ApplicationException when the target is not sited; otherwise it asks the site
            // for the service.
            if (this.Site == null) {
                throw new ApplicationException("Cannot get ITargetCacheDataProvider. Target is not sited.");
            }
            return this.Site.GetService<ITargetCacheDataProvider>(true);
        }
    }

    #region IBrowserWindow Members

    /// <summary>
    /// The navigation members below do nothing, and the ones that return bool always return false.
    /// </summary>
    public bool GoForward() {
        return false;
    }

    public bool GoBack() {
        return false;
    }

    public void GoHome() {
    }

    public void GoSearch() {
    }

    public bool RelativeNavigate(string urlString) {
        return false;
    }

    public bool RelativeNavigate(Uri url) {
        return false;
    }

    public void Navigate(string url, NavigateOption option) {
        // A null url is silently ignored; option is sent as its integer value.
        if (url != null) {
            NativeBrowser.Navigate(ref mObjectId, url, (int)option);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="brokerId"></param>
    public void CloseBrowserTab(ulong brokerId) {
        // Checks the field rather than NativeBrowser, so a missing proxy is traced as an error
        // instead of throwing.
        if (this.mBrowser != null) {
            mBrowser.CloseBrowserTab(ref mObjectId, brokerId);
        } else {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                "VirtualBrowserTarget.CloseBrowserTab: Unable to close browser tab - IVirtualBrowser reference is null");
        }
    }

    /// <summary>
    /// Closes a legacy IE 6/7 browser tab based on the documentId and url of the tab's top-level document. 
    /// </summary>
    /// <param name="url"></param>
    /// <param name="documentId"></param>
    public void CloseLegacyBrowserTab(string url, uint documentId) {
        if (this.mBrowser != null) {
            // The native side receives only url; documentId appears only in the error trace.
            mBrowser.CloseLegacyBrowserTab(ref mObjectId, url);
        } else {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                $"{CLASS_NAME}.{nameof(CloseLegacyBrowserTab)}: Unable to close legacy browser tab with documentId " +
                $"0x{documentId:X8}, url: {url} - IVirtualBrowser reference is null");
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="brokerId"></param>
    public void ActivateBrowserTab(ulong brokerId) {
        if (this.mBrowser != null) {
            mBrowser.ActivateBrowserTab(ref mObjectId,brokerId);
        } else {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                "VirtualBrowserTarget.ActivateBrowserTab: Unable to select browser tab - IVirtualBrowser reference is null");
        }
    }

    public void ActivateLegacyBrowserTab(IHtmlDocumentTarget documentTarget) {
        const string method = nameof(VirtualBrowserTarget) + "." + nameof(ActivateLegacyBrowserTab);
        // A document with no TopLevelDocument is treated as top-level itself.
        var activatedDocument = documentTarget.TopLevelDocument ?? documentTarget;
        if (this.mBrowser != null) {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this,
                $"{method}: Activating legacy browser tab that contains documentId " +
                $"0x{activatedDocument.DocumentId:X8} and url {activatedDocument.UrlString}");
            // The tab is identified to the native side by the top-level document's URL string.
            mBrowser.ActivateLegacyBrowserTab(ref mObjectId, activatedDocument.UrlString);
        } else {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                $"{method}: Unable to activate legacy browser tab that contains documentId " +
                $"0x{activatedDocument.DocumentId:X8} and url {activatedDocument.UrlString}. VirtualBrowser reference is null.");
        }
    }

    public void CloseBrowser() {
        if (this.mBrowser != null) {
            // Uses the same null-proxy handling as the tab methods: an error trace instead of an
            // exception.
            mBrowser.CloseBrowser(ref mObjectId);
        } else {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
                "VirtualBrowserTarget.CloseBrowser: Unable to close browser - IVirtualBrowser reference is null");
        }
    }

    public BrowserWindowDescriptor GetBrowserWindowDescriptor(int browserNativeWindowId) {
        // The extension returns the descriptor as JSON, which Newtonsoft maps onto
        // BrowserWindowDescriptor by property name.
        string descriptor = NativeBrowser.GetWindowDescriptorJson(ref mObjectId, browserNativeWindowId);
        BrowserWindowDescriptor browserWindowDescriptor =
            Newtonsoft.Json.JsonConvert.DeserializeObject<BrowserWindowDescriptor>(descriptor);
        return browserWindowDescriptor;
    }

    #endregion

    /// <summary>
    /// Does nothing for this browser target.
    /// </summary>
    public void Stop() { }

    #region Frame data communication

    /// <summary>
    /// The frame visibility notifications do nothing here.
    /// </summary>
    public void OnFrameHidden() { }

    public void OnFrameShown() { }

    /// <summary>
    /// Returns the browser window this document resides in
    /// </summary>
    /// <returns></returns>
    public virtual IBrowserWindow GetBrowserWindow(VirtualHtmlDocumentTarget document) {
        // Every document maps to this single browser; subclasses with several windows can override
        // this.
        return this;
    }

    #endregion

    /// <summary>
    /// Design-time xray initialization does nothing for this target.
    /// </summary>
    protected override void InitializeDesignTimeXray() {
    }

    public override string Name {
        // Reports the runtime type name, so each subclass reports its own class name.
        get { return (this.GetType().Name); }
    }

    public override bool IsXrayClone {
        // Always false for this browser target.
        get { return false; }
    }
}
