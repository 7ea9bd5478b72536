/*
 * Acts as the design-time designer for a UniversalWebAdapter. It hooks into the design services,
 * keeps the download manager verb in step with the adapter state, and maps a screen point or a
 * recorded element to the target designer that creates controls. Initialize must run first,
 * because every other member reads the adapter and services it stores, and Dispose unhooks the two
 * handlers it subscribes. Component changes flow through OnComponentChanged, which copies
 * EdgeConfiguration edits onto the adapter, reacts to BrowserType changes and checks
 * ElectronConfiguration paths. Hit-testing goes from the desktop window under the point to a
 * browser dialog or browser window, then hands off to that target's own designer, with the base
 * designer as the fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Xray;
using RaltaRix.Adapters.Web.Universal;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using WindowsAdapterBaseDesigner = RaltaRix.Adapters.Windows.Design.WindowsAdapterBaseDesigner;
using RaltaRix.Diagnostics;
using RaltaRix.Automation.Actions;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.Universal.Electron;
using System.Text;
using System.IO;
using RaltaRix.Adapters.Web.Universal.Edge;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
  public class UniversalWebAdapterDesigner : WindowsAdapterBaseDesigner, IDynamicTabUniversalWebAdapterDesigner
  {
    /// <summary>
    /// Set in Initialize, which throws if the component is not a UniversalWebAdapter, so it is
    /// non-null in every other member.
    /// </summary>
    UniversalWebAdapter mUniversalWebAdapter;
    IComponentChangeService mComponentChangeService;
    IWorkspaceSettingsBridge mWorkspaceSettingsService;
    IUIService mUIService;
    IXrayTabInfoProvider mXrayTabInfoProvider;

    /// <summary>
    /// The same text is used both to find an existing verb and to create one, so the lookup in
    /// Verbs depends on an exact string match.
    /// </summary>
    const string mDownloadManagerVerbText = "Add Download Manager";
    /// <summary>
    /// Passed as the component argument of a ComponentChanged notification to request a reload;
    /// OnComponentChanged ignores it because a string matches none of its type checks.
    /// </summary>
    const string RELOAD_PROP = "_Reload_";
    /// <summary>
    /// Rebuilt on every read. For Edge with no download manager control and no verb, the verb is
    /// added; once the control exists, the verb is removed. For any other browser type, an existing
    /// verb is removed, so the menu follows the current adapter state.
    /// </summary>
    public override DesignerVerbCollection Verbs {
      get {
        DesignerVerbCollection verbs = base.Verbs;
        var verb = (DesignerVerb) null;
        foreach (DesignerVerb v in verbs)
          if (v.Text == mDownloadManagerVerbText) {
            verb = v;
            break;
          }

        // download manager only supported for Edge Browser and Non Chromium Browser
        if (mUniversalWebAdapter.BrowserType == BrowserType.Edge) {
          if (verb != null) {
            if (mUniversalWebAdapter.DownloadManagerControl != null)
              // remove if control is already created, cannot have more than one
              verbs.Remove(verb);
          }
          else {
            if (mUniversalWebAdapter.DownloadManagerControl == null)
              // create a verb if control isn't already created
              // check for multi profile enabled is later done in the execute
              verbs.Add(new Torrovio.RaltaRix.Design.ExtendedDesignerVerb(mDownloadManagerVerbText,
                                                                      OnAddDownloadManager,
                                                                      false, true));
          }
        } else {
          if (verb != null) {
            verbs.Remove(verb);
          }
        }

        return verbs;
      }
    }


    /// <summary>
    /// The type check runs before base.Initialize, so a wrong component fails without any services
    /// being touched. The retrieved container is dereferenced directly, so an IServiceContainer
    /// must be available.
    /// </summary>
    public override void Initialize(IComponent component) {
      mUniversalWebAdapter = component as UniversalWebAdapter;
      if (mUniversalWebAdapter == null)
        throw new NotSupportedException("The UniversalWebAdapterDesigner can only support classes that inherit from UniversalWebAdapter.");

      base.Initialize(component);

      var container = GetService(typeof(IServiceContainer)) as IServiceContainer;
      mComponentChangeService = container.GetService<IComponentChangeService>(true);
      mComponentChangeService.ComponentChanged += OnComponentChanged;

      mUIService = container.GetService<IUIService>(true);

      mWorkspaceSettingsService = container.GetService<IWorkspaceSettingsBridge>(true);
      mWorkspaceSettingsService.SettingChanged += OnProjectSettingChanged;

      // Registers only when no implementation exists yet, so the first designer to initialize
      // keeps the service.
      if (GetService(typeof(IDynamicTabUniversalWebAdapterDesigner)) == null)
        AddService(typeof(IDynamicTabUniversalWebAdapterDesigner), this);
    }

    /// <summary>
    /// Created lazily on first read and reused after that.
    /// </summary>
    public override IXrayTabInfoProvider XrayTabInfoProvider {
      get {
        if (mXrayTabInfoProvider == null)
          mXrayTabInfoProvider = new WebXrayTabInfoProvider();
        return mXrayTabInfoProvider;
      }
    }

    /// <summary>
    /// Handles three cases. EdgeConfiguration edits are mirrored by property name onto its adapter,
    /// skipped while it is initializing. A BrowserType edit on an adapter calls
    /// OnBrowserTypeChanged. An ElectronConfiguration Path edit is validated and, when ResolvePath
    /// is set, expanded, with its working directory filled in.
    /// </summary>
    protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs e) {
      var expandConfig = e.Component as EdgeConfiguration;
      if (expandConfig != null) {
        if (!expandConfig.IsInitializing && e.Member is PropertyDescriptor) {
          var pd = TypeDescriptor.GetProperties(expandConfig.UniversalWebAdapter)[e.Member.Name];
          // The adapter must expose a property with the same name as the edited configuration
          // property; otherwise an error is shown and the value is not copied.
          if (pd == null) {
            mUIService.ShowError("Property '" + e.Member.Name + "' not found on UWA");
            return;
          }

          pd.SetValue(expandConfig.UniversalWebAdapter, e.NewValue);
        }
      } else {
        var uwa = e.Component as UniversalWebAdapter;
        if (uwa != null) {
          if (e.Member is PropertyDescriptor && e.Member.Name == "BrowserType")
            uwa.OnBrowserTypeChanged();
        } else if (e.Component is ElectronConfiguration && e.Member is PropertyDescriptor && e.Member.Name == "Path") {
          string error = null;
          var electronConfig = e.Component as ElectronConfiguration;
          // ExpandableFilePath is a reference type here, so resolving updates FilePath on the same
          // object that the change event carries.
          var path = e.NewValue as ExpandableFilePath;
          if (path != null && !path.IsEmpty) {
            if (electronConfig.ResolvePath) {
              var workingDir = string.Empty;
              ResolveUWAPathProperties(ref path, ref workingDir, ref error);
              electronConfig.WorkingDirectory = workingDir;
            }
          } else
            error = "Path cannot be null or empty.";

          // Any failure, including an empty path, shows the message and clears Path on the
          // configuration.
          if (error != null) {
            mUIService.ShowError(error);
            electronConfig.Path = string.Empty;
          }
        }
      }
    }

    /// <summary>
    /// Resolves the provided Universal Web Adapter Path properties.
    /// </summary>
    /// <param name="path">The UWA path</param>
    /// <param name="workingDir">Set to value of path directory on success</param>
    /// <param name="error">Set to not null if failure</param>
    /// <returns>true if successful, false otherwise</returns>
    public static bool ResolveUWAPathProperties(ref ExpandableFilePath path, ref string workingDir, ref string error) {
      // Seeds a 1024-capacity buffer with the path. If the file exists as given, the buffer is
      // unchanged; otherwise the Windows shell PathFindOnPath searches its default directories and
      // writes the full path into the buffer. For example, a bare file name found only on the
      // search path is replaced by its full path, and workingDir becomes that file's directory.
      // The result is error == null, so a caller that passes a non-null error gets false even on
      // success.
      int bufferLength = 1024;
      var buffer = new StringBuilder(path.FilePath, bufferLength);
      if (File.Exists(path.FilePath) || SHLWAPI.PathFindOnPath(buffer, null)) {
        path.FilePath = buffer.ToString();
        workingDir = Path.GetDirectoryName(path.FilePath);
      }
      else
        error = "The path property must point to a valid file to start interrogation.";

      return error == null;
    }

    /// <summary>
    /// Gets the control already attached to the element described by the args, or creates a new one.
    /// </summary>
    /// <param name="args"></param>
    /// <param name="compId"></param>
    /// <param name="compNewlyCreated"></param>
    /// <returns></returns>
    public override bool TryGetOrCreateControl(CreateControlArgs args,
                                               out ComponentIdentity compId,
                                               out bool compNewlyCreated) {
      // Prefix for every trace line written by this method.
      string traceMessage = $"{nameof(UniversalWebAdapterDesigner)}.{nameof(this.TryGetOrCreateControl)}";
      
      compId = null;
      compNewlyCreated = false;


      // Outside a recording, the designer comes from the target with args.Id. During a recording,
      // the first document whose Url equals args.ContainerName is used: the element is resolved
      // from ElementName and ElementTagHierarchy when both are non-blank, otherwise by hit-testing
      // args.Point in "Default" mode. If no document matches, the designer stays null and the
      // method returns false.
      try {
        ITargetDesigner designer = null;
        
        if (!args.FromRecording)
        {
          var target = mUniversalWebAdapter.AutopilotInfoProvider.GetTargetById(args.Id) as ITarget;
          designer = TargetDesignerContainer.GetDesigner(target);
        }
        else 
        {
          var htmlService = HtmlUtilities.GetUniversalHtmlMatchingService(mUniversalWebAdapter);
          foreach (VirtualHtmlDocumentTarget doc in htmlService.AllDocuments)
          {
            if(doc.Url == args.ContainerName) {
              if(!string.IsNullOrWhiteSpace(args.ElementName) && !string.IsNullOrWhiteSpace(args.ElementTagHierarchy)){
                var element = doc.GetElementFromPlaywrightDescriptor(args.ElementName, args.ElementTagHierarchy);
                designer = TargetDesignerContainer.GetDesigner(element);
              } else {
                designer = GetDesignerAtPoint(args.Point, "Default");
              }
              break;
            }
          }
        }
        if (designer == null) {
          Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{traceMessage} Failed to get designer for control {args.ControlName} from point {args.Point}.");
          return false;
        }

        // try to find that the control was already created, so return the instance of the existing control. in this case we dont have spectator window visible.
        if (designer.Target.Control != null) {
          compId = ExtendedProperty.GetUniqueId(designer.Target.Control);
          Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{traceMessage} Designer is already attached, returning compId:{compId} of attached control");
          return true;
        }

        // The returned name, not args.ControlName, is what the control is created with.
        var uniqueName = designer.UpdateUniqueName(args.ControlName);
        var control = designer.CreateControl(uniqueName);

        compId = ExtendedProperty.GetUniqueId(control);
        compNewlyCreated = true;
      }
      catch (Exception e) {
        Diagnostic.TraceError(TraceCategory.ADAPTERS, traceMessage + ": Exception: " + e.Message);
        throw;
      }
      return true;
    }

    /// <summary>
    /// This method returns the designer (will find the control) at the location based on the mode.
    /// </summary>
    /// <param name="point"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode) {
      // Finds the top-level window under the point, skipping invisible, disabled and transparent
      // windows. No window, or the desktop itself, yields null. Without a virtual browser, the
      // base designer decides. A dynamic-form browser checks its dialogs first and then maps the
      // window to a form target; any other browser only matches when the window is the browser's
      // own handle. The matched parent's designer then hit-tests, and the base designer is the
      // fallback.
      IInterrogationTargetDesigner designer = null;

      IntPtr desktopWindow = User.GetDesktopWindow();
      IntPtr hwnd = UserEx.ChildWindowFromPointEx(desktopWindow, point.ToPOINT(), CWP.CWP_SKIPINVISIBLE | CWP.CWP_SKIPDISABLED | CWP.CWP_SKIPTRANSPARENT);
      // try to find the control in the web page if the found window is not the parent designer window
      if (hwnd != IntPtr.Zero && hwnd != desktopWindow) {
        var browserRegistry = HtmlUtilities.GetBrowserRegistry(mUniversalWebAdapter);
        ITarget parent = null;

        var virtualBrowser = HtmlUtilities.GetUniversalHtmlMatchingService(mUniversalWebAdapter).VirtualBrowser;
        if (virtualBrowser == null)
          return base.GetDesignerAtPoint(point, mode);

        // Tabbed browser, site for parentage is the DynamicFormRenderer, another level of parentage is to follow to target and we can instantiate that way.
        // The handle tree does not flow from the target as discovered in the use case of multiple IE tabs and MSAA tree traversal for Adobe 
        if (virtualBrowser is VirtualBrowserDynamicFormTarget) {
          // Designers open as dialogs but they are generic dialogs for message boxes.  No virtual browser target will exist for them so we must create a Dialog Target
          //  (and know its designer) based on whether the window points is on the top level virtual browser dialog window.  Need to find a way to dynamically add a dialog verb
          //  but we don't know it until the dialog happens to get created sometime in the runtime
          if (UseDialogDesigner(hwnd, virtualBrowser, point, mode, out designer)) {
            return designer;
          }

          var virtualFormWindow = browserRegistry.GetBrowserWindow(hwnd);
          if (virtualFormWindow != null && virtualFormWindow is VirtualBrowserFormTarget) {
            parent = (VirtualBrowserFormTarget)virtualFormWindow;
          }
        } else {
          // not dynamic tab, handle should be the same as the browser
          if (hwnd == virtualBrowser.Handle) {
            parent = virtualBrowser;
          }
        }
        designer = TargetDesignerContainer.GetDesigner((parent as ITarget)) as IInterrogationTargetDesigner;
        if (designer != null) {
          // Assumes the parent's designer also implements IInterrogationTargetProvider.
          designer = (designer as IInterrogationTargetProvider).GetDesignerAtPoint(point, mode);
        }

        if (designer == null) {
          designer = base.GetDesignerAtPoint(point, mode);
        }
      }
      return designer;
    }

    protected override InterrogationService CreateInterrogationService() {
      return new InterrogationService(mUniversalWebAdapter, this);
    }

    /// <summary>
    /// Unhooks the two handlers subscribed in Initialize before base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing) {
      mWorkspaceSettingsService.SettingChanged -= OnProjectSettingChanged;
      mComponentChangeService.ComponentChanged -= OnComponentChanged;
      base.Dispose(disposing);
    }

    /// <summary>
    /// When the target was created just for this call, the new control is detached and the
    /// temporary target removed from the designer container, leaving only the control.
    /// </summary>
    void OnAddDownloadManager(object sender, EventArgs e) {
      bool targetCreated = false;
      VirtualBrowserDownloadManagerTarget target = GetOrCreateDownloadTarget(out targetCreated);
      var designer = TargetDesignerContainer.GetDesigner(target) as InterrogationTargetDesigner;
      var control = designer.InvokeCreateControl();
      if (targetCreated) {
        control.Detach();
        TargetDesignerContainer.Remove(target);
      }
    }

    /// <summary>
    /// Only the multi-profile setting triggers the reload notification; every other setting change
    /// is ignored.
    /// </summary>
    void OnProjectSettingChanged(object sender, SettingBridgeChangedEventArgs args) {
      if (args.SettingName == Torrovio.RaltaRix.Settings.ProjectSettingsConsts.MULTI_PROFILE_ENABLED) {
        mComponentChangeService.OnComponentChanged(RELOAD_PROP, null, null, null);
      }
    }

    /// <summary>
    /// Reuses the browser's existing download manager when the browser and its manager both exist.
    /// Otherwise it creates one through the designer container, sets targetCreated so the caller
    /// can remove it afterwards, and throws if creation returns nothing.
    /// </summary>
    VirtualBrowserDownloadManagerTarget GetOrCreateDownloadTarget(out bool targetCreated) {
      targetCreated = false;
      VirtualBrowserTarget target = mUniversalWebAdapter.VirtualBrowser;
      VirtualBrowserDownloadManagerTarget downloadTarget = target?.DownloadManager;
      
      if (downloadTarget == null) {
        downloadTarget = TargetDesignerContainer.CreateTarget(typeof(VirtualBrowserDownloadManagerTarget)) as VirtualBrowserDownloadManagerTarget;
        if (downloadTarget == null)
          throw new Exception("VirtualBrowserDownloadManagerTarget failed to be created.");
        targetCreated = true;
      }

      return downloadTarget;
    }


    /// <summary>
    /// Returns true once any dialog is considered, even if no designer is found at the point. Print
    /// dialogs count only when their form handle equals hwnd; all other dialogs always count. The
    /// loop stops at the first dialog that yields a designer. For example, a single print dialog
    /// with a different handle returns false, so the caller goes on to the browser window lookup.
    /// </summary>
    private bool UseDialogDesigner(IntPtr hwnd, VirtualBrowserTarget virtualBrowser, Point point, string mode, out IInterrogationTargetDesigner designer) {
      var handled = false;
      designer = null;

      var browserDialogs = virtualBrowser.GetBrowserDialogs();
      foreach (var browserDialogTarget in browserDialogs) {
        // only consider print dialogs if the hwnd are the same. Sometimes designer open as dialogs, but there aren't any target associations for it.
        if (browserDialogTarget is VirtualBrowserPrintDialogTarget && (hwnd != browserDialogTarget.FormTarget?.Handle)) {
          continue;
        }
        handled = true;
        designer = GetDesignerForDialog(browserDialogTarget, point, mode);
        if (designer != null) {
          break;
        }
      }
      return handled;
    }

    private IInterrogationTargetDesigner GetDesignerForDialog(VirtualBrowserDialogTarget browserDialogTarget, Point point, string mode) {
      IInterrogationTargetDesigner designer = null;
      // Only a point inside the dialog's screen rectangle is delegated to the dialog's designer;
      // any other point gives null.
      if (browserDialogTarget.ScreenRectangle.Contains(point)) {
        designer = TargetDesignerContainer.GetDesigner(browserDialogTarget) as IInterrogationTargetDesigner;
        if (designer != null)
          designer = (designer as IInterrogationTargetProvider).GetDesignerAtPoint(point, mode);
      }
      return designer;
    }
  }
}
