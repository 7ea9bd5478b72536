/*
 * Tracks the controls of WPF windows and hosted WPF elements so an automation broker can reach
 * them. Window-created notifications hook message handlers on the window. The rendered, closed and
 * visual-child callbacks are moved onto each element's dispatcher thread, and from there visible
 * supported elements become virtual controls, announced with control-created notifications. When
 * XrayVisionEnabled is set they also become ghosts in XrayMain. Elements that are not yet visible
 * wait on IsVisibleChanged, and hosted elements that are not yet loaded wait in mHostedElements
 * for Loaded; removal always clears children before their parent. The parent, child, rectangle,
 * label and ID queries serve ghost matching, and they walk the visual tree up or down to the
 * nearest supported element.
 */
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Translators.DotNet.Common;
using Torrovio.Brokers.Framework.DotNet;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Remoting;
using Torrovio.Xray;
using Torrovio.Xray.DotNet;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Media;

namespace Torrovio.Brokers.Framework.DotNetWpf
{
    /// <summary>
    /// Only one instance exists, obtained through GetBroker. mPlatformBroker, XrayVisionEnabled,
    /// BrokerDescription, GhostList and mAttributeDelegates are not declared here, so they come
    /// from FrameworkBrokerBase or its own bases, and every virtual-control operation goes through
    /// mPlatformBroker.VirtualBroker.
    /// </summary>
    public class WpfBrokerMain : FrameworkBrokerBase
    {
        private const string ClassName = "WpfBrokerMain";
        /// <summary>
        /// Win32 windows that host WPF content have class names starting with this prefix, and
        /// IsFrameworkWindow claims a window by this prefix alone.
        /// </summary>
        private const string PREFIX_WPF_WINDOW = "HwndWrapper[";

        /// <summary>
        /// Read once for the type and passed to XrayMain.FormLoaded for every window that is added.
        /// </summary>
        private static readonly Type sBaseType = WpfMasterTypeAttributeDictionary.BaseType;
        /// <summary>
        /// The three delegates are built once in the constructor, so that BeginInvoke can re-enter
        /// the matching Safe method on the element's dispatcher thread.
        /// </summary>
        private readonly SafeAddWindowDelegate mSafeAddWindowDelegate;
        private readonly SafeAddControlDelegate mSafeAddControlDelegate;
        private readonly SafeRemoveControlDelegate mSafeRemoveControlDelegate;
        /// <summary>
        /// Hosted elements that were not loaded when AddHostedControls saw them, keyed by element,
        /// with the parent URI and HWND to use once they load. OnLoaded removes the entry after it
        /// creates the control, so each element has at most one entry.
        /// </summary>
        private Dictionary<FrameworkElement, HostedElementInfo> mHostedElements;

        private static WpfBrokerMain sFrameworkBroker;

        /// <summary>
        /// Lazily creates the instance on the first call, and every later call returns that same
        /// instance; the private constructor allows no other way to create one.
        /// </summary>
        public static IFrameworkBroker GetBroker()
        {
            string methodName = ClassName + ".GetBroker";
            if (sFrameworkBroker == null)
            {
                sFrameworkBroker = new WpfBrokerMain();
                Log.Info(methodName + ": Created instance of WpfBrokerMain");
            }
            return sFrameworkBroker;
        }

        /// <summary>
        /// Binds the marshalling delegates to this instance's Safe methods and starts with no
        /// pending hosted elements.
        /// </summary>
        private WpfBrokerMain()
        {
            mSafeAddWindowDelegate = new SafeAddWindowDelegate(SafeAddWindow);
            mSafeAddControlDelegate = new SafeAddControlDelegate(SafeAddControl);
            mSafeRemoveControlDelegate = new SafeRemoveControlDelegate(SafeRemoveControl);
            mHostedElements = new Dictionary<FrameworkElement, HostedElementInfo>();
        }

        private delegate void SafeAddWindowDelegate(Window window, IntPtr hwnd);

        private delegate void SafeAddControlDelegate(FrameworkElement element);

        private delegate void SafeRemoveControlDelegate(FrameworkElement element, bool disposing);

        #region IFrameworkBroker Members

        public override void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method)
        {
            // Not used
        }

        /// <summary>
        /// Acts only in the before-adapter phase and returns false for the after-adapter call. It
        /// returns true only when HandlerRegistration.RegisterHandlers succeeds for this hwnd,
        /// using the virtual broker's RegisterHandler, its WM_OS_IPC_INVOKE message and
        /// TranslatorMessageProcExDelegate; a failed registration is logged and returns false.
        /// </summary>
        public override bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
        {
            string methodName = ClassName + ".WindowCreatedNotification " + this.BrokerDescription;

            if (beforeAdapter == false)
                return false;   // We want the actual Adapter to deal with our Window...

            Log.Info(methodName + ": WPF window created " + Utilities.HwndToString(hwnd));

            if (HandlerRegistration.RegisterHandlers(mPlatformBroker.VirtualBroker.RegisterHandler, hwnd, mPlatformBroker.VirtualBroker.WM_OS_IPC_INVOKE, TranslatorMessageProcExDelegate,
                                                     NotifyTimingFlags.BeforeProc, null,
                                                     NotifyTimingFlags.AfterProc, null, NotifyTimingFlags.AfterProc) == false)
            {
                Log.Error(methodName + ": RegisterHandlers failed for WPF window " + Utilities.HwndToString(hwnd));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only logs and returns false; the WPF side of teardown runs through
        /// WindowOnClosedHandler, which removes the window's ghosts and virtual controls.
        /// </summary>
        public override bool WindowDestroyedNotification(IntPtr hwnd)
        {
            string methodName = ClassName + ".WindowDestroyedNotification";

            Log.Info(methodName + ": WPF window destroyed " + Utilities.HwndToString(hwnd));

            return false;
        }

        /// <summary>
        /// Adds a window once its content has rendered. Anything other than a Window is ignored.
        /// The HWND comes from WindowInteropHelper, and a zero handle means the window has no Win32
        /// source yet, so it is logged and skipped.
        /// </summary>
        public void WindowOnContentRenderedHandler(object control)
        {
            string methodName = ClassName + ".WindowOnContentRenderedHandler " + this.BrokerDescription;

            Window thisWindow = control as Window;
            if (thisWindow != null)
            {
                IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(thisWindow).Handle;
                if (hwnd != IntPtr.Zero)
                {
                    Log.Info($"{methodName}: {thisWindow.GetType()} with {Utilities.HwndToString(hwnd)} has been rendered");
                    // Called directly rather than through the delegate, because SafeAddWindow
                    // checks the dispatcher itself and queues itself when called off the UI
                    // thread.
                    SafeAddWindow(thisWindow, hwnd);
                }
                else
                {
                    Log.Error($"{methodName}: Failed to retrieve HWND for {thisWindow.GetType()}");
                }
            }
        }

        public void WindowOnClosedHandler(object control)
        {
            // Happens on GUI thread

            Window thisWindow = control as Window;
            if (thisWindow != null)
            {
                // Passes disposing as true, so that RemoveGhost reports FormClosed for the window
                // and gives ControlRemoved this flag for its children, unlike visual-child
                // removal, which passes false.
                SafeRemoveControl(thisWindow, true);
            }
        }

        /// <summary>
        /// A null child is logged and dropped. A child that is not a FrameworkElement is ignored
        /// silently. Anything else goes to SafeAddControl, which decides by support and visibility
        /// whether to add it now or later.
        /// </summary>
        public void AddVisualChildHandler(object parent, object child)
        {
            string methodName = ClassName + ".AddVisualChildHandler " + this.BrokerDescription;

            if (child == null)
            {
                Log.Verbose(methodName + ": Cannot process null Visual child");
                return;
            }

            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                SafeAddControl(element);
            }
        }

        /// <summary>
        /// Mirrors AddVisualChildHandler; disposing is false because the element only leaves the
        /// visual tree and is not closing.
        /// </summary>
        public void RemoveVisualChildHandler(object parent, object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                SafeRemoveControl(element, false);
            }
        }

