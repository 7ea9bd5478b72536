/*
 * Tracks a WPF application's windows and elements so they can be reached as virtual controls and,
 * when Xray vision is on, as Ghost objects. Hook handlers for rendered, closed, visual-child and
 * property-change events feed the SafeAdd and SafeRemove methods. Those methods first move onto
 * the element's Dispatcher thread, then build or tear down the virtual tree through the platform
 * broker's VirtualBroker and the XrayMain ghost tree. Elements that are not yet visible wait on
 * IsVisibleChanged, and hosted elements that are not yet loaded wait in mHostedElements until
 * Loaded fires. WindowsFormsHost children are handed to the WinForms framework broker, and the
 * remaining overrides answer tree, geometry, label and compatibility queries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Remoting;
using Torrovio.Xray;
using Torrovio.Xray.DotNet;
using WFHost = System.Windows.Forms.Integration.WindowsFormsHost;
using Utilities = Torrovio.Brokers.Platform.DotNet.Utilities;

[assembly: System.CLSCompliant(true)]

namespace Torrovio.Brokers.Framework.DotNetWpf
{
  /// <summary>
  /// The WpfBrokerMain class supports the loading and tracking of WPF windows and controls.
  /// </summary>
  public class WpfBrokerMain : global::Translators.DotNet.Common.FrameworkBrokerBase
  {
    /// <summary>
    /// The class name used for logging.
    /// </summary>
    private const string ClassName = "WpfBrokerMain";

    /// <summary>
    /// String to prefix WPF HWNDs with.
    /// </summary>
    private const string PREFIX_WPF_WINDOW = "HwndWrapper[";

    /// <summary>
    /// Master type for this broker so GhostManager knows to look for the correct Ghost classes.
    /// </summary>
    private static readonly Type sBaseType = WpfMasterTypeAttributeDictionary.BaseType;

    /// <summary>
    /// The singleton instance of the WpfBrokerMain class.
    /// </summary>
    private static WpfBrokerMain sFrameworkBroker;

    /// <summary>
    /// A safe method for adding a window from the window's thread.
    /// </summary>
    private readonly SafeAddWindowDelegate mSafeAddWindowDelegate;

    /// <summary>
    /// A safe method for adding a control from its dispatcher thread.
    /// </summary>
    private readonly SafeAddControlDelegate mSafeAddControlDelegate;

    /// <summary>
    /// A safe method for removing a control from its dispatcher thread.
    /// </summary>
    private readonly SafeRemoveControlDelegate mSafeRemoveControlDelegate;

    /// <summary>
    /// A collection for tracking WPF elements hosted in a Windows Forms Host.
    /// </summary>
    private Dictionary<FrameworkElement, HostedElementInfo> mHostedElements;

    /// <summary>
    /// Gets the singleton instance of the WpfBrokerMain class.
    /// </summary>
    /// <returns>A unique instance of the WpfBrokerMain class.</returns>
    public static IFrameworkBroker GetBroker()
    {
      string methodName = "WpfBrokerMain.GetBroker";
      // The instance is created lazily on the first call, and every later call returns that same
      // object. The private constructor leaves this method as the only way to get a broker.
      if (sFrameworkBroker == null)
      {
        sFrameworkBroker = new WpfBrokerMain();
        Log.Info(methodName + ": Created instance of WpfBrokerMain");
      }

      return sFrameworkBroker;
    }

    /// <summary>
    /// Prevents a default instance of the WpfBrokerMain class from being created. 
    /// </summary>
    private WpfBrokerMain()
    {
      // Each delegate wraps the method that owns it. When a SafeAdd or SafeRemove call arrives on
      // the wrong thread, BeginInvoke re-enters the same method on the element's Dispatcher, where
      // CheckAccess then succeeds.
      mSafeAddWindowDelegate = new SafeAddWindowDelegate(SafeAddWindow);
      mSafeAddControlDelegate = new SafeAddControlDelegate(SafeAddControl);
      mSafeRemoveControlDelegate = new SafeRemoveControlDelegate(SafeRemoveControl);
      // The dictionary is keyed by element reference. AddHostedControls fills it for hosted
      // elements that are not yet loaded, and OnLoaded empties each entry once that element is
      // loaded and created.
      mHostedElements = new Dictionary<FrameworkElement, HostedElementInfo>();
    }

    /// <summary>
    /// Notify the broker a filtered method has been called on a "tracked" control.
    /// </summary>
    /// <param name="uiFramework">The framework.</param>
    /// <param name="method">The method which was invoked.</param>
    public override void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method)
    {
    }

    /// <summary>
    /// Notify the broker that a window has been created.
    /// </summary>
    /// <param name="hwnd">The hwnd of the window.</param>
    /// <param name="beforeAdapter">Is this before the windows proc adapter was added.</param>
    /// <returns>True if the handlers were registered for the window; otherwise false.</returns>
    public override bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
    {
      string methodName = $"{ClassName}.{nameof(WindowCreatedNotification)} {BrokerDescription}";

      // Only the notification sent before the window-procedure adapter is installed registers
      // handlers. The after-adapter call returns false and does nothing else.
      if (!beforeAdapter)
      {
        return false;
      }

      Log.Info(methodName + ": WPF window created " + Utilities.HwndToString(hwnd));
      // Hooks TranslatorMessageProcExDelegate to the VirtualBroker's WM_OS_IPC_INVOKE message on
      // this hwnd, with Before timing. The method returns true only when that registration
      // succeeds, so a failure is both logged and reported to the caller.
      if (!HandlerRegistration.RegisterHandlers(mPlatformBroker.VirtualBroker.RegisterHandler, hwnd, mPlatformBroker.VirtualBroker.WM_OS_IPC_INVOKE, TranslatorMessageProcExDelegate, NotifyTimingFlags.Before))
      {
        Log.Error(methodName + ": RegisterHandlers failed for WPF window " + Utilities.HwndToString(hwnd));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Notify the broker that a window is about to be destroyed.
    /// </summary>
    /// <param name="hwnd">The hwnd of the window.</param>
    /// <returns>False always as we have no interest in tracking WPF windows on hwnd level.</returns>
    public override bool WindowDestroyedNotification(IntPtr hwnd)
    {
      string methodName = "WpfBrokerMain.WindowDestroyedNotification";
      // Only logs the destruction. Untracking of WPF windows happens through
      // WindowOnClosedHandler, not at the hwnd level.
      Log.Info(methodName + ": WPF window destroyed " + Utilities.HwndToString(hwnd));
      return false;
    }

    /// <summary>
    /// Window.OnContentRendered handler.
    /// </summary>
    /// <param name="control">The WPF control.</param>
    public void WindowOnContentRenderedHandler(object control)
    {
      string methodName = $"{ClassName}.{nameof(WindowOnContentRenderedHandler)} {BrokerDescription}";
      // Senders that are not a Window are ignored without logging.
      if (control is Window window)
      {
        // WindowInteropHelper.Handle is zero while no Win32 window exists for the Window, so only
        // windows that already have an hwnd are added. A zero handle is logged as an error and the
        // window is skipped.
        IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
        if (hwnd != IntPtr.Zero)
        {
          Log.Info($"{methodName}: {window.GetType()} with {Utilities.HwndToString(hwnd)} has been rendered");
          // The call is made directly on the calling thread; SafeAddWindow itself marshals to the
          // window's Dispatcher when needed.
          SafeAddWindow(window, hwnd);
        }
        else
        {
          Log.Error($"{methodName}: Failed to retrieve HWND for {window.GetType()}");
        }
      }
    }

    /// <summary>
    /// Window.OnClosed handler.
    /// </summary>
    /// <param name="control">The WPF control.</param>
    public void WindowOnClosedHandler(object control)
    {
      if (control is Window window)
      {
        // Passes disposing as true, so any Ghost for the closing window and its children is
        // removed as disposed, unlike the false used for a removed visual child.
        SafeRemoveControl(window, true);
      }
    }

    /// <summary>
    /// Window.AddVisualChild handler.
    /// </summary>
    /// <param name="parent">The parent WPF control.</param>
    /// <param name="child">The child WPF control.</param>
    public void AddVisualChildHandler(object parent, object child)
    {
      string methodName = $"{ClassName}.{nameof(AddVisualChildHandler)} {BrokerDescription}";
      // A null child is logged and dropped. A non-null child that is not a FrameworkElement, such
      // as a bare Visual, is dropped without logging.
      if (child == null)
      {
        Log.Verbose(methodName + ": Cannot process null Visual child");
        return;
      }

      if (child is FrameworkElement element)
      {
        // The parent argument is not consulted here. The tracked parent is worked out later from
        // the visual tree in OnIsVisibleChanged.
        SafeAddControl(element);
      }
    }

    /// <summary>
    /// Window.RemoveVisualChild handler.
    /// </summary>
    /// <param name="parent">The parent WPF control.</param>
    /// <param name="child">The child WPF control.</param>
    public void RemoveVisualChildHandler(object parent, object child)
    {
      if (child is FrameworkElement element)
      {
        // Passes disposing as false because the element only left its visual parent; it may still
        // be re-added elsewhere.
        SafeRemoveControl(element, false);
      }
    }

    /// <summary>
    /// OnPropertyChanged handler.
    /// </summary>
    /// <param name="control">The control instance whose property is being changed.</param>
    /// <param name="eventArgs">A DependencyPropertyChangedEventArgs instance.</param>
    public void OnPropertyChangedHandler(object control, object eventArgs)
    {
      string methodName = $"{ClassName}.{nameof(OnPropertyChangedHandler)} {BrokerDescription}";
      // Nothing happens unless a ghost already exists for the control and Attribute mode is set,
      // so untracked controls never cost an attribute lookup.
      if (XrayMain.GhostExists(control) && XrayMain.OperationModes.IsSet(XrayOperationModes.Attribute))
      {
        // The cast assumes the hook always passes a DependencyPropertyChangedEventArgs. Any other
        // type throws InvalidCastException.
        DependencyPropertyChangedEventArgs e = (DependencyPropertyChangedEventArgs)eventArgs;
        // If there is no cached string for the property name, a warning is logged and the change
        // is not reported.
        if (!XrayMain.TryGetCachedAttributeValue(control, e.Property.Name, out string cachedValue))
        {
          Log.Warning($"{methodName}: Could not obtain cached value for {e.Property.Name} for {control?.GetType()}");
          return;
        }

        // The cached value is a string compared with the object NewValue through
        // string.Equals(object). That comparison is true only when NewValue is a string with the
        // same text. For example, a cached "True" against a boolean true is unequal, so
        // AttributeChanged is raised.
        if (!cachedValue.Equals(e.NewValue))
        {
          XrayMain.AttributeChanged(control, e.Property.Name, e.NewValue, this);
        }
      }
    }

    /// <summary>
    /// Gets the name of the remoting framework.
    /// </summary>
    public override string Name
    {
      get
      {
        return "WpfBrokerMain v80";
      }
    }

    /// <summary>
    /// Gets an array of translators which should be available for windows tracked by this broker.
    /// </summary>
    public override DotNetTranslator[] ConfiguredTranslators
    {
      get
      {
        // Each entry pairs an assembly name with a translator type, the translator assembly file
        // and a version. Several entries share one translator type but point at different files,
        // and some assembly names end with a wildcard. The entries keep this order in the returned
        // array.
        List<DotNetTranslator> translators = new List<DotNetTranslator>
        {
          CreateDotNetTranslator("PresentationFramework", "RaltaRix.Translators.DotNet.WPF.WPFTranslator", "Torrovio.Translators.DotNet.v20.WPF.dll", "3.0.0.0"),
          CreateDotNetTranslator("System.Windows.Forms", "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator", "Torrovio.Translators.DotNet.v40.WindowsForms.dll", "4.0.0.0"),
          CreateDotNetTranslator("PresentationFramework", "RaltaRix.Translators.DotNet.WPF.WPFTranslator", "Torrovio.Translators.DotNet.v40.WPF.dll", "4.0.0.0"),
          CreateDotNetTranslator("Tellevex.Iaw.Interactivity.Wpf", "RaltaRix.Translators.DotNet.WPF.RaldaLin.RaldaLinTranslator", "Torrovio.Translators.DotNet.v40.WPF.RaldaLin.dll", string.Empty),
          CreateDotNetTranslator("Infragistics3.Wpf.*", "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.WPF.Infragistics.dll", string.Empty),
          CreateDotNetTranslator("InfragisticsWPF2.*", "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v20.WPF.Infragistics.dll", string.Empty),
          CreateDotNetTranslator("InfragisticsWPF4.*", "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.WPF.Infragistics.dll", string.Empty),
          CreateDotNetTranslator("InfragisticsWPF.*", "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v80.WPF.Infragistics.dll", string.Empty),
          CreateDotNetTranslator("PresentationFramework", "RaltaRix.Translators.DotNet.WPF.WPFTranslator", "Torrovio.Translators.DotNet.v80.WPF.dll", "8.0.0.0")
        };

        // A new list and array are built on every read of the property, so callers may modify the
        // result without affecting later reads.
        return translators.ToArray();
      }
    }

    /// <summary>
    /// Determines whether the given class name belongs to a framework window (not a valid named application window).
    /// </summary>
    /// <param name="hwnd">The hwnd of the window to inspect.</param>
    /// <param name="className">The window's classname.</param>
    /// <returns>True if yes, otherwise false.</returns>
    public override bool IsFrameworkWindow(IntPtr hwnd, string className)
    {
      // Decides purely on the class-name prefix, and the hwnd is not used. For example,
      // "HwndWrapper[abc" yields true and "Button" yields false. A null className throws.
      return className.StartsWith(PREFIX_WPF_WINDOW);
    }

    /// <summary>
    /// The given WPF Control is removed from tracking based on the app creating stopping without graceful cleanup.
    /// </summary>
    /// <param name="o">The object to be untracked.</param>
    /// <returns>True if the control was tracked.</returns>
    public override bool UntrackControl(object o)
    {
      string methodName = $"{ClassName}.{nameof(UntrackControl)} {BrokerDescription}";
      // Detaching OnIsVisibleChanged stops a deferred element from being added when it later
      // becomes visible. Removing a handler that was never attached is harmless in .NET, so every
      // FrameworkElement returns true; any other object returns false.
      if (o is FrameworkElement element)
      {
        element.IsVisibleChanged -= OnIsVisibleChanged;

        Log.Verbose($"{methodName}: {element.GetType()} with ID {GetIdFromObject(element, false)} is no longer tracked");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Gets the hwnd of the top-level windows which contains the given object.
    /// </summary>
    /// <param name="objectId">Objet for which to get the top-level hwnd of the window containing.</param>
    /// <returns>The hwnd of the top-level window containing the given object; otherwise 0.</returns>
    public override IntPtr GetTopLevelHwndForObject(ulong objectId)
    {
      string methodName = $"{ClassName}.{nameof(GetTopLevelHwndForObject)} {BrokerDescription}";
      // A missing id is logged and yields IntPtr.Zero before any visual lookup is attempted.
      object o = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId);
      if (o == null)
      {
        Log.Warning($"{methodName}: Could not find control with ID {objectId}");
        return IntPtr.Zero;
      }

      object control = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId);
      if (control is Visual visual)
      {
        // The element's PresentationSource must be an HwndSource, and its handle must be a
        // top-level window the platform broker already tracks. Otherwise the method falls through
        // to the warning and returns zero, which makes AddVirtualControl skip the control.
        if (PresentationSource.FromVisual(visual) is System.Windows.Interop.HwndSource hwndSource && mPlatformBroker.IsTopLevelWindowTracked(hwndSource.Handle))
        {
          return hwndSource.Handle;
        }
      }

      Log.Warning($"{methodName}: Could not find top-level HWND for {o.GetType()} with ID {objectId}.");
      return IntPtr.Zero;
    }

    /// <summary>
    /// Add the controls hosted by the given host control.
    /// </summary>
    /// <param name="host">The host control object.</param>
    /// <param name="parentUri">The parent IpcUri of the host.</param>
    /// <param name="hwnd">The hwnd of the host's top-level window.</param>
    /// <returns>True if the hosted controls of the given host were added successfully; otherwise false.</returns>
    public override bool AddHostedControls(object host, IpcUri parentUri, IntPtr hwnd)
    {
      string methodName = $"{ClassName}.{nameof(AddHostedControls)} {BrokerDescription}";
      // The host is inspected by reflection for a public property named Child, so any host type
      // exposing that property works. A host without it is logged as an error and yields false.
      PropertyInfo prop = host.GetType().GetProperty("Child");
      if (prop != null)
      {
        object child = prop.GetValue(host, new object[0]);
        if (child is FrameworkElement element)
        {
          // Sometimes the Child is not loaded and so will not have the children;
          // so keep track of the not loaded elements in a map 
          // and when one goes through the OnLoaded handler, check the map and create the virtual control.
          if (element.IsLoaded)
          {
            // An element that is already loaded has its visual children available, so its virtual
            // subtree is created at once under the host's parent uri and hwnd.
            CreateVirtualControl(element, parentUri, hwnd);
            Log.Info($"{methodName}: Add hosted {child?.GetType()} with parent {parentUri.ToString()} on {Utilities.HwndToString(hwnd)}");
          }
          else
          {
            // The ContainsKey check avoids the ArgumentException that Dictionary.Add throws on a
            // duplicate key. When the same element is offered twice, the first parent uri and hwnd
            // are kept.
            if (!mHostedElements.ContainsKey(element))
            {
              mHostedElements.Add(element, new HostedElementInfo(parentUri, hwnd));
            }

            // Each call for an unloaded element subscribes OnLoaded again. OnLoaded removes the
            // dictionary entry the first time it creates the control, so later Loaded invocations
            // find no entry and do nothing.
            element.Loaded += OnLoaded;
          }

          // Returns true both when the subtree was created now and when its creation was deferred
          // to OnLoaded.
          return true;
        }

        Log.Warning($"{methodName}: Unknown child {child?.GetType()} with parent {parentUri.ToString()} on {Utilities.HwndToString(hwnd)}");
      }
      else
      {
        Log.Error($"{methodName}: Could not get Child property for {host.GetType()} with parent {parentUri.ToString()} on {Utilities.HwndToString(hwnd)}");
      }

      return false;
    }

    /// <summary>
    /// Remove the controls hosted by the given host control.
    /// </summary>
    /// <param name="host">The host control object.</param>
    public override void RemoveHostedControls(object host)
    {
      string methodName = $"{ClassName}.{nameof(RemoveHostedControls)} {BrokerDescription}";
      // Uses the same reflective Child lookup as AddHostedControls. Only a FrameworkElement child
      // is removed, and RemoveVirtualControl then recurses through its supported descendants.
      PropertyInfo prop = host.GetType().GetProperty("Child");
      if (prop != null)
      {
        object child = prop.GetValue(host, new object[0]);

        if (child is FrameworkElement element)
        {
          Log.Info($"{methodName}: Remove hosted {child?.GetType()} with ID {GetIdFromObject(child, false)} on host {host.GetType()}");
          RemoveVirtualControl(element);
          return;
        }

        Log.Warning($"{methodName}: Unknown child {child?.GetType()} on host {host.GetType()}");
      }
      else
      {
        Log.Error($"{methodName}: Could not get Child property for host {host.GetType()}");
      }
    }

    /// <summary>
    /// Gets the default Xray framework name for this broker.
    /// </summary>
    public override string FrameworkName
    {
      get
      {
        return "WPF";
      }
    }

    /// <summary>
    /// Gets a unique identifier for the container which uses all the contianer's individual identifier values. 
    /// </summary>
    /// <param name="control">The container whose children are unique among theirselves.</param>
    /// <returns>The container's unique identifier string.</returns>
    public override string GetContainerUniqueIdentifier(object control)
    {
      // The id is the control's id values joined with ";". For example, values "Grid" and "main"
      // give "Grid;main", and a sibling with the same values produces the same string.
      string delimeter = ";";
      if (control is FrameworkElement)
      {
        string[] controlIdValues = GetControlIdValues(control);
        string containerId = string.Join(delimeter, controlIdValues);

        // Provide support for duplicated controls.
        if (XrayMain.OperationModes.IsSet(XrayOperationModes.Ghost))
        {
          // Windows and UserControls return their id without the sibling scan, so they are never
          // marked as duplicates.
          if (IsFrameworkContainer(control) || control is UserControl)
          {
            return containerId;
          }

          object parent = null;
          // Siblings are the supported Ghost children of the control's supported Ghost parent, not
          // necessarily its direct visual parent.
          GetSupportedGhostParent(control as FrameworkElement, ref parent);
          var children = GetChildControls(parent);
          foreach (object child in children)
          {
            if (child != control)
            {
              string[] childIdValues = GetControlIdValues(child);
              string childId = string.Join(delimeter, childIdValues);
              // When a different sibling yields the same joined id, that id is added once to the
              // parent ghost's InvalidChildIds. The control still returns the id unchanged, so
              // callers must consult that list to detect ambiguity.
              if (containerId.Equals(childId))
              {
                Ghost ghost = GhostList.GetGhost(parent);
                if (ghost != null)
                {
                  if (!ghost.InvalidChildIds.Contains(containerId))
                  {
                    ghost.InvalidChildIds.Add(containerId);
                  }
                }
              }
            }
          }
        }

        return containerId;
      }

      // Non-FrameworkElement objects get a readable message instead of an id built from id values.
      return control.GetType().Name + " is not a FrameworkElement";
    }

    /// <summary>
    /// Gets a default label given a control object.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <returns>A default label or (null) if not available.</returns>
    public override string GetDefaultLabel(object control)
    {
      // The label starts as "(null)" for a null control, then becomes the type name. An element's
      // Name replaces it entirely; otherwise up to five characters of text are appended. For
      // example, an unnamed Button whose Content is "Submit Order" gets "Button" plus "Submi",
      // which is "ButtonSubmi".
      string defaultLabel = "(null)";
      if (control != null)
      {
        defaultLabel = control.GetType().Name;
        if (control is FrameworkElement element)
        {
          if (!string.IsNullOrEmpty(element.Name))
          {
            defaultLabel = element.Name;
          }
          else
          {
            string teststring = string.Empty;

            // TextBoxBase has its own implementation of Text returning a char[] which is not a string so don't search for it that way.
            if (!(element is System.Windows.Controls.Primitives.TextBoxBase))
            {
              // The Text property is found by reflection, so any element type exposing Text
              // participates. The "as string" cast turns a non-string value into an empty string.
              PropertyInfo p = element.GetType().GetProperty("Text");
              if (p != null)
              {
                teststring = p.GetValue(element, new object[0]) as string ?? string.Empty;
              }
            }

            if (string.IsNullOrEmpty(teststring))
            {
              // using the current element to get the content property value
              // because it could be overriden and not work if using p
              if (element is ContentControl cc)
              {
                // Content is used only when Text gave nothing and the Content is itself a string.
                // Element content, such as an Image, adds no text.
                if (cc.Content is string s)
                {
                  teststring = s;
                }
              }
            }

            // Text of five characters or fewer is appended whole. For example, "OK" turns "Button"
            // into "ButtonOK".
            if (teststring.Length <= 5)
            {
              defaultLabel += teststring;
            }
            else
            {
              defaultLabel += teststring.Substring(0, 5);
            }
          }
        }
      }

      return defaultLabel;
    }

    /// <summary>
    /// Gets the automation object id of the given control.
    /// </summary>
    /// <param name="control">The control whose automation id is sought.</param>
    /// <returns>The id of the given control.</returns>
    public override ulong GetAutomationObjectId(object control)
    {
      // This lookup passes true to the platform broker, while the other id lookups in this class
      // pass false.
      return mPlatformBroker.GetIdFromObject(control, true);
    }

    /// <summary>
    /// Determines whether the specified object is a top-level window.
    /// </summary>
    /// <param name="control">The object.</param>
    /// <returns>True if the object is a top-level window; otherwise false.</returns>
    public override bool IsTopLevel(object control)
    {
      return control is Window;
    }

    /// <summary>
    /// Determines whether the specified object is a container.
    /// </summary>
    /// <param name="control">The object.</param>
    /// <returns>True if the object is a container; otherwise false.</returns>
    public override bool IsContainer(object control)
    {
      // Panels are always containers. Controls are checked against an explicit list and then
      // against IsSupportedVirtualControlContainer. Any other FrameworkElement is not a container.
      if (!(control is FrameworkElement))
      {
        return false;
      }

      if (control is Panel)
      {
        return true;
      }

      if (control is Control)
      {
        if (control is Window)
        {
          return true;
        }

        if (control is UserControl)
        {
          return true;
        }

        if (control is TabControl)
        {
          return true;
        }

        if (control is HeaderedContentControl)
        {
          return true;
        }

        if (control is ToolBar)
        {
          return true;
        }

        // PasswordBox is not a TextBoxBase, so without this check it would reach
        // IsSupportedVirtualControlContainer and be reported as a container.
        if (control is PasswordBox)
        {
          // Treat PasswordBox as non-container control so it doesn't try to look at child not (there are no children).
          return false;
        }

        // Any Control not on the exclusion list counts as a container. For example, a Button is
        // not excluded, so it returns true here, whereas a CheckBox is excluded and returns false.
        if (IsSupportedVirtualControlContainer(control))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether the specified object is a container that is suppose to always have a Ghost created (i.e. for Search).
    /// </summary>
    /// <param name="control">The object.</param>
    /// <returns>True if the object is a container that is suppose to always have a Ghost created; otherwise false.</returns>
    public override bool IsFrameworkContainer(object control)
    {
      // Only Windows qualify, and both GetContainerUniqueIdentifier and IsCompatible use this to
      // treat windows as always unique.
      return control is Window;
    }

    /// <summary>
    /// Gets the .Net underlying type name of the given object.
    /// </summary>
    /// <param name="control">The origianl control whose underlying type name is sought.</param>
    /// <param name="realTypeName">The local type name determined by look at the underlying content, otherwise an empty string.</param>
    /// <returns>True if the local type name was determined, otherwise false.</returns>
    public override bool GetUnderlyingTypeName(object control, out string realTypeName)
    {
      realTypeName = string.Empty;
      // Only containers that are ContentControls with non-null Content are inspected. The type of
      // the Content, not of the control itself, is checked against the type attribute dictionary.
      if (IsContainer(control) && control is ContentControl cc && cc.Content != null)
      {
        // get the type name to determine if the Ghost for the "normal" type would be different.
        Type cType = cc.Content.GetType();
        string dictName = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(this).GetSupportedTypeName(cType);
        // When the supported name for the content type differs from its full name, that full name
        // is reported as the real type and true is returned. When the two names match, false is
        // returned and realTypeName stays empty.
        if (!dictName.Equals(cType.FullName))
        {
          realTypeName = cType.FullName;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether the specified ghost is compatible with the given object.
    /// </summary>
    /// <param name="ghost">The ghost to check.</param>
    /// <param name="instance">The object instance toc check the ghost for compatibilty.</param>
    /// <returns>True is the ghost is compatibile with the object, otherwise false.</returns>
    public override bool IsCompatible(Ghost ghost, object instance)
    {
      // The checks run in order: the element type, the ghost's assigned instance, the exact full
      // type name, windows and UserControls, relative geometry, and finally CompareInstance.
      if (!(instance is FrameworkElement control))
      {
        return false;
      }

      // check if this is the instance the ghost points to
      if (ghost.InstanceAssigned(instance))
      {
        return true;
      }

      string typeName = instance.GetType().FullName;
      // The comparison is an exact match on the full type name, so a subclass of the ghost's
      // recorded type is incompatible.
      if (!ghost.RealTypeName.Equals(typeName))
      {
        return false;
      }

      if (IsFrameworkContainer(instance) || instance is UserControl)
      {
        return true;
      }

      // Container Types will use Child Behavior to evaluate.
      // Only evaluate the geometry if the child behavior is by position so the instance is not tracked.
      // Evaluating the geometry when the instance is tracked will prevent the use from being able to move or resize controls (especially in WFA)
      if (ghost.Parent.ContainerChildBehavior == ContainerChildBehavior.Relative)
      {
        // GetRect fails when no Visual ghost parent is found, and the instance is then
        // incompatible without reaching CompareInstance.
        if (!GetRect(instance, out ControlRect controlRect))
        {
          return false;
        }

        // Containment is tested both ways through ControlRect.Contains. For example, a ghost rect
        // of (0,0,100,20) and an instance rect of (0,0,100,20) match either way.
        if (ghost.ControlRect.Contains(controlRect) || controlRect.Contains(ghost.ControlRect))
        {
          if (!ghost.HasInstance)
          {
            return true;
          }
        }
      }

      if (!ghost.CompareInstance(instance))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether the specified control has children.
    /// </summary>
    /// <param name="container">Control that might have children.</param>
    /// <returns>True if the control has supported children; otherwise false.</returns>
    public override bool HasChildControls(object container)
    {
      if (container is FrameworkElement element)
      {
        // Non-container elements are never asked for children, so the flattened search in
        // GetSupportedGhostChildren runs only for containers.
        if (IsContainer(element))
        {
          List<object> children = new List<object>();
          GetSupportedGhostChildren(container, ref children);
          if (children.Count > 0)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the child controls of the given container.
    /// </summary>
    /// <param name="container">Container control whose children are sought.</param>
    /// <returns>Array of objects representing the children of the container control.</returns>
    public override object[] GetChildControls(object container)
    {
      List<object> children = new List<object>();
      // The same flattened Ghost-children search is used here, so unsupported intermediate
      // elements are skipped and their supported descendants are returned in their place.
      GetSupportedGhostChildren(container, ref children);
      return children.ToArray();
    }

    /// <summary>
    /// Gets the parent control of the given control.
    /// </summary>
    /// <param name="instance">Control whose parent is sought.</param>
    /// <returns>The parent of the given control</returns>
    public override object GetParent(object instance)
    {
      object parent = null;
      // Returns the nearest supported Ghost ancestor, which may be null or a non-FrameworkElement
      // object when the visual walk runs out.
      GetSupportedGhostParent(instance, ref parent);
      return parent;
    }

    /// <summary>
    /// Determines whether the given instance is visible.
    /// </summary>
    /// <param name="instance">The object whose visibility is sought.</param>
    /// <returns>True if the instance is visible; otherwise false.</returns>
    public override bool IsVisible(object instance)
    {
      // Objects that are not a FrameworkElement are reported as not visible.
      return instance is FrameworkElement element ? element.IsVisible : false;
    }

    /// <summary>
    /// Defers the tracking of this control until it becomes visible.
    /// </summary>
    /// <param name="instance">The control to defer tracking for until it becomes visible.</param>
    public override void DeferToVisible(object instance)
    {
      if (instance is FrameworkElement element)
      {
        // The subscription ends on its own: OnIsVisibleChanged detaches itself the first time the
        // element is visible.
        element.IsVisibleChanged += OnIsVisibleChanged;
      }
    }

    /// <summary>
    /// Gets the child controls of the given control and their relative position.
    /// Child controls are those that would be used by a Ghost object.
    /// </summary>
    /// <param name="container">The container control to get the child controls for.</param>
    /// <param name="width">Width of the container.</param>
    /// <param name="height">Height of the container.</param>
    /// <returns>A dictionary mapping child controls to their relative positions.</returns>
    public override Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height)
    {
      // Both sizes stay at -1 and the dictionary stays empty when the container is not a
      // FrameworkElement.
      width = -1;
      height = -1;
      Dictionary<object, ControlRect> children = new Dictionary<object, ControlRect>();
      if (container is FrameworkElement element)
      {
        // The casts truncate the actual sizes. For example, an ActualWidth of 120.7 becomes 120.
        width = (int)element.ActualWidth;
        height = (int)element.ActualHeight;

        var childrenList = GetChildControls(element);
        foreach (var child in childrenList)
        {
          // Children whose GetRect fails are left out rather than given an empty rectangle.
          if (child is FrameworkElement childElement && GetRect(childElement, out ControlRect rect))
          {
            children.Add(childElement, rect);
          }
        }
      }

      return children;
    }

    /// <summary>
    /// Gets the position and scaling of the given control instance relative to its container.
    /// </summary>
    /// <param name="instance">The instance whose position and scaling is sought.</param>
    /// <param name="rect">The container of the given control.</param>
    /// <returns>True if the container can be determined and the position and scale information was obtained for the given instance; otherwise false.</returns>
    public override bool GetRect(object instance, out ControlRect rect)
    {
      // The rect stays ControlRect.Empty whenever false is returned.
      rect = ControlRect.Empty;

      if (instance is FrameworkElement element)
      {
        object parent = null;
        GetSupportedGhostParent(element, ref parent);
        if (parent is Visual parentVisual)
        {
          // The origin is transformed into the coordinates of the Ghost parent, which may be
          // several visual levels up. For example, an element drawn 10 right and 30 down inside
          // that parent yields a rect at (10, 30) with its actual width and height.
          Point upperLeft = element.TransformToAncestor(parentVisual).Transform(new Point(0f, 0f));
          rect = new ControlRect(upperLeft.X, upperLeft.Y, element.ActualWidth, element.ActualHeight);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Populate the delegate dictionary with framework specific attribute retrieval methods.
    /// </summary>
    protected override void AddAttributeDelegates()
    {
      // Each key is an attribute name exposed for this framework, mapped to a SyntheticAttributes
      // getter. Dictionary.Add throws on a duplicate key, so each name may appear only once.
      mAttributeDelegates.Add("Real Type Name", SyntheticAttributes.GetRealTypeName);
      mAttributeDelegates.Add("Child Names", SyntheticAttributes.GetChildNames);
      mAttributeDelegates.Add("Child Count", SyntheticAttributes.GetChildCount);
      mAttributeDelegates.Add("Initial Text", SyntheticAttributes.GetInitialText);
      mAttributeDelegates.Add("Content Text", SyntheticAttributes.GetContentText);
      mAttributeDelegates.Add("Header Text", SyntheticAttributes.GetHeaderText);
      mAttributeDelegates.Add("Image Path", SyntheticAttributes.GetImagePath);
      mAttributeDelegates.Add("Z-Order", SyntheticAttributes.GetZOrder);
      mAttributeDelegates.Add("Dock", SyntheticAttributes.GetDock);
      mAttributeDelegates.Add("Child Index", SyntheticAttributes.GetChildIndex);
      mAttributeDelegates.Add("Row", SyntheticAttributes.GetRow);
      mAttributeDelegates.Add("Row Span", SyntheticAttributes.GetRowSpan);
      mAttributeDelegates.Add("Column", SyntheticAttributes.GetColumn);
      mAttributeDelegates.Add("Column Span", SyntheticAttributes.GetColumnSpan);
      mAttributeDelegates.Add("Automation Id", SyntheticAttributes.GetAutomationId);
      mAttributeDelegates.Add("Help Text", SyntheticAttributes.GetHelpText);
      mAttributeDelegates.Add("Labeled By", SyntheticAttributes.GetLabeledBy);
      mAttributeDelegates.Add("Access Key", SyntheticAttributes.GetAccessKey);
    }

    /// <summary>
    /// Object used to keep track of controls hosted in a Windows Forms Host before they are resolved.
    /// </summary>
    private class HostedElementInfo
    {
      /// <summary>
      /// The parent uri and hwnd are captured when AddHostedControls defers an unloaded element,
      /// and OnLoaded reads them back to create the element.
      /// </summary>
      internal IpcUri ParentUri { get; }

      internal IntPtr Hwnd { get; }

      internal HostedElementInfo(IpcUri parentUri, IntPtr hwnd)
      {
        ParentUri = parentUri;
        Hwnd = hwnd;
      }
    }

    /// <summary>
    /// Delegate used to safely add a control to its tracked state.
    /// </summary>
    /// <param name="element">The control to add.</param>
    private delegate void SafeAddControlDelegate(FrameworkElement element);

    /// <summary>
    /// Delegate used to safely add a window to its tracked state.
    /// </summary>
    /// <param name="window">The window to add.</param>
    /// <param name="hwnd">The window's hwnd.</param>
    private delegate void SafeAddWindowDelegate(Window window, IntPtr hwnd);

    /// <summary>
    /// Delegate used to safely remove a control from its tracked state.
    /// </summary>
    /// <param name="element">The control to remove.</param>
    /// <param name="disposing">True if the object is being disposed, otherwise false.</param>
    private delegate void SafeRemoveControlDelegate(FrameworkElement element, bool disposing);

    /// <summary>
    /// Use the control's dispatcher thread to safely add the window to its tracked state, and track window loop.
    /// </summary>
    /// <param name="window">Window being added</param>
    /// <param name="hwnd">The window from, raising event</param>
    private void SafeAddWindow(Window window, IntPtr hwnd)
    {
      // On the window's own Dispatcher thread, the Xray form-load notice is given first when
      // enabled. The top-level hwnd is then registered before the window's virtual subtree is
      // created with an empty parent uri.
      if (window.Dispatcher.CheckAccess())
      {
        if (XrayVisionEnabled)
        {
          XrayMain.FormLoaded(window, sBaseType, this);
        }

        AddTopLevelHwnd(hwnd, window);
        // The hwnd is passed in directly, so the window's subtree is created without the
        // GetTopLevelHwndForObject lookup used by AddVirtualControl.
        CreateVirtualControl(window, IpcUri.Empty, hwnd);
      }
      else
      {
        // The returned operation is discarded, so the call returns at once and the add runs later
        // on the window's Dispatcher.
        _ = window.Dispatcher.BeginInvoke(mSafeAddWindowDelegate, new object[] { window, hwnd });
      }
    }

    /// <summary>
    /// Use the control's dispatcher thread to safely add the control to its tracked state.
    /// </summary>
    /// <param name="element">Control being added.</param>
    private void SafeAddControl(FrameworkElement element)
    {
      string methodName = $"{ClassName}.{nameof(SafeAddControl)} {BrokerDescription}";
      if (element.Dispatcher.CheckAccess())
      {
        // Support is judged by Ghost rules when Xray vision is on and by virtual-control rules
        // otherwise. IsSupportedGhost also accepts containers that are not virtual controls.
        bool supported = XrayVisionEnabled ? IsSupportedGhost(element) : IsSupportedVirtualControl(element);
        if (supported)
        {
          if (element.IsVisible)
          {
            // The handler is called directly with default event args because it reads only the
            // sender and its IsVisible.
            OnIsVisibleChanged(element, default);
          }
          else
          {
            // An element that is hidden when added is handled on its first visibility change
            // instead.
            element.IsVisibleChanged += OnIsVisibleChanged;
          }
        }
      }
      else
      {
        // Asynchronous re-entry means the element may have changed visibility or been removed by
        // the time the add runs.
        _ = element.Dispatcher.BeginInvoke(mSafeAddControlDelegate, new object[] { element });
      }
    }

    /// <summary>
    /// Use the control's dispatcher thread to safely remove the control from its tracked state.
    /// </summary>
    /// <param name="element">Control being removed.</param>
    /// <param name="disposing">Control is being disposed.</param>
    private void SafeRemoveControl(FrameworkElement element, bool disposing)
    {
      string methodName = $"{ClassName}.{nameof(SafeRemoveControl)} {BrokerDescription}";
      // On the element's Dispatcher thread, ghost removal comes before virtual removal, both
      // recursing through children.
      if (element.Dispatcher.CheckAccess())
      {
        if (XrayVisionEnabled)
        {
          RemoveGhost(element, disposing);
        }

        RemoveVirtualControl(element);
      }
      else
      {
        // Like the add path, this queues the removal asynchronously and returns before it runs.
        _ = element.Dispatcher.BeginInvoke(mSafeRemoveControlDelegate, new object[] { element, disposing });
      }
    }

    /// <summary>
    /// Window.OnIsVisibleChanged handler.
    /// </summary>
    /// <param name="sender">The control instance.</param>
    /// <param name="e">A DependencyPropertyChangedEventArgs instance.</param>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      string methodName = $"{ClassName}.{nameof(OnIsVisibleChanged)} {BrokerDescription}";
      // Both the IsVisibleChanged event and SafeAddControl reach this handler. Events where the
      // element became hidden leave the subscription in place, so the element is handled once it
      // turns visible.
      if (sender is FrameworkElement control && control.IsVisible)
      {
        if (XrayVisionEnabled && IsSupportedGhost(control))
        {
          object parent = null;
          GetSupportedGhostParent(control, ref parent);
          // The ghost is added under the nearest supported Ghost parent that already has a ghost.
          if (XrayMain.GhostExists(parent))
          {
            AddGhost(parent, control);
          }
          else
          {
            // With GhostList version 1, a TabItem's Ghost parent is its logical parent. If that
            // has no ghost, the element's own logical Parent is tried as a fallback.
            if (XrayMain.GhostExists(control.Parent))
            {
              // The only time GetSupportedGhostParent would not return a tracked control is because of the TabItem check.
              // This check is only relevant for version one default ghost processing behavior.
              if (GhostList.Version.Equals(1))
              {
                AddGhost(control.Parent, control);
              }
            }
          }
        }

        // The virtual-control path runs regardless of the Ghost outcome, so an element can join
        // both trees in the same pass.
        if (IsSupportedVirtualControl(control))
        {
          object parent = null;
          GetSupportedVirtualControlParent(control, ref parent);

          Log.Verbose($"{methodName}: {control.GetType()} was added to {parent?.GetType()}");
          AddVirtualControl(control, parent);
        }
        else
        {
          Log.Info($"{methodName}: {control.GetType()} is not a supported type");
        }

        // Detaching after the first visible pass makes the add happen once, and UntrackControl
        // relies on the same detachment.
        control.IsVisibleChanged -= OnIsVisibleChanged;
      }
    }

    /// <summary>
    /// Handles the Loaded event for Window and Control instances.
    /// This is used to handle Windows Forms Hosts' children WPF elements.
    /// </summary>
    /// <param name="sender">The control instance.</param>
    /// <param name="e">Args for the event.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      string methodName = $"{ClassName}.{nameof(OnLoaded)} {BrokerDescription}";
      // Only elements recorded by AddHostedControls and now loaded are handled; other Loaded
      // events are ignored.
      if (sender is FrameworkElement element && element.IsLoaded && mHostedElements.ContainsKey(element))
      {
        IpcUri parent = mHostedElements[element].ParentUri;
        IntPtr hwnd = mHostedElements[element].Hwnd;
        CreateVirtualControl(element, parent, hwnd);
        Log.Info($"{methodName}: Add hosted {element.GetType()} with parent {parent} on {Utilities.HwndToString(hwnd)}");

        // Removing the entry after creation means later Loaded events for this element do nothing.
        mHostedElements.Remove(element);
      }
    }

    /// <summary>
    /// Adds the given control and its not tracked children to the virtual tracking structures.
    /// </summary>
    /// <param name="control">The object to track.</param>
    /// <param name="parent">The control's parent.</param>
    private void AddVirtualControl(object control, object parent)
    {
      string methodName = $"{ClassName}.{nameof(AddVirtualControl)} {BrokerDescription}";
      // An already tracked control is skipped, and so are its children, since CreateVirtualControl
      // is never reached.
      if (VirtualControlExists(control))
      {
        Log.Verbose($"{methodName}: {control.GetType()} is already tracked");
        return;
      }

      // A control is added only under a parent that is itself tracked or is a Window. Otherwise
      // the control waits until its parent is created, which then adds its children recursively.
      if (!VirtualControlExists(parent) && !(parent is Window))
      {
        Log.Info($"{methodName}: Skipping {control.GetType()} as it's parent {parent?.GetType()} is not tracked");
        return;
      }

      // Children of excluded containers, such as a ListBox or a TextBoxBase, are never created as
      // separate virtual controls.
      if (!IsSupportedVirtualControlContainer(parent))
      {
        Log.Verbose($"{methodName}: Skipping {control.GetType()} as it's parent {parent?.GetType()} is not a supported container");
        return;
      }

      IpcUri parentUri = GetUri(parent);
      
      Log.Verbose($"{methodName}: {control.GetType()} will be added to parent {parentUri.ToString()}");

      // For a TabControl, set the parent as the selected tab, if applicable.
      if (parent is TabControl tc && !(control is TabItem))
      {
        if (tc.SelectedItem is TabItem ti)
        {
          IpcUri tiUri = GetUri(ti);
          if (!tiUri.IsEmpty)
          {
            parentUri = tiUri;
            Log.Verbose($"{methodName}: {control.GetType()} parent is the selected tab {parentUri.ToString()}");
          }
        }
      }

      // The hwnd is found from the parent's id. If the parent's top-level window is not tracked,
      // zero is returned and the control is not created.
      IntPtr hwnd = GetTopLevelHwndForObject(GetIdFromObject(parent, false));
      if (hwnd != IntPtr.Zero)
      {
        Log.Info($"{methodName}: Creating VirtualControl for {control?.GetType()} with top-level HWND {Utilities.HwndToString(hwnd)}");
        CreateVirtualControl(control, parentUri, hwnd);
      }
    }

    /// <summary>
    /// Creates the virtual control for the given control and its children.
    /// </summary>
    /// <param name="control">The control to create a virtual control for.</param>
    /// <param name="parentUri">The parent's uri.</param>
    /// <param name="hwnd">Hwnd.</param>
    private void CreateVirtualControl(object control, IpcUri parentUri, IntPtr hwnd)
    {
      string methodName = $"{ClassName}.{nameof(CreateVirtualControl)} {BrokerDescription}";
      if (control is FrameworkElement element)
      {
        ulong eid = 0;
        // The uri starts as the parent's uri and is replaced only when this element gets its own.
        // Children of an unsupported element are therefore attached to the nearest created
        // ancestor. For example, an unsupported Grid under a Window with uri W gives its Buttons
        // the parent W.
        IpcUri uri = parentUri;
        if (IsSupportedVirtualControl(element))
        {
          if (!VirtualControlExists(element))
          {
            if (element is System.Windows.Controls.MenuItem)
            {
              return;
            }

            // WPF allows for a WindowsFormHost control to be added in the Visual Tree but that Winform control isn't added to the VirtualWindow map.
            // That's why instead of calling the VirtualBroker to create the needed IpcUri for the WinformHost and continuing through the if-statement again,
            // we are calling CreateWindowsFormControls(...) so it can create the needed IpcUri itself and send back a call to this method to finish off the creation logic.
            if (element is WFHost host)
            {
              // The host's virtual control is not created here. The WinForms broker creates the
              // hosted controls with the host's parent uri and may call back into
              // AddHostedControls.
              Log.Info($"{methodName}: Create the hosted children of {element.GetType()}");
              CreateWindowsFormsControls(host, parentUri, hwnd);
              return;
            }

            // The object id becomes the last part of the uri; the process id, broker id and
            // translator id precede it.
            eid = mPlatformBroker.VirtualBroker.GetObjectId(element);
            CVirtualControlTranslator translator = mPlatformBroker.TranslatorManager.GetTranslator(element);
            if (translator != null)
            {
              ulong tid = mPlatformBroker.VirtualBroker.GetTranslatorId(translator);
              uri = new IpcUri(mPlatformBroker.VirtualBroker.ProcessId, mPlatformBroker.VirtualBroker.BrokerId, tid, eid);
              // The notification carries the new uri, its parent uri, the translator's interface
              // and target type names, and the element's type name and version, all tied to the
              // top-level hwnd.
              mPlatformBroker.VirtualBroker.SendControlCreatedNotification(
                hwnd,
                uri,
                parentUri,
                translator.VirtualInterfaceTypeName(element),
                translator.TargetTypeName(element),
                TypeHelper.GetTypeName(element),
                TypeHelper.GetVersion(element));
              // The uri is linked to the top-level hwnd right after the created notification is
              // sent.
              mPlatformBroker.VirtualBroker.AssociateControlWithHwnd(uri, hwnd);

              // Translator event subscriptions start only after the control is announced, and
              // RemoveVirtualControl undoes them through UnSubscribeToEvents.
              translator.SubscribeToEvents(element);

              if (XrayVisionEnabled)
              {
                XrayMain.AssignTargetTypeName(element, translator.TargetTypeName(element));
              }
            }
            else
            {
              // Without a translator, uri keeps the parent's value, so this element's children
              // attach to the parent instead.
              Log.Warning($"{methodName}: Could not find Translator for {element.GetType()} with ID {eid}");
            }
          }
          else
          {
            Log.Info($"{methodName}: Created notification for {element.GetType()} with ID {GetIdFromObject(element, false)} has already been sent");
          }
        }

        // Children are visited even when this element was already tracked or is unsupported.
        // CreateVirtualControlChildren then skips each child that already exists.
        if (IsSupportedVirtualControlContainer(element))
        {
          CreateVirtualControlChildren(element, uri, hwnd);
        }
      }
    }

    /// <summary>
    /// Creates the virtual control representation for all supported children of the given control.
    /// </summary>
    /// <param name="control">The control object.</param>
    /// <param name="parentUri">The parent of the control.</param>
    /// <param name="hwnd">The hwnd the control is on.</param>
    private void CreateVirtualControlChildren(FrameworkElement control, IpcUri parentUri, IntPtr hwnd)
    {
      string methodName = $"{ClassName}.{nameof(CreateVirtualControlChildren)} {BrokerDescription}";
      // Children are counted in the visual tree, so an element whose template has not produced
      // visuals has zero and returns early. In that case a TabControl's tabs are not created
      // either.
      int childCount = VisualTreeHelper.GetChildrenCount(control);
      Log.Verbose($"{methodName}: {control.GetType()} with parent {parentUri.ToString()} has {childCount} children");
      if (childCount == 0)
      {
        return;
      }

      if (control is TabControl tabControl)
      {
        // Tabs are created under the TabControl's uri. Items without a generated TabItem container
        // are skipped because ContainerFromItem gives no TabItem.
        foreach (var item in tabControl.Items)
        {
          if (tabControl.ItemContainerGenerator.ContainerFromItem(item) is TabItem tab)
          {
            Log.Verbose($"{methodName}: Create tab {tab.GetType()} for {control.GetType()}");
            CreateVirtualControl(tab, parentUri, hwnd);
          }
        }

        // After the tabs exist, the parent uri for the remaining visual children becomes the
        // selected tab's uri.
        if (tabControl.SelectedItem is TabItem ti)
        {
          IpcUri tiUri = GetUri(ti);
          if (!tiUri.IsEmpty)
          {
            parentUri = tiUri;
            Log.Verbose($"{methodName}: {control.GetType()} parent is the selected tab {parentUri.ToString()}");
          }
        }
      }

      for (int n = 0; n < childCount; n++)
      {
        if (VisualTreeHelper.GetChild(control, n) is FrameworkElement child)
        {
          // Already tracked children are logged and skipped, which stops their subtrees from being
          // recreated.
          if (!VirtualControlExists(child))
          {
            CreateVirtualControl(child, parentUri, hwnd);
          }
          else
          {
            Log.Verbose($"{methodName}: {child.GetType()} with parent {parentUri.ToString()} is already tracked");
          }
        }
      }
    }

    /// <summary>
    /// Removes the given control and its children from the virtual tracking structures.
    /// </summary>
    /// <param name="control">The control to remove.</param>
    private void RemoveVirtualControl(object control)
    {
      string methodName = $"{ClassName}.{nameof(RemoveVirtualControl)} {BrokerDescription}";

      // The Removing translator helps clean-up subscriptions and others in case the Windows Forms Host host is removed
      // but the Windows Forms controls are not gracefully cleaned up.
      List<object> children = new List<object>();
      // Children are collected by the flattened virtual-control search, so supported descendants
      // beneath unsupported intermediate elements are included.
      GetSupportedVirtualControlChildren(control, ref children);

      ulong eid = mPlatformBroker.GetIdFromObject(control, false);
      Log.Info($"{methodName}: {control.GetType()} with ID {eid} has {children.Count} children to be removed");

      // removing children first.
      foreach (var child in children)
      {
        RemoveVirtualControl(child);
      }

      // Windows are removed from the top-level window map and need no translator. Other controls
      // unsubscribe through their translator before leaving the translator map.
      if (control is Window)
      {
        mPlatformBroker.VirtualBroker.RemoveTopLevelWindow(eid);
        Log.Info($"{methodName}: Removed Window with ID {eid} from top-level Window map");
      }
      else
      {
        CVirtualControlTranslator translator = mPlatformBroker.TranslatorManager.GetTranslator(control);
        if (translator != null)
        {
          translator.UnSubscribeToEvents(control);

          // the Windows Forms controls hosted in the WFHost are orphaned and no longer accessible after the host control is removed, clean them up.
          if (control is WFHost host)
          {
            Log.Info(methodName + ": Removing WindowsFormsHost controls");
            // Hosted WinForms controls are removed through the WinForms broker after the host's
            // translator events are dropped and before the host leaves the translator map.
            RemoveWindowsFormsControls(host);
          }

          mPlatformBroker.VirtualBroker.RemoveControlFromTranslatorMap(eid);
        }
        else
        {
          Log.Warning($"{methodName}: Could not find Translator for {control.GetType()} with ID: {eid}");
        }
      }

      // The object is always released last, even when no translator was found.
      mPlatformBroker.VirtualBroker.RemoveObject(control);
      Log.Verbose($"{methodName}: Finished removing {control.GetType()} with ID {eid}");
    }

    /// <summary>
    /// Create the Windows Forms Controls hosted under the given host.
    /// </summary>
    /// <param name="host">The host under which the Windows Forms control are being hosted</param>
    /// <param name="parentUri">The IpcUri for the given WFHost</param>
    /// <param name="hwnd">The WFHost's top-level window</param>
    private void CreateWindowsFormsControls(WFHost host, IpcUri parentUri, IntPtr hwnd)
    {
      string methodName = $"{ClassName}.{nameof(CreateWindowsFormsControls)} {BrokerDescription}";

      // If no WinForms broker is registered, the hosted controls are not created; the error is
      // logged and the caller sees no failure.
      IFrameworkBroker broker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.WinForms);
      if (broker != null)
      {
        broker.AddHostedControls(host, parentUri, hwnd);
      }
      else
      {
        Log.Error(methodName + ": WindowsForms Broker not found");
      }
    }

    /// <summary>
    /// Removes the Windows Forms Controls hosted under the given host.
    /// </summary>
    /// <param name="host">The host under which the Windows Forms control are being hosted.</param>
    private void RemoveWindowsFormsControls(WFHost host)
    {
      string methodName = $"{ClassName}.{nameof(RemoveWindowsFormsControls)} {BrokerDescription}";

      // As when creating, a missing WinForms broker is only logged.
      IFrameworkBroker broker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.WinForms);
      if (broker != null)
      {
        broker.RemoveHostedControls(host);
      }
      else
      {
        Log.Error(methodName + ": WindowsForms Broker not found");
      }
    }

    /// <summary>
    /// Determines whether the given control is a supported by the virtual broker.
    /// </summary>
    /// <param name="control">The control to determine support.</param>
    /// <returns>True if the given control is supported by the virtual broker; otherwise false.</returns>
    private bool IsSupportedVirtualControl(object control)
    {
      string methodName = $"{ClassName}.{nameof(IsSupportedVirtualControl)} {BrokerDescription}";
      // A null control is logged and unsupported. GetSupportedVirtualControlParent relies on this
      // to end its upward walk.
      if (control == null)
      {
        Log.Warning(methodName + ": Control is null");
        return false;
      }

      // Until the hosted language is capable of receiving the isChecked property value MenuItem should not be supported by the virtual broker.
      if (control is System.Windows.Controls.MenuItem)
      {
        return false;
      }

      // Beyond the MenuItem exclusion, support is whatever the translator manager reports for the
      // object.
      return mPlatformBroker.TranslatorManager.Supports(control);
    }

    /// <summary>
    /// Determines whether the given control is a supported virtual control container.
    /// </summary>
    /// <param name="control">The control to determine virtual control container support.</param>
    /// <returns>True if the given control is a supported virtual control container; otherwise false.</returns>
    private bool IsSupportedVirtualControlContainer(object control)
    {
      string methodName = $"{ClassName}.{nameof(IsSupportedVirtualControlContainer)} {BrokerDescription}";
      if (control == null)
      {
        Log.Warning(methodName + ": Control is null");
        return false;
      }

      // Unsupported children will only cause problems for the Translator or generate extra IpcUris.
      if ((control is System.Windows.Controls.DataGrid) ||
        (control is System.Windows.Controls.Primitives.DataGridCellsPresenter) ||
        (control is System.Windows.Controls.DatePicker) ||
        (control is System.Windows.Controls.TreeView) ||
        (control is System.Windows.Controls.ListView) ||
        (control is System.Windows.Controls.ListBox) ||
        (control is System.Windows.Controls.ComboBox) ||
        (control is System.Windows.Controls.Label) ||
        (control is System.Windows.Controls.RadioButton) ||
        (control is System.Windows.Controls.CheckBox) ||
        (control is System.Windows.Controls.Primitives.TextBoxBase) ||
        (control is System.Windows.Controls.Primitives.MenuBase))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether the virtual control already exists in the tracked structure.
    /// </summary>
    /// <param name="control">The control to check for existence in the tracked structure.</param>
    /// <returns>True if the given control is already being tracked; otherwise false.</returns>
    private bool VirtualControlExists(object control)
    {
      string methodName = $"{ClassName}.{nameof(VirtualControlExists)} {BrokerDescription}";
      if (control == null)
      {
        Log.Warning(methodName + ": Control is null");
        return false;
      }

      // An id of zero means the object has no id yet, so it cannot be tracked.
      ulong controlId = mPlatformBroker.VirtualBroker.GetIdFromObject(control);
      if (controlId == 0)
      {
        return false;
      }

      // Even when WPF controls become disconnected from a WindowsFormsHost (i.e. Forms Area Framework closeFlyOut) they still have an Id.
      // They can still have an id if the Windows Forms object holder asked for an automation id generation.
      // Despite this, there is no corresponding entry in the critical VirtualControl translatorMap.
      // When trying to call GetUri we hit an when dereferencing an empty container so we need to know not to call GatUri because the entry doesn't exist.
      // Fortunately, the Adapter has a specific check if the translator id is 0 that is called from GetUri.
      if (!(control is Window) && !mPlatformBroker.VirtualBroker.AdapterNotified(control))
      {
        Log.Warning($"{methodName}: Failed to find translator for Window {control.GetType()} with ID {controlId}");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gets the supported virtual control parent of the given control.
    /// </summary>
    /// <param name="control">The control whose supported virtual parent is sought.</param>
    /// <param name="parent">The supported virtual control parent if one is found.</param>
    private void GetSupportedVirtualControlParent(object control, ref object parent)
    {
      string methodName = $"{ClassName}.{nameof(GetSupportedVirtualControlParent)} {BrokerDescription}";
      if (control is FrameworkElement element)
      {
        // The walk follows the visual tree and stops at the first Window or supported virtual
        // control.
        parent = VisualTreeHelper.GetParent(element);

        // Stop at the window.
        if (parent is Window)
        {
          return;
        }

        // Recursion continues only while the parent is a FrameworkElement. If it reaches null or a
        // non-FrameworkElement Visual, that object is left as the result. For example, reaching
        // the root gives null after one warning from IsSupportedVirtualControl.
        if (!IsSupportedVirtualControl(parent))
        {
          // look up the hierarchy until one is found.
          GetSupportedVirtualControlParent(parent, ref parent);
        }
      }
    }

    /// <summary>
    /// Gets all supported virtual control children of the given control.
    /// </summary>
    /// <param name="container">The control whose supported virtual children are sought.</param>
    /// <param name="children">A list of supported virtual children.</param>
    private void GetSupportedVirtualControlChildren(object container, ref List<object> children)
    {
      if (container is FrameworkElement element)
      {
        // Supported children are added and their own subtrees are not searched. Unsupported
        // children are searched through, so the result is the nearest supported layer below the
        // container.
        for (int n = 0; n < VisualTreeHelper.GetChildrenCount(element); n++)
        {
          if (VisualTreeHelper.GetChild(element, n) is FrameworkElement child)
          {
            if (IsSupportedVirtualControl(child))
            {
              children.Add(child);
            }
            else
            {
              GetSupportedVirtualControlChildren(child, ref children);
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds a Ghost object for the given control to its parent.
    /// </summary>
    /// <param name="parent">The object's parent.</param>
    /// <param name="control">The control for which to add a Ghost object.</param>
    private void AddGhost(object parent, object control)
    {
      // A ghost is added only under a container parent and only for a control that has no ghost
      // yet, so repeated visibility passes do not duplicate it.
      if (IsContainer(parent) && !XrayMain.GhostExists(control))
      {
        XrayMain.ControlAdded(parent, control, this);
      }
    }

    /// <summary>
    /// Removes the Ghost object for the given control from its parent.
    /// </summary>
    /// <param name="control">The control whoses Ghost to remove.</param>
    /// <param name="disposing">True if the instance is being disposed and should be removed immediately otherwise false.</param>
    private void RemoveGhost(object control, bool disposing)
    {
      // Ghost children are removed recursively before their parent, and nothing happens when Xray
      // vision is off.
      if (XrayVisionEnabled)
      {
        if (control is FrameworkElement element)
        {
          foreach (var child in GetChildControls(element))
          {
            RemoveGhost(child, disposing);
          }

          if (control is Window window)
          {
            // Save the ghost database when the last window is closed.
            bool saveDatabase = true;
            // A count of one means the closing window is the application's last. The database is
            // then saved here, and FormClosed is told not to save again. With three windows open,
            // true is passed instead.
            if (Application.Current.Windows.Count == 1)
            {
              XrayMain.SaveGhostDatabase();

              // when the database is saved it knows the ghost tree must exist.
              saveDatabase = false;
            }

            // The close and remove notifications go out only for elements that actually have a
            // ghost.
            if (XrayMain.GhostExists(window))
            {
              XrayMain.FormClosed(window, saveDatabase, this);
            }
          }
          else
          {
            if (XrayMain.GhostExists(element))
            {
              XrayMain.ControlRemoved(element, disposing, this);
            }
          }
        }
      }
    }

    /// <summary>
    /// Determines whether the given control is a supported Ghost control.
    /// </summary>
    /// <param name="control">The control to determine Ghost support for.</param>
    /// <returns>True if the given control is a support Ghost control; otherwise false.</returns>
    private bool IsSupportedGhost(object control)
    {
      if (control == null)
      {
        return false;
      }

      // Until the hosted language is capable of receiving the isChecked property value MenuItem should not be supported by Ghost.
      if (control is System.Windows.Controls.MenuItem)
      {
        return false;
      }

      // Containers are Ghost-supported even when no translator supports them, so windows, panels
      // and most controls form the Ghost tree's structure.
      return IsContainer(control) || IsSupportedVirtualControl(control);
    }

    /// <summary>
    /// Gets the supported Ghost control parent of the given control.
    /// </summary>
    /// <param name="control">The control whose supported Ghost parent is sought.</param>
    /// <param name="parent">The supported Ghost control parent if one is found.</param>
    private void GetSupportedGhostParent(object control, ref object parent)
    {
      if (control is FrameworkElement element)
      {
        // The GhostPatternTest.cs ProcessTest expects tab control children (TabItems) to be attached to the tree.
        // The TreeView and Search window do not combine this redundancy because the TabItem's content is selected as the Ghost's Item instead.
        // The default behavior of processing the Ghost tree is expected to be the new ghost behavior.
        // Instead, override the expected behavior and make this the v1 version.
        if (control is TabItem ti)
        {
          // Under version 1, a TabItem's Ghost parent is its logical parent rather than its visual
          // ancestor.
          if (GhostList.Version.Equals(1))
          {
            parent = ti.Parent;
            return;
          }
        }

        // The walk follows the visual tree upward to the first supported Ghost. A Window always
        // qualifies because it is a container.
        parent = VisualTreeHelper.GetParent(element);

        // The Window class has no support for the IEnumable interface.
        // The calling code checks if the parent is a container which in this case will return true because it is a framework container, but the object still needs to be a supported Ghost first.
        if (!IsSupportedGhost(parent))
        {
          // look up the hierarchy until one is found.
          GetSupportedGhostParent(parent, ref parent);
        }
      }
    }

    /// <summary>
    /// Gets all supported Ghost children of the given control.
    /// </summary>
    /// <param name="container">The control whose supported Ghost children are sought.</param>
    /// <param name="children">A list of supported Ghost children.</param>
    private void GetSupportedGhostChildren(object container, ref List<object> children)
    {
      if (container is FrameworkElement element)
      {
        // A PasswordBox reports no Ghost children at all.
        if (container is System.Windows.Controls.PasswordBox)
        {
          // Do not get the children of the PasswordBox because they are an internal control which should be filtered out.
          return;
        }

        if (GhostList.Version.Equals(1))
        {
          // Container Ghost tree (v1) expects all tab items (including non-selected) and their children to be part of the tree.
          if (container is TabControl tc)
          {
            // Under version 1, a TabControl's Ghost children are exactly its generated TabItems,
            // including unselected ones. Its visual children are not searched.
            foreach (var item in tc.Items)
            {
              if (tc.ItemContainerGenerator.ContainerFromItem(item) is TabItem ti)
              {
                children.Add(ti);
              }
            }

            return;
          }
          else
          {
            // Non-selected TabItem children aren't considered children of their parent so they aren't automatically added as a supported child.
            // Add the selected tabs children as children to the TabItem
            if (container is TabItem ti)
            {
              // Under version 1, only the selected TabItem adds its Content as a child. That
              // Content is added before the visual children are scanned below.
              if (ti.Parent is TabControl tabControl && tabControl.SelectedItem == ti)
              {
                children.Add(ti.Content);
              }
            }
          }
        }

        // The remaining children are gathered by flattening: supported Ghost children are added,
        // and unsupported ones are searched through.
        for (int n = 0; n < VisualTreeHelper.GetChildrenCount(element); n++)
        {
          if (VisualTreeHelper.GetChild(element, n) is FrameworkElement child)
          {
            if (IsSupportedGhost(child))
            {
              children.Add(child);
            }
            else
            {
              GetSupportedGhostChildren(child, ref children);
            }
          }
        }
      }
    }
  }
}