        /// <summary>
        /// Forwards a property change to XrayMain only when the element already has a ghost and the
        /// OmitUntrackedProperties mode is on. eventArgs must be a
        /// DependencyPropertyChangedEventArgs, or the cast throws InvalidCastException.
        /// </summary>
        public void OnPropertyChangedHandler(object control, object eventArgs)
        {
            string methodName = ClassName + ".OnPropertyChangedHandler " + this.BrokerDescription;

            if (XrayMain.GhostExists(control) && XrayMain.OperationModes.IsSet(XrayOperationModes.OmitUntrackedProperties))
            {
                DependencyPropertyChangedEventArgs dpEvent = (DependencyPropertyChangedEventArgs)eventArgs;

                string cachedValue;
                // With no cached value for the property, nothing is reported; the lookup is keyed
                // by the dependency property's Name, such as "Width".
                if (!XrayMain.TryGetCachedAttributeValue(control, dpEvent.Property.Name, out cachedValue))
                {
                    Log.Warning($"{methodName}: Could not obtain cached value for {dpEvent.Property.Name} for {control?.GetType()}");
                    return;
                }

                // string.Equals(object) is true only for a string with the same characters, so any
                // new value that differs from the cached one, or is not a string, is reported as
                // AttributeChanged with this broker as the source.
                if (!cachedValue.Equals(dpEvent.NewValue))
                {
                    XrayMain.AttributeChanged(control, dpEvent.Property.Name, dpEvent.NewValue, this);
                }
            }
        }
        #endregion IFrameworkBroker Members

        public override string Name
        {
            get { return "WpfBrokerMain v20"; }
        }

        /// <summary>
        /// Builds a new list on every read and returns it as an array in declaration order, so
        /// callers that walk it see the entries in exactly the order written here.
        /// </summary>
        public override DotNetTranslator[] ConfiguredTranslators
        {
            get
            {
                List<DotNetTranslator> translators = new List<DotNetTranslator>
                {
                    // Blue button
                    CreateDotNetTranslator("PresentationFramework",               "RaltaRix.Translators.DotNet.WPF.WPFTranslator",                       "Torrovio.Translators.DotNet.v20.WPF.dll",               "3.0.0.0"),     //Windows SDK (.NET 3.5) // for all other supplemental translators must be last in the list of the same UI framework

                    // Yellow button
                    CreateDotNetTranslator("System.Windows.Forms",                "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",         "Torrovio.Translators.DotNet.v40.WindowsForms.dll",      "4.0.0.0"),
                    CreateDotNetTranslator("PresentationFramework",               "RaltaRix.Translators.DotNet.WPF.WPFTranslator",                       "Torrovio.Translators.DotNet.v40.WPF.dll",               "4.0.0.0"),
                    CreateDotNetTranslator("Fmr.Iaw.Interactivity.Wpf",           "RaltaRix.Translators.DotNet.WPF.RaldaLin.RaldaLinTranslator",     "Torrovio.Translators.DotNet.v40.WPF.RaldaLin.dll",    ""),
                    CreateDotNetTranslator("Infragistics3.Wpf.*",                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.WPF.Infragistics.dll",  ""),

                    // Infragistics SDK version specific translators
                    CreateDotNetTranslator("InfragisticsWPF2.*",                  "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v20.WPF.Infragistics.dll",  ""),
                    CreateDotNetTranslator("InfragisticsWPF4.*",                  "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.WPF.Infragistics.dll",  ""),
                    CreateDotNetTranslator("InfragisticsWPF.*",                   "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v80.WPF.Infragistics.dll",  ""),

                    // Red button
                    CreateDotNetTranslator("PresentationFramework",               "RaltaRix.Translators.DotNet.WPF.WPFTranslator",                       "Torrovio.Translators.DotNet.v80.WPF.dll",     "8.0.0.0")
                };
                return translators.ToArray();
            }
        }

        public override bool IsFrameworkWindow(IntPtr hwnd, string className)
        {
            // The hwnd argument is not used. The match is a culture-sensitive StartsWith on the
            // class name, and a null className throws.
            return className.StartsWith(PREFIX_WPF_WINDOW);
        }

        /// <summary>
        /// Detaches OnIsVisibleChanged, so an element still waiting to become visible will no
        /// longer be added. It returns true for any FrameworkElement even if no handler was
        /// attached, because removing a handler that was never added does nothing.
        /// </summary>
        public override bool UntrackControl(object o)
        {
            string methodName = ClassName + ".UntrackControl " + this.BrokerDescription;

            FrameworkElement element = o as FrameworkElement;
            if (element != null)
            {
                element.IsVisibleChanged -= OnIsVisibleChanged;
                Log.Verbose($"{methodName}: {element.GetType()} with ID {GetIdFromObject(element, false)} is no longer tracked");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps an object ID back to the HWND of its tracked top-level window. The object must be a
        /// Visual attached to an HwndSource, found through PresentationSource.FromVisual, and
        /// mPlatformBroker must track that handle as top-level. An unknown ID, a non-Visual, an
        /// element not yet connected to a source, or an untracked source handle all give
        /// IntPtr.Zero.
        /// </summary>
        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            string methodName = ClassName + ".GetTopLevelHwndForObject " + this.BrokerDescription;

            object control = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId);
            if (control == null)
            {
                Log.Warning($"{methodName}: Could not find control with ID {objectId}");
                return System.IntPtr.Zero;
            }

            Visual visual = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId) as Visual;
            if (visual != null)
            {
                System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
                if (source != null)
                {
                    if (mPlatformBroker.IsTopLevelWindowTracked(source.Handle))
                    {
                        return source.Handle;
                    }
                }
            }

            Log.Warning($"{methodName}: Could not find top-level HWND for {control.GetType()} with ID {objectId}.");
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Reads the host's public "Child" property by reflection. A loaded FrameworkElement child
        /// gets its virtual control tree now. An unloaded one is parked in mHostedElements with
        /// parentUri and hwnd, and OnLoaded creates it later. Both cases return true; a missing
        /// property or a child that is not a FrameworkElement returns false.
        /// </summary>
        public override bool AddHostedControls(object host, IpcUri parentUri, IntPtr hwnd)
        {
            string methodName = ClassName + ".AddHostedControls " + this.BrokerDescription;

            PropertyInfo hostedInfo = host.GetType().GetProperty("Child");
            if (hostedInfo != null)
            {
                object hostMember = hostedInfo.GetValue(host, null);
                FrameworkElement element = hostMember as FrameworkElement;
                if (element != null)
                {
                    if (element.IsLoaded == true)
                    {
                        // The control is ready for interrogation
                        CreateVirtualControl(element, parentUri, hwnd);
                        Log.Info($"{methodName}: Add hosted {hostMember?.GetType()} with parent {parentUri} on {Utilities.HwndToString(hwnd)}");
                    }
                    else
                    {
                        // Dock control to be interrogated once it is loaded
                        if (!mHostedElements.ContainsKey(element))
                        {
                           mHostedElements.Add(element, new HostedElementInfo(parentUri, hwnd));
                        }
                        element.Loaded += OnLoaded;
                    }
                    return true;
                }

                Log.Warning($"{methodName}: Unknown child {hostMember?.GetType()} with parent {parentUri} on {Utilities.HwndToString(hwnd)}");
            }
            else
            {
                Log.Error($"{methodName}: Could not get Child property for {host.GetType()} with parent {parentUri} on {Utilities.HwndToString(hwnd)}");
            }
            return false;
        }

        /// <summary>
        /// Finds the child the same way as AddHostedControls and removes its virtual control
        /// subtree; a host with no Child property, or a child that is not a FrameworkElement, is
        /// only logged.
        /// </summary>
        public override void RemoveHostedControls(object host)
        {
            string methodName = ClassName + ".RemoveHostedControls " + this.BrokerDescription;

            PropertyInfo hostedInfo = host.GetType().GetProperty("Child");
            if (hostedInfo != null)
            {
                object hostMember = hostedInfo.GetValue(host, null);
                FrameworkElement element = hostMember as FrameworkElement;
                if (element != null)
                {
                    Log.Info($"{methodName}: Remove hosted {hostMember?.GetType()} with ID {GetIdFromObject(hostMember, false)} on host {host.GetType()}");
                    RemoveVirtualControl(element);
                }
                else
                {
                    Log.Warning($"{methodName}: Unknown child {hostMember?.GetType()} on host {host.GetType()}");
                }
            }
            else
            {
                Log.Error($"{methodName}: Could not get Child property for host {host.GetType()}");
            }
        }

        public override string FrameworkName
        {
            get { return "WPF"; }
        }

        #region IFrameworkServices Members
        /// <summary>
        /// Builds the ID by joining GetControlIdValues with ";". For example, the values {"A", "B"}
        /// give "A;B". For a non-FrameworkElement it returns a descriptive text rather than an ID,
        /// and a null control throws NullReferenceException.
        /// </summary>
        public override string GetContainerUniqueIdentifier(object control)
        {
            const string DELIMITER = ";";

            FrameworkElement element = control as FrameworkElement;
            if (element != null)
            {
                string[] idValue = GetControlIdValues(control);
                string id = string.Join(DELIMITER, idValue);

                // Now check if there will be an id collision
                if (XrayMain.OperationModes.IsSet(XrayOperationModes.ValidateIdCollision))
                {
                    // Windows and UserControls skip the collision check; every other element
                    // compares its ID with each sibling under the same supported ghost parent.
                    if (!IsFrameworkContainer(control) && !(control is UserControl))
                    {
                        object parent = null;
                        GetSupportedGhostParent(element, ref parent);   // Get the actual ghost parent

                        // If no supported parent is found, or it is not a FrameworkElement,
                        // GetChildControls returns an empty array and no collision can be
                        // recorded.
                        object[] children = GetChildControls(parent);
                        foreach (object child in children)
                        {
                            FrameworkElement childControl = child as FrameworkElement;
                            if (childControl != null && childControl != element)
                            {
                                string[] childIdValues = GetControlIdValues(childControl);
                                string childId = string.Join(DELIMITER, childIdValues);

                                if (id.Equals(childId))
                                {
                                    // Id collision detected, so add it to InvalidChildIds
                                    Ghost ghost = GhostList.GetGhost(parent);
                                    // When the parent has no ghost, the null-conditional gives
                                    // null and null == false is false, so nothing is added; an ID
                                    // already in the list is not added twice.
                                    if (ghost?.InvalidChildIds.Contains(id) == false)
                                    {
                                        ghost.InvalidChildIds.Add(id);
                                    }
                                }
                            }
                        }
                    }
                }

                return id;
            }
            return control.GetType().Name + " is not a FrameworkElement";
        }

        /// <summary>
        /// Builds a label from the type name plus at most five characters of text, or uses the
        /// element's Name alone when it is set. For example, an unnamed TextBlock with Text "Submit
        /// order" gives "TextBlockSubmi", and a null control gives "(null)".
        /// </summary>
        public override string GetDefaultLabel(object control)
        {
            string finalText = "(null)";
            if (control != null)
            {
                finalText = control.GetType().Name;
                FrameworkElement element = control as FrameworkElement;
                if (element != null)
                {
                    // the control must have text, reflect its properties to find out.
                    if (!string.IsNullOrEmpty(element.Name))
                    {
                        finalText = element.Name;
                    }
                    else
                    {
                        string text = String.Empty;
                        // TextBoxBase elements never read their Text property, and since they are
                        // not ContentControls the content fallback finds nothing either, so an
                        // unnamed TextBox is labelled with its type name alone.
                        if (!(element is TextBoxBase))
                        {
                            // Try to obtain "Text" property for non-TextBoxBase controls (e.g.TextBlock)
                            PropertyInfo pi = element.GetType().GetProperty("Text");
                            if (pi != null)
                            {
                                text = pi.GetValue(element, null) as string ?? String.Empty;
                            }
                        }

                        // Falls back to string Content only. For example, an unnamed Button with
                        // Content "OK" gives "ButtonOK", while a Button whose Content is a panel
                        // adds nothing.
                        if (String.IsNullOrEmpty(text))
                        {
                            ContentControl cc = element as ContentControl;
                            if (cc != null)
                            {
                                string contentText = cc.Content as string;
                                if (contentText != null)
                                    text = contentText;
                            }
                        }

                        if (text.Length <= 5)
                            finalText += text; //At most 5 characters of the text are used
                        else
                            finalText += text.Substring(0, 5);
                    }
                }
            }
            return finalText;
        }

        public override UInt64 GetAutomationObjectId(object control)
        {
            // Passes true to the platform broker's GetIdFromObject, whereas the logging lookups in
            // this class pass false.
            return mPlatformBroker.GetIdFromObject(control, true);
        }

        public override bool IsTopLevel(object control)
        {
            if (control is Window)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Decides container status by type in a set order. Panels, Windows, UserControls,
        /// TabControls, HeaderedContentControls and ToolBars are containers. PasswordBox is
        /// excluded before the final check, which would otherwise accept it. Any other Control is a
        /// container unless IsSupportedVirtualControlContainer rejects it, so a Button is one and a
        /// ListBox is not. FrameworkElements that are not Controls or Panels, such as Border, are
        /// never containers.
        /// </summary>
        public override bool IsContainer(object control)
        {
            if (control is FrameworkElement)
            {
                if (control is Panel)
                    return true;

                if (control is System.Windows.Controls.Control)
                {
                    if (control is Window)
                        return true;

                    if (control is UserControl)
                        return true;

                    if (control is TabControl)
                        return true;

                    if (control is HeaderedContentControl)
                        return true;

                    if (control is ToolBar)
                        return true;

                    if (control is PasswordBox)
                        return false;

                    if (IsSupportedVirtualControlContainer(control))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only Window counts as a framework container. This lets IsCompatible and the collision
        /// check in GetContainerUniqueIdentifier treat windows as matched by type name alone.
        /// </summary>
        public override bool IsFrameworkContainer(object control)
        {
            if (control is Window)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reports an unrecognised content type, only for containers that are ContentControls with
        /// non-null Content. If the type-attribute dictionary maps the content's type to a
        /// supported name different from its full name, realTypeName becomes that full name and the
        /// method returns true; otherwise realTypeName stays empty and it returns false.
        /// </summary>
        public override bool GetUnderlyingTypeName(object control, out string realTypeName)
        {
            realTypeName = string.Empty;

            if (IsContainer(control))
            {
                ContentControl contentControl = control as ContentControl;
                if (contentControl != null && contentControl.Content != null)
                {
                    // Content Control isn't a standard container in the same way that a Panel is, so 
                    // check if our Content (container element) should be identified as an unknown typeName

                    Type type = contentControl.Content.GetType();
                    string supportedType = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(this).GetSupportedTypeName(type);

                    if (!supportedType.Equals(type.FullName))
                    {
                        realTypeName = type.FullName;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the checks in order and stops at the first decisive one. A non-FrameworkElement is
        /// rejected, an instance already assigned is accepted, and a type-name mismatch is
        /// rejected. A Window or UserControl is then accepted on its name alone. Only the remaining
        /// cases reach the rectangle and ID checks.
        /// </summary>
        public override bool IsCompatible(Ghost ghost, object instance)
        {
            FrameworkElement frameworkElement = instance as FrameworkElement;
            if (frameworkElement == null)
                return false;

            if (ghost.InstanceAssigned(instance))
            {
                return true;
            }

            // Ghost check #1 - type name
            string instanceTypeName = instance.GetType().FullName;
            if (!ghost.RealTypeName.Equals(instanceTypeName))
            {
                return false;
            }

            if (IsFrameworkContainer(instance) || instance is UserControl)
            {
                return true;
            }

            // Under a Static parent, a missing rectangle rejects at once. Nested rectangles accept
            // only while the ghost has no instance yet, for example a ghost rect (0,0,100,30) and
            // an instance rect (0,0,100,30). In every other case the decision falls to
            // CompareInstance.
            if (ghost.Parent.ContainerChildBehavior == ContainerChildBehavior.Static)
            {
                // Ghost check #2 - the element rect relative to its supported parent must be available
                ControlRect instanceRect;
                if (!GetRect(instance, out instanceRect))
                {
                    return false;
                }

                // Ghost check #3 - the instance rect is contained within the ghost rect, or v.v.
                if (ghost.ControlRect.Contains(instanceRect) || instanceRect.Contains(ghost.ControlRect))
                {
                    if (!ghost.HasInstance)
                    {
                        return true;
                    }
                }
            }

            // Ghost check #4 - ID comparison
            if (!ghost.CompareInstance(instance))
                return false;

            return true;
        }


        /// <summary>
        /// Unlike GetChildControls, this first requires the element to be a container, so a
        /// non-container with supported visual descendants still reports no children.
        /// </summary>
        public override bool HasChildControls(object container)
        {
            FrameworkElement frameworkElement = container as FrameworkElement;
            if (frameworkElement != null && IsContainer(frameworkElement))
            {
                List<object> childList = new List<object>();
                GetSupportedGhostChildren(container, ref childList);
                if (childList.Count > 0)
                {
                    return true;
                }
                // There are no children
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest ghost-supported descendants, looking through unsupported elements in
        /// between, and an empty array for anything that is not a FrameworkElement.
        /// </summary>
        public override object[] GetChildControls(object container)
        {
            var childList = new List<object>();
            GetSupportedGhostChildren(container, ref childList);
            return childList.ToArray();
        }

        /// <summary>
        /// Returns the nearest ghost-supported ancestor. If the walk reaches the root or an
        /// ancestor that is not a FrameworkElement first, that null or Visual is returned instead.
        /// </summary>
        public override object GetParent(object instance)
        {
            object parent = null;
            GetSupportedGhostParent(instance, ref parent);
            return parent;
        }

        public override bool IsVisible(object instance)
        {
            FrameworkElement frameworkElement = instance as FrameworkElement;
            // False for anything that is not a FrameworkElement, and otherwise WPF's computed
            // IsVisible, which also requires the element's ancestors to be visible.
            return frameworkElement != null && frameworkElement.IsVisible;
        }

        /// <summary>
        /// OnIsVisibleChanged detaches itself after the first transition to visible, so each
        /// deferral handles one appearance at most.
        /// </summary>
        public override void DeferToVisible(object instance)
        {
            FrameworkElement frameworkElement = instance as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.IsVisibleChanged += OnIsVisibleChanged;
            }
        }

        /// <summary>
        /// Width and height stay -1 when the container is not a FrameworkElement. Otherwise they
        /// are ActualWidth and ActualHeight truncated to int, so 120.7 becomes 120. Each ghost
        /// child whose rectangle can be computed is keyed by the child itself.
        /// </summary>
        public override Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height)
		{
            width = -1;
            height = -1;
            Dictionary<object, ControlRect> result = new Dictionary<object, ControlRect>();

            FrameworkElement frameworkElement = container as FrameworkElement;
            if (frameworkElement != null)
            {
                width = (int)frameworkElement.ActualWidth;
                height = (int)frameworkElement.ActualHeight;

                object[] childControls = GetChildControls(frameworkElement);
                foreach (object child in childControls)
                {
                    FrameworkElement childElement = child as FrameworkElement;
                    ControlRect rect;
                    if ((childElement != null) && GetRect(childElement, out rect))
                    {
                        result.Add(childElement, rect);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Measures the element relative to its supported ghost parent rather than its immediate
        /// parent. For example, an element offset 10,20 inside that parent with an actual size of
        /// 80x24 gives the rect (10, 20, 80, 24). Without a Visual parent, rect stays Empty and the
        /// method returns false.
        /// </summary>
        public override bool GetRect(object instance, out ControlRect rect)
        {
            rect = ControlRect.Empty;

            FrameworkElement frameworkElement = instance as FrameworkElement;

            if (frameworkElement != null)
            {
                object parent = null;
                GetSupportedGhostParent(frameworkElement, ref parent);
                if (parent is Visual)
                {
                    // Returns the actual RenderSize after layout rounding has been applied (Read-only DP).
                    // Returns coordinates relative to the specified Visual (i.e. the supported parent).
                    Point p = frameworkElement.TransformToAncestor(parent as Visual).Transform(new Point(0.0, 0.0));
                    rect = new ControlRect(p.X, p.Y, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Registers the synthetic attribute names with the getters in SyntheticAttributes that
        /// compute them; the names are the keys used to look those attributes up.
        /// </summary>
        protected override void AddAttributeDelegates()
        {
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
        /// Immutable pair of parent URI and top-level HWND, kept for a hosted element until its
        /// Loaded event allows creation.
        /// </summary>
        private class HostedElementInfo
        {
            internal IpcUri ParentUri { get; }

            internal IntPtr Hwnd { get; }

            internal HostedElementInfo(IpcUri parentUri, IntPtr hwnd)
            {
                this.ParentUri = parentUri;
                this.Hwnd = hwnd;
            }
        }

        /// <summary>
        /// On the window's dispatcher thread, this optionally loads the form into XrayMain, which
        /// must happen on the GUI thread. It then registers the hwnd as a top-level window and
        /// creates the virtual control tree with an empty parent URI, which makes the window a
        /// root. From any other thread it queues itself with BeginInvoke and returns before that
        /// work runs.
        /// </summary>
        private void SafeAddWindow(Window window, IntPtr hwnd)
        {
            if (window.Dispatcher.CheckAccess() == true)
            {
                if (XrayVisionEnabled)
                {
                    // This must be called on the GUI thread
                    XrayMain.FormLoaded(window, sBaseType, this);
                }

                AddTopLevelHwnd(hwnd, window);

                CreateVirtualControl(window, IpcUri.Empty, hwnd);
            }
            else
            {
                window.Dispatcher.BeginInvoke(mSafeAddWindowDelegate, new object[] { window, hwnd });
            }
        }

        /// <summary>
        /// With XrayVisionEnabled the test is IsSupportedGhost, which also admits containers;
        /// otherwise only supported virtual controls pass. A visible element is handled at once
        /// through OnIsVisibleChanged with default event args, which that handler does not read,
        /// and a hidden one waits for IsVisibleChanged. Unsupported elements are dropped.
        /// </summary>
        private void SafeAddControl(FrameworkElement element)
        {
            string methodName = ClassName + ".SafeAddControl " + this.BrokerDescription;

            if (element.Dispatcher.CheckAccess() == true)
            {
                bool isSupportedElement = XrayVisionEnabled ? IsSupportedGhost(element) : IsSupportedVirtualControl(element);
                if (isSupportedElement == true)
                {
                    if (element.IsVisible)
                    {
                            OnIsVisibleChanged(element, default(DependencyPropertyChangedEventArgs));
                    }
                    else
                    {
                        element.IsVisibleChanged += OnIsVisibleChanged;   
                    }
                }
            }
            else
            {
                element.Dispatcher.BeginInvoke(mSafeAddControlDelegate, new object[] { element });
            }
        }

        /// <summary>
        /// Removes ghosts before virtual controls on the dispatcher thread; off that thread it
        /// queues the same call with the same disposing flag.
        /// </summary>
        private void SafeRemoveControl(FrameworkElement element, bool disposing)
        {
            string methodName = ClassName + ".SafeRemoveControl " + this.BrokerDescription;

            if (element.Dispatcher.CheckAccess() == true)
            {
                if (XrayVisionEnabled)
                {
                    RemoveGhost(element, disposing);
                }

                RemoveVirtualControl(element);
            }
            else
            {
                element.Dispatcher.BeginInvoke(mSafeRemoveControlDelegate, new object[] { element, disposing });
            }
        }

        /// <summary>
        /// Transitions to hidden are ignored and the subscription stays, so the element is handled
        /// on its first visible transition and then unsubscribed. Ghost creation and
        /// virtual-control creation are independent: an element can get either one, both or
        /// neither.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            string methodName = ClassName + ".OnIsVisibleChanged " + this.BrokerDescription;

            // FrameworkElement.IsVisible is a read-only property, so if the element has been added then it is visible
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.IsVisible)
            {
                if (XrayVisionEnabled && IsSupportedGhost(element))
                {
                    // Check if the ghost already exists for the parent
                    object parent = null;
                    GetSupportedGhostParent(element, ref parent);
                    // The ghost goes under the nearest supported ghost parent. Only when that
                    // parent has no ghost, and GhostList.Version is 1, is the element's logical
                    // Parent tried instead.
                    if (XrayMain.GhostExists(parent))
                    {
                        AddGhost(parent, element);
                    }
                    else if (XrayMain.GhostExists(element.Parent))
                    {
                        // This must be version 1
                        if (GhostList.Version.Equals(1U))
                        {
                            AddGhost(element.Parent, element);
                        }
                    }
                }

                // Check if the child control is supported
                if (IsSupportedVirtualControl(element))
                {
                    object parent = null;
                    GetSupportedVirtualControlParent(element, ref parent);
                    Log.Verbose($"{methodName}: {element.GetType()} was added to {parent?.GetType()}");
                    AddVirtualControl(element, parent);
                }
                else
                {
                    Log.Info($"{methodName}: {element.GetType()} is not a supported type");
                }

                element.IsVisibleChanged -= OnIsVisibleChanged;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            string methodName = ClassName + ".OnLoaded " + this.BrokerDescription;

            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.IsLoaded == true && mHostedElements.ContainsKey(element))
            {
                IpcUri parentUri = mHostedElements[element].ParentUri;
                IntPtr hwnd = mHostedElements[element].Hwnd;
                CreateVirtualControl(element, parentUri, hwnd);
                Log.Info($"{methodName}: Add hosted {element.GetType()} with parent {parentUri} on {Utilities.HwndToString(hwnd)}");

                mHostedElements.Remove(element);
            }
        }

        /// <summary>
        /// Adds one newly visible element under its supported parent. It skips the element if it is
        /// already tracked, if the parent is neither tracked nor a Window, or if the parent is not
        /// a supported container. A zero top-level HWND for the parent also silently stops
        /// creation.
        /// </summary>
        private void AddVirtualControl(object control, object parent)
        {
            string methodName = ClassName + ".AddVirtualControl " + this.BrokerDescription;

            if (VirtualControlExists(control))
            {
                Log.Verbose($"{methodName}: {control.GetType()} is already tracked");
                return;
            }

            if (!VirtualControlExists(parent) && !(parent is Window))
            {
                Log.Info($"{methodName}: Skipping {control.GetType()} as it's parent {parent?.GetType()} is not tracked");
                return;
            }

            if (!IsSupportedVirtualControlContainer(parent))
            {
                Log.Verbose($"{methodName}: Skipping {control.GetType()} as it's parent {parent?.GetType()} is not a supported container");
                return;
            }

            IpcUri parentUri = GetUri(parent);
            Log.Verbose($"{methodName}: {control.GetType()} will be added to parent {parentUri}");

            // Inside a TabControl, non-tab children are attached to the selected tab's URI when
            // that tab has one, so content appears under the visible tab rather than the tab
            // strip.
            TabControl parentTabControl = parent as TabControl;
            if (parentTabControl != null && !(control is TabItem))
            {
                TabItem currentTab = parentTabControl.SelectedItem as TabItem;
                if (currentTab != null)
                {
                    IpcUri uri = GetUri(currentTab);
                    if (!uri.IsEmpty)
                    {
                        parentUri = uri;
                        Log.Verbose($"{methodName}: {control.GetType()} parent is the selected tab {parentUri}");
                    }
                }
            }

            IntPtr hwnd = GetTopLevelHwndForObject(GetIdFromObject(parent, false));
            if (hwnd != IntPtr.Zero)
            {
                Log.Info($"{methodName}: Creating VirtualControl for {control?.GetType()} with top-level HWND {Utilities.HwndToString(hwnd)}");
                CreateVirtualControl(control, parentUri, hwnd);
            }
        }

        /// <summary>
        /// Creates one control and then its subtree. A supported element that is not yet tracked
        /// gets an IpcUri built from process ID, broker ID, translator ID and control ID, a
        /// control-created notification, an HWND association and event subscriptions. Children are
        /// created under localUri, which stays equal to parentUri when this element was not
        /// created, so children of unsupported elements attach to the nearest created ancestor.
        /// </summary>
        private void CreateVirtualControl(object control, IpcUri parentUri, IntPtr hwnd)
        {
            string methodName = ClassName + ".CreateVirtualControl " + this.BrokerDescription;

            FrameworkElement element = control as FrameworkElement;
            if (element != null)
            {
                UInt64 controlId = 0;
                IpcUri localUri = parentUri;

                bool isSupportedVirtualControl = IsSupportedVirtualControl(element);
                if (isSupportedVirtualControl == true)
                {
                    // Send ControlCreated for supported Containers and non supported ones that are not in the list
                    if (!VirtualControlExists(element))
                    {
                        if (element is MenuItem)
                        {
                            // The menu translator must handle menu creation
                            return;
                        }

                        // A WindowsFormsHost hands its WinForms children to the WinForms broker
                        // and returns without creating itself or walking its WPF visual children.
                        WindowsFormsHost whost = element as WindowsFormsHost;
                        if (whost != null)
                        {
                            // Create the child WinForms controls - the WinForms broker will manage these
                            Log.Info($"{methodName}: Create the hosted children of {element.GetType()}");
                            CreateWindowsFormsControls(whost, parentUri, hwnd);
                            return;
                        }

                        controlId = mPlatformBroker.VirtualBroker.GetObjectId(element);

                        CVirtualControlTranslator vTranslator = (CVirtualControlTranslator)mPlatformBroker.TranslatorManager.GetTranslator(element);
                        if (vTranslator != null)
                        {
                            ulong vtranslatorId = mPlatformBroker.VirtualBroker.GetTranslatorId(vTranslator);

                            localUri = new IpcUri(mPlatformBroker.VirtualBroker.ProcessId, mPlatformBroker.VirtualBroker.BrokerId, vtranslatorId, controlId);

                            mPlatformBroker.VirtualBroker.SendControlCreatedNotification(hwnd, localUri, parentUri, vTranslator.VirtualInterfaceTypeName(element), vTranslator.TargetTypeName(element), TypeHelper.GetTypeName(element), TypeHelper.GetVersion(element));
                            mPlatformBroker.VirtualBroker.AssociateControlWithHwnd(localUri, hwnd);
                            vTranslator.SubscribeToEvents(element);

                            if (XrayVisionEnabled)
                            {
                                // Store control's TargetTypeName (XrayControl will deal with this later)
                                XrayMain.AssignTargetTypeName(element, vTranslator.TargetTypeName(element));
                            }
                        }
                        else
                        {
                            Log.Warning($"{methodName}: Could not find Translator for {element.GetType()} with ID {controlId}");
                        }
                    }
                    else
                    {
                        Log.Info($"{methodName}: Created notification for {element.GetType()} with ID {GetIdFromObject(element, false)} has already been sent");
                    }
                }

                if (IsSupportedVirtualControlContainer(element))
                {
                    CreateVirtualControlChildren(element, localUri, hwnd);
                }
            }
        }

        /// <summary>
        /// Creates the virtual controls of an element's visual children, skipping those already
        /// tracked. A TabControl first creates a control for each tab whose container has been
        /// generated; ContainerFromItem returns null for the others, which are skipped. It then
        /// re-targets parentUri to the selected tab, so the visual children, which show that tab's
        /// content, are created under it.
        /// </summary>
        private void CreateVirtualControlChildren(FrameworkElement control, IpcUri parentUri, IntPtr hwnd)
        {
            string methodName = ClassName + ".CreateVirtualControlChildren " + this.BrokerDescription;

            int childCount = VisualTreeHelper.GetChildrenCount(control);
            Log.Verbose($"{methodName}: {control.GetType()} with parent {parentUri} has {childCount} children");

            if (childCount == 0)
            {
                return;
            }

            TabControl parentTabControl = control as TabControl;
            if (parentTabControl != null)
            {
                // Create each child tab recursively
                foreach (object tab in parentTabControl.Items)
                {
                    TabItem childTab = parentTabControl.ItemContainerGenerator.ContainerFromItem(tab) as TabItem;
                    if (childTab != null)
                    {
                        Log.Verbose($"{methodName}: Create tab {childTab.GetType()} for {control.GetType()}");
                        CreateVirtualControl(childTab, parentUri, hwnd);
                    }
                }

                // Update the parentUri as this is where the created control should be added (as it will be the selected tab)
                TabItem currentTab = parentTabControl.SelectedItem as TabItem;
                if (currentTab != null)
                {
                    IpcUri uri = GetUri(currentTab);
                    if (!uri.IsEmpty)
                    {
                        parentUri = uri;
                        Log.Verbose($"{methodName}: {control.GetType()} parent is the selected tab {parentUri}");
                    }
                }
            }

            // Create each child control
            for (int c = 0; c < childCount; c++)
            {
                FrameworkElement childControl = VisualTreeHelper.GetChild(control, c) as FrameworkElement;
                if (childControl != null)
                {
                    if (!VirtualControlExists(childControl))
                    {
                        CreateVirtualControl(childControl, parentUri, hwnd);
                    }
                    else
                    {
                        Log.Verbose($"{methodName}: {childControl.GetType()} with parent {parentUri} is already tracked");
                    }
                }
            }
        }

        /// <summary>
        /// Removes depth first: the nearest supported descendants go before the control itself. A
        /// Window is dropped from the top-level window map. Any other control unsubscribes its
        /// translator events, removes hosted WinForms controls when it is a WindowsFormsHost, and
        /// is dropped from the translator map. RemoveObject runs in every case, even when no
        /// translator is found.
        /// </summary>
        private void RemoveVirtualControl(object control)
        {
            string methodName = ClassName + ".RemoveVirtualControl " + this.BrokerDescription;

            // Ensure that all children are removed beforehand
            List<Object> childrenList = new List<Object>();
            GetSupportedVirtualControlChildren(control, ref childrenList);

            UInt64 controlId = mPlatformBroker.GetIdFromObject(control, false);
            Log.Info($"{methodName}: {control.GetType()} with ID {controlId} has {childrenList.Count} children to be removed");
            foreach (object child in childrenList)
            {
                RemoveVirtualControl(child);
            }

            // Now that all it's children have been removed we can remove itself
            if (control is Window)
            {
                mPlatformBroker.VirtualBroker.RemoveTopLevelWindow(controlId);
                Log.Info($"{methodName}: Removed Window with ID {controlId} from top-level Window map");
            }
            else
            {
                CVirtualControlTranslator vTranslator = (CVirtualControlTranslator)mPlatformBroker.TranslatorManager.GetTranslator(control);
                if (vTranslator != null)
                {
                    vTranslator.UnSubscribeToEvents(control);

                    WindowsFormsHost whost = control as WindowsFormsHost;
                    if (whost != null)
                    {
                        Log.Info($"{methodName}: Removing WindowsFormsHost controls");
                        RemoveWindowsFormsControls(whost);
                    }

                    mPlatformBroker.VirtualBroker.RemoveControlFromTranslatorMap(controlId);
                }
                else
                {
                    Log.Warning($"{methodName}: Could not find Translator for {control.GetType()} with ID: {controlId}");
                }
            }

            mPlatformBroker.VirtualBroker.RemoveObject(control);

            Log.Verbose($"{methodName}: Finished removing {control.GetType()} with ID {controlId}");
        }

        /// <summary>
        /// Delegates the hosted WinForms children to the WinForms framework broker with the same
        /// parent URI and HWND; without that broker it only logs an error.
        /// </summary>
        private void CreateWindowsFormsControls(WindowsFormsHost host, IpcUri parentUri, IntPtr hwnd)
        {
            string methodName = ClassName + ".CreateWindowsFormsControls " + this.BrokerDescription;

            IFrameworkBroker WindowsFormsBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.WindowsFormsUiFramework);
            if (WindowsFormsBroker != null)
            {
                WindowsFormsBroker.AddHostedControls(host, parentUri, hwnd);
            }
            else
            {
                Log.Error(methodName + ": WindowsForms Broker not found");
            }
        }

        /// <summary>
        /// Counterpart of CreateWindowsFormsControls, used during removal; without the WinForms
        /// broker it only logs an error.
        /// </summary>
        private void RemoveWindowsFormsControls(WindowsFormsHost host)
        {
            string methodName = ClassName + ".RemoveWindowsFormsControls " + this.BrokerDescription;

            IFrameworkBroker WindowsFormsBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.WindowsFormsUiFramework);
            if (WindowsFormsBroker != null)
            {
                WindowsFormsBroker.RemoveHostedControls(host);
            }
            else
            {
                Log.Error(methodName + ": WindowsForms Broker not found");
            }
        }

        /// <summary>
        /// Null is logged and rejected, and MenuItem is always rejected; everything else is decided
        /// by whether the translator manager supports the object.
        /// </summary>
        private bool IsSupportedVirtualControl(object control)
        {
            string methodName = ClassName + ".IsSupportedVirtualControl " + this.BrokerDescription;

            if (control == null)
            {
                Log.Warning(methodName + ": Control is null");
                return false;
            }

            // Not to be supported - handled by the menu translator
            if (control is MenuItem)
            {
                return false;
            }

            return mPlatformBroker.TranslatorManager.Supports(control);
        }

        /// <summary>
        /// Rejects only the listed types, whose contents are not exposed as separate children, so a
        /// Grid or Button is accepted and a ComboBox or TextBox is not. Any non-null object not in
        /// the list, including one that is not a FrameworkElement, is accepted.
        /// </summary>
        private bool IsSupportedVirtualControlContainer(object control)
        {
            string methodName = ClassName + ".IsSupportedVirtualControlContainer " + this.BrokerDescription;

            if (control == null)
            {
                Log.Warning(methodName + ": Control is null");
                return false;
            }

            //The current translator does not expose ScrollViewers etc

            if (control is TreeView ||
                control is ListView ||
                control is ListBox ||
                control is ComboBox ||
                control is Label ||
                control is RadioButton ||
                control is CheckBox ||
                control is TextBoxBase ||
                control is MenuBase)
                return false;

            // Covers Control containers such as: Buttons, ToolBarButtons, Thumbs, TreeViewItems, PasswordBoxes, TextBoxes, etc
            return true;
        }

        /// <summary>
        /// An ID of 0 means the virtual broker does not know the object, so it does not exist. A
        /// Window with a non-zero ID counts as existing even before the adapter is notified; any
        /// other object also needs AdapterNotified to be true.
        /// </summary>
        private bool VirtualControlExists(object control)
        {
            string methodName = ClassName + ".VirtualControlExists " + this.BrokerDescription;

            if (control == null)
            {
                Log.Warning(methodName + ": Control is null");
                return false;
            }

            UInt64 controlId = mPlatformBroker.VirtualBroker.GetIdFromObject(control);
            if (controlId == 0)
            {
                // Cannot determine the ID
                return false;
            }

            // Now search our VirtualControl registry to see if we already know this control
            // Ignore check for Window, adapter may not have processed it yet
            if (!(control is Window) && mPlatformBroker.VirtualBroker.AdapterNotified(control) == false)
            {
                Log.Warning($"{methodName}: Failed to find translator for Window {control.GetType()} with ID {controlId}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks VisualTreeHelper.GetParent upward until it reaches a Window or a supported
        /// control. For example, a Button inside an unsupported Grid inside a Window gets the
        /// Window. If it reaches null or an ancestor that is not a FrameworkElement first, that
        /// value is left in parent.
        /// </summary>
        private void GetSupportedVirtualControlParent(object control, ref object parent)
        {
            string methodName = ClassName + ".GetSupportedVirtualControlParent " + this.BrokerDescription;

            FrameworkElement element = control as FrameworkElement;
            if (element != null)
            {
                parent = VisualTreeHelper.GetParent(element);
                if (parent is Window)
                    return;

                if (!IsSupportedVirtualControl(parent))
                {
                    // Recursively search for a supported parent
                    GetSupportedVirtualControlParent(parent, ref parent);
                }
            }
        }

        /// <summary>
        /// Collects the nearest supported descendants in visual-tree order. It looks through
        /// unsupported elements but never below a supported one, because that child's own removal
        /// handles its subtree.
        /// </summary>
        private void GetSupportedVirtualControlChildren(object container, ref List<object> children)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(element);
                for (int c = 0; c < childCount; c++)
                {
                    FrameworkElement child = VisualTreeHelper.GetChild(element, c) as FrameworkElement;
                    if (child != null)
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
        /// Adds a ghost only under a parent that IsContainer accepts, and only if the control has
        /// none yet, so repeated visibility or add events do not duplicate it.
        /// </summary>
        private void AddGhost(object parent, object control)
        {
            if (IsContainer(parent))
            {
                if (!XrayMain.GhostExists(control))
                {
                    XrayMain.ControlAdded(parent, control, this);
                }
            }
        }

        /// <summary>
        /// Removes ghosts after their children, recursing through GetChildControls. A Window
        /// reports FormClosed when it has a ghost; other elements report ControlRemoved with the
        /// caller's disposing flag.
        /// </summary>
        private void RemoveGhost(object control, bool disposing)
        {
            if (XrayVisionEnabled)
            {
                FrameworkElement element = control as FrameworkElement;
                if (element != null)
                {
                    // Remove all children first
                    object[] children = GetChildControls(element);
                    foreach (object child in children)
                    {
                        RemoveGhost(child, disposing);
                    }

                    Window window = control as Window;
                    if (window != null)
                    {
                        bool isHideRequest = true;
                        // When this is the application's only window, the ghost database is saved
                        // and isHideRequest becomes false; closing any other window passes true.
                        if (Application.Current.Windows.Count == 1)
                        {
                            // Windows closing is a special case - force saving
                            XrayMain.SaveGhostDatabase();

                            // Force Windows remove any events from Ghost
                            isHideRequest = false;
                        }
                        if (XrayMain.GhostExists(window))
                        {
                            XrayMain.FormClosed(window, isHideRequest, this);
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
        /// Null and MenuItem are rejected; any other object is a ghost if it is a container or a
        /// supported virtual control, so either condition alone is enough.
        /// </summary>
        private bool IsSupportedGhost(object control)
        {
            if (control == null)
            {
                return false;
            }

            // For WPF, Ghost creation will be determined by IsSupportedVirtualControl() or IsContainer()
            // as the element may be a supported VirtualControl but not be a true Container

            // Not to be supported - handled by the menu translator
            if (control is MenuItem)
            {
                return false;
            }

            return IsContainer(control) || IsSupportedVirtualControl(control);
        }

        /// <summary>
        /// With GhostList.Version 1, a TabItem's parent is its logical Parent, taken without any
        /// support check. Every other element walks visual parents until a supported ghost; like
        /// the virtual-control walk, it stops at null or at an ancestor that is not a
        /// FrameworkElement.
        /// </summary>
        private void GetSupportedGhostParent(object control, ref object parent)
        {
            FrameworkElement element = control as FrameworkElement;

            if (element != null)
            {
                TabItem tab = control as TabItem;
                if (tab != null)
                {
                    if (GhostList.Version.Equals(1U))
                    {
                        parent = tab.Parent;
                        return;
                    }
                }
                parent = VisualTreeHelper.GetParent(element);

                if (!IsSupportedGhost(parent))
                {
                    // Try getting the supported parent of the parent
                    GetSupportedGhostParent(parent, ref parent);
                }
            }
        }

        /// <summary>
        /// A PasswordBox contributes no children. With GhostList.Version 1, a TabControl yields
        /// only its generated TabItems and skips the visual walk. A selected TabItem adds its
        /// Content object, which may not be a FrameworkElement, before the normal visual walk. All
        /// other elements collect their nearest supported visual descendants.
        /// </summary>
        private void GetSupportedGhostChildren(object container, ref List<object> children)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                if (container is PasswordBox)
                {
                    // The PasswordBox is not interrogatable (use Virtual instead)
                    return;
                }

                if (GhostList.Version.Equals(1U))
                {
                    TabControl tabContainer = container as TabControl;
                    if (tabContainer != null)
                    {
                        // For each tab, if ContainerFromItem returns a TabItem object, set it
                        foreach (object item in tabContainer.Items)
                        {
                            TabItem tab = tabContainer.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                            if (tab != null)
                            {
                                children.Add(tab);
                            }
                        }
                        return;
                    }

                    TabItem container_ = container as TabItem;
                    if (container_ != null)
                    {
                        TabControl tabControl = container_.Parent as TabControl;
                        if (tabControl != null)
                        {
                            if (tabControl.SelectedItem == container_)
                            {
                                children.Add(container_.Content);
                            }
                        }
                    }
                }
                int childCount = VisualTreeHelper.GetChildrenCount(element);
                for (int c = 0; c < childCount; c++)
                {
                    FrameworkElement child = VisualTreeHelper.GetChild(element, c) as FrameworkElement;
                    if (child != null)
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

        /// <summary>
        /// Climbs the logical tree to the first ancestor of type T, returning null if it reaches
        /// the root or a logical parent that is not a Visual.
        /// </summary>
        private static T GetLogicalAncestor<T>(Visual control) where T : Visual
        {
            Visual logicalVisualAncestor = LogicalTreeHelper.GetParent(control) as Visual;
            // Find first ancestor different from the item
            if (logicalVisualAncestor != null && !(logicalVisualAncestor is T))
            {
                logicalVisualAncestor = GetLogicalAncestor<T>(logicalVisualAncestor);
            }

            return logicalVisualAncestor as T;
        }

        /// <summary>
        /// Same search as GetLogicalAncestor, but it follows visual parents through
        /// VisualTreeHelper.
        /// </summary>
        private static T GetVisualAncestor<T>(Visual visual) where T : Visual
        {
            Visual logicalVisualAncestor = VisualTreeHelper.GetParent(visual) as Visual;
            // Find first ancestor different from the item
            if (logicalVisualAncestor != null && !(logicalVisualAncestor is T))
            {
                logicalVisualAncestor = GetVisualAncestor<T>(logicalVisualAncestor);
            }

            return logicalVisualAncestor as T;
        }
    }
}
