/*
 * Connects Windows Forms controls in the host process to a virtual-control platform and to the
 * Xray ghost tree. Native window-creation notifications are matched to Control instances. Each
 * accepted control is then announced with its translator, parent URI and container HWND, either at
 * once or through a queue that an idle timer drains in batches. Handlers hooked on ControlAdded,
 * VisibleChanged, ParentChanged, Shown and Disposed keep that announcement current as controls
 * appear, move or go away. Separate proxy notifications feed Xray with form load and close,
 * property changes, collection changes and layout calls. The geometry and container queries at the
 * end let the base broker walk the control tree. Shared state is the singleton, the lock-guarded
 * control queue, a static processing flag and a lazily built map of hosted WinForms controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using RaltaRix.Common.Utils;
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Interop;
using Torrovio.Xray;
using Torrovio.Xray.DotNet;
using Translators.DotNet.Common;
using Utilities = Torrovio.Brokers.Platform.DotNet.Utilities;
using Torrovio.Remoting;
using System.Collections;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    /// <summary>
    /// Provides control methods for communicating with a DATable framework.
    /// </summary>
    public class WinformsBrokerMain : global::Translators.DotNet.Common.FrameworkBrokerBase
    {
        // -- Enums
        private enum WinFormCreate
        {
            /// <summary>
            /// Outcome codes returned by CreateWinFormsVirtualControls and its wrappers. Callers
            /// collapse them through WasNewlyCreated, IsCreated and IsCreatedOrEnqueued to decide
            /// whether to report success and whether to walk into child controls.
            /// </summary>
            NULL_CONTROL,
            HANDLE_NOT_CREATED,
            ALREADY_CREATED,
            WPF_CONTROL_CREATED,
            WPF_CONTROL_NOT_CREATED,
            NOT_SUPPORTED,
            PARENT_HANDLE_ZERO,
            NOT_A_CONTROL,
            PARENT_NOT_CREATED,
            CREATED,
            NO_TRANSLATOR,
            /// <summary>
            /// Returned whenever the idle timer exists, because the real outcome is decided later
            /// on a timer tick. Callers still recurse into children on this value, so a whole
            /// subtree gets queued in parent-first order.
            /// </summary>
            ENQUEUED,
            /// <summary>
            /// Only SafeCreateWinFormsVirtualControls produces this value, after it catches an
            /// exception thrown during creation.
            /// </summary>
            EXCEPTION
        }

        /// <summary>
        /// Each member is a distinct power of two, from 0x1 up to 0x40000000, so several states can
        /// be combined with bitwise OR into one int and tested with AND.
        /// </summary>
        private enum ControlStates
        {
            STATE_CREATED = 0x1,
            STATE_VISIBLE = 0x2,
            STATE_ENABLED = 0x4,
            STATE_TABSTOP = 0x8,
            STATE_RECREATE = 0x10,
            STATE_MODAL = 0x20,
            STATE_ALLOWDROP = 0x40,
            STATE_DROPTARGET = 0x80,
            STATE_NOZORDER = 0x100,
            STATE_LAYOUTDEFERRED = 0x200,
            STATE_USEWAITCURSOR = 0x400,
            STATE_DISPOSED = 0x800,
            STATE_DISPOSING = 0x1000,
            STATE_MOUSEENTERPENDING = 0x2000,
            STATE_TRACKINGMOUSEEVENT = 0x4000,
            STATE_THREADMARSHALLPENDING = 0x8000,
            STATE_SIZELOCKEDBYOS = 0x10000,
            STATE_CAUSESVALIDATION = 0x20000,
            STATE_CREATINGHANDLE = 0x40000,
            STATE_TOPLEVEL = 0x80000,
            STATE_ISACCESSIBLE = 0x100000,
            STATE_OWNCTLBRUSH = 0x200000,
            STATE_EXCEPTIONWHILEPAINTING = 0x400000,
            STATE_LAYOUTISDIRTY = 0x800000,
            STATE_CHECKEDHOST = 0x1000000,
            STATE_HOSTEDINDIALOG = 0x2000000,
            STATE_DOUBLECLICKFIRED = 0x4000000,
            STATE_MOUSEPRESSED = 0x8000000,
            STATE_VALIDATIONCANCELLED = 0x10000000,
            STATE_PARENTRECREATING = 0x20000000,
            STATE_MIRRORED = 0x40000000
        }//ControlStates

        /// <summary>
        /// A second set of single-bit flags, with values 0x0001 through 0x2000, that combine the
        /// same way as ControlStates.
        /// </summary>
        private enum ControlStates2
        {
            STATE2_HAVEINVOKED = 0x0001,
            STATE2_SETSCROLLPOS = 0x0002,
            STATE2_LISTENINGTOUSERPREFERENCECHANGED = 0x0004,
            STATE2_INTERESTEDINUSERPREFERENCECHANGED = 0x0008,
            STATE2_MAINTAINSOWNCAPTUREMODE = 0x0010,
            STATE2_BECOMINGACTIVECONTROL = 0x0020,
            STATE2_CLEARLAYOUTARGS = 0x0040,
            STATE2_INPUTKEY = 0x0080,
            STATE2_INPUTCHAR = 0x0100,
            STATE2_UICUES = 0x0200,
            STATE2_ISACTIVEX = 0x0400,
            STATE2_USEPREFERREDSIZECACHE = 0x0800,
            STATE2_TOPMDIWINDOWCLOSING = 0x1000,
            STATE2_CURRENTLYBEINGSCALED = 0x2000
        }// ControlStates2

        /// <summary>
        /// Used with Control.Invoke to marshal creation onto a control's owning thread.
        /// SafeCreateWinFormsVirtualControls takes object, not Control, and still binds because
        /// method-group conversion accepts a less specific parameter type.
        /// </summary>
        private delegate WinFormCreate CreateWinFormsVirtualControlsDelegate(Control control);

        // -- Constants
        private const string WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsIdleTimeout";
        /// <summary>
        /// Configuration key for the hard ceiling on how long the idle timer may keep deferring
        /// while controls keep arriving.
        /// </summary>
        private const string MAX_WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsMaxIdleTimeout";
        /// <summary>
        /// Fallback ceiling in milliseconds, used when the configured maximum is missing or not
        /// above the idle timeout. If the idle timeout itself is larger, that larger value is used
        /// instead.
        /// </summary>
        private const int MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT = 2000;
        /// <summary>
        /// Lower-case full type name of the WinForms adapter parent. GetParentUri lower-cases the
        /// parent's type name and compares it with this to recognise hosted controls.
        /// </summary>
        private const String WIN_FORMS_ADAPTER = "system.windows.forms.integration.winformsadapter";
        /// <summary>
        /// Prefix for every log label built in this class.
        /// </summary>
        private const string ClassName = "WinformsBrokerMain";
        /// <summary>
        /// Single broker instance, created lazily by GetBroker and returned on every later call.
        /// </summary>
        public static WinformsBrokerMain sFrameworkBroker = null;

        // -- Member variables

        /// <summary>
        /// Milliseconds since last windows message to wait for no pending windows messages.
        /// </summary>
        private int WINFORMS_IDLE_TIMEOUT;

        /// <summary>
        /// Hard max for the <see cref="mWinFormsIdleTimer"/> when controls are continually created.
        /// The longest the timer will be allowed to run is <see cref="MAX_WINFORMS_IDLE_TIMEOUT"/>.
        /// </summary>
        private int MAX_WINFORMS_IDLE_TIMEOUT;

        /// <summary>
        /// Used to detect when the winforms application is idle.
        /// </summary>
        private IdleTimer mWinFormsIdleTimer;

        /// <summary>
        /// List of Windows Forms Controls queued for processing upon the next idle tick of <see cref="mWinFormsIdleTimer"/>.
        /// </summary>
        private Queue<Control> mWinFormsControlQueue;

        /// <summary>
        /// Indicates that the framework is processing controls on an idle tick of the <paramref name="mWinFormsIdleTimer"/>.
        /// </summary>
        private static bool mProcessingQueuedControls;

        /// <summary>
        /// This map is filled when WinFormsTranslator is used to host other Windows Forms (via ElementHost)
        /// </summary>
        private Dictionary<ulong, HostedWinFormsInfo> mHostedWinFormsHwndMap;



        // -- Member properties

        private bool WasNewlyCreated(WinFormCreate result)
        {
            // Only outcomes where a virtual control was produced during this call count as new.
            // ALREADY_CREATED and ENQUEUED do not count.
            return result == WinFormCreate.CREATED || result == WinFormCreate.WPF_CONTROL_CREATED;
        }

        private bool IsCreated(WinFormCreate result)
        {
            // Adds the already-announced case to the newly created ones, so a control that exists
            // counts as created.
            return result == WinFormCreate.ALREADY_CREATED || WasNewlyCreated(result);
        }

        private bool IsCreatedOrEnqueued(WinFormCreate result)
        {
            // Also accepts ENQUEUED. Callers use this to decide whether to recurse into children,
            // because a queued parent is expected to be created before its children when the queue
            // is drained in order.
            return result == WinFormCreate.ENQUEUED || IsCreated(result);
        }


        /// <summary>
        /// The constructor is private, so this is the only way to get an instance. The first call
        /// creates it and every later call returns that same object.
        /// </summary>
        public static IFrameworkBroker GetBroker()
        {
            string name = ClassName + ".GetBroker";

            if (sFrameworkBroker == null)
            {
                sFrameworkBroker = new WinformsBrokerMain();
                Log.Verbose(name + ": Creating instance of " + ClassName);
            }

            return sFrameworkBroker;
        }

        /// <summary>
        /// The base constructor runs first. The idle timer is set up only if mAdvancedConfigJson is
        /// non-null at this point. Otherwise mWinFormsIdleTimer and mWinFormsControlQueue stay
        /// null, and every creation request runs synchronously in
        /// CreateOrEnqueueWinFormsVirtualControls.
        /// </summary>
        private WinformsBrokerMain() : base()
        {
            string name = ClassName + "." + ClassName;

            // Initialize the idle timer if the Advanced Configuration json is non-null and has a value
            // WinFormsIdleTimeout.  If the json is null, it will not load.
            if (mAdvancedConfigJson != null)
            {
                SetupWinFormsIdleTimer();
            }
        }

        /// <summary>
        /// Notify the framework of the creation of a new native window.
        /// </summary>
        /// <param name="hwnd">The window's HWND.</param>
        /// <param name="beforeAdapter"><b>true</b> if this is called before the framework's window procedure is called.</param>
        /// <returns></returns>
        public override bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
        {
            string name = ClassName + ".WindowCreatedNotification (" + BrokerDescription + ")";

            // Only the notification raised before the framework's window procedure does any work.
            // The later call always returns false.
            if (!beforeAdapter) return false;


            // Control.FromHandle returns null for windows not owned by a WinForms Control in this
            // process. That case falls through to the error log and returns false.
            Control control = Control.FromHandle(hwnd);
            if (control != null)
            {
                Log.Verbose(string.Format("{0}: Found control {1} [{2}] for {3}", name, control.Name, control.GetType(), Utilities.HwndToString(hwnd)));

                // Check if a handle is being re-created due to a VisibleChanged event
                if (!control.IsHandleCreated)
                {
                    // The window exists but the Control does not yet report its handle as created,
                    // so this creation is ignored. The control is picked up later through another
                    // path, such as a VisibleChanged handler.
                    Log.Verbose(string.Format(
                        "{0}: Control of type {1}, {2} is in a 'forced' handle creation. Skipping processing",
                        name, control.GetType(), Utilities.HwndToString(hwnd)));
                    return false;
                }

                if (control is Form)
                {
                    Form f = control as Form;

                    // Before we send a created to the control before an adapter has been hooked. 
                    // Attach our handler so we can locate an adapter and use the API to send the notification 
                    // back to the control.
                    if (f.TopLevel)
                    {
                        // A top-level form first gets a message handler registered for
                        // WM_OS_IPC_INVOKE with Before timing. If that registration fails, nothing
                        // else happens and false is returned.
                        Log.Info(string.Format("{0}: Potential top-level form created.  Type:{1}, {2}",
                            name, f.GetType(), Utilities.HwndToString(hwnd)));

                        if (HandlerRegistration.RegisterHandlers(mPlatformBroker.VirtualBroker.RegisterHandler, hwnd, mPlatformBroker.VirtualBroker.WM_OS_IPC_INVOKE, TranslatorMessageProcExDelegate,
                               NotifyTimingFlags.Before) == false)
                        {
                            Log.Error(string.Format("{0}: RegisterHandlers failed for form {1}, {2}",
                                name, f.GetType(), Utilities.HwndToString(hwnd)));
                            return false;
                        }

                        Log.Info(name + ": Form registered for WM_OS_IPC_INVOKE messages");
                        // A visible form joins the approved top-level list right away. A hidden
                        // one waits for Shown, and OnFormShown then adds it and creates its
                        // children. Both branches return true, because the window itself has been
                        // accepted.
                        if (f.Visible)
                        {
                            Log.Info(name + ": Form is visible and will be added to list of approved top level forms");
                            AddTopLevelHwnd(hwnd, control);
                            return true;
                        }
                        else
                        {
                            Log.Info(name + ": Form is not visible and will be added to list of approved top level forms when shown");
                            f.Shown += new EventHandler(OnFormShown);
                            return true;
                        }

                    }
                    else if (f.IsMdiChild)
                    {
                        // An MDI child form becomes a virtual control itself. Its children are
                        // walked when it was created or queued, but true is returned only if it
                        // was created during this call, so a queued MDI child reports false.
                        Log.Info(String.Format("{0}: MDI child form created.  Type:{1}, {2}",
                            name, f.GetType(), Utilities.HwndToString(hwnd)));
                        WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(control);
                        if (IsCreatedOrEnqueued(result) && control.HasChildren)
                        {
                            Log.Verbose(string.Format("{0}: Need to create children of {1} ", name, control.GetType()) +
                                      string.Format("with ID 0x{0:X}", mPlatformBroker.GetIdFromObject(control, false)));
                            CreateChildrenOfWinFormsVirtualControls(control.Controls);
                        }
                        return WasNewlyCreated(result);
                    }

                }
                else if (!control.Visible)
                {
                    // Reached by non-Form controls that are hidden. OnControlVisibleChanged
                    // detaches itself the first time the control turns visible and then creates
                    // it, so the creation happens once.
                    Log.Verbose(string.Format("{0}: Child control, type:{1}, {2} is not yet visible.  ",
                    name, control.GetType(), Utilities.HwndToString(hwnd)) + "Created message will be sent when it becomes visible");

                    //Subscribe to the visible change to send the control created
                    control.VisibleChanged += new EventHandler(OnControlVisibleChanged);
                    return false;
                }


                // Reached by visible non-Form controls, and by Forms that are neither top-level
                // nor MDI children. A non-null container means some Form encloses the control, so
                // it can be created or queued now.
                if (GetVirtualContainer(control) != null)
                {
                    Log.Verbose(String.Format("{0}: Child control created.  Type:{1}, {2}",
                        name, control.GetType(), Utilities.HwndToString(hwnd)));
                    return WasNewlyCreated(CreateOrEnqueueWinFormsVirtualControls(control));
                }
                else if (control.Parent == null)
                {
                    //Encountered some some time-based issues with some orphans so 
                    // check for new parent and create a x-child control when it is set
                    control.ParentChanged += new System.EventHandler(OnControlAddedToForm);
                    // The handler attached just above, OnControlAddedToForm, removes itself on the
                    // first parent change. It creates the control only if that new parent is a
                    // Form.
                    Log.Info(String.Format("{0}: Added ParentChanged handler to {1}, {2}",
                        name, control.GetType(), Utilities.HwndToString(hwnd)));
                }
                else
                {
                    // The control has a parent but no enclosing Form. It is dropped without any
                    // handler, so it is not revisited unless another notification arrives.
                    Log.Warning(String.Format("{0}: Child control does not have an associated VirtualContainer and will be skipped.  Type:{1}, {2}",
                        name, control.GetType(), Utilities.HwndToString(hwnd)));
                }

            }
            else
            {
                Log.Error(name + ": Unable to find control for " + Utilities.HwndToString(hwnd));
            }

            // Every path that does not return earlier ends here, including the orphan case, which
            // only attached a handler.
            return false;
        }

        /// <summary>
        /// Notifies the framework of the destruction of a native window. 
        /// 'Disposed' event hooked up in other functions to take care of this. 
        /// No action needed here other than to provide an override.
        /// </summary>
        /// <param name="hwnd">The windows's HWND.</param>
        /// <returns></returns>
        public override bool WindowDestroyedNotification(IntPtr hwnd)
        {
            string name = ClassName + ".WindowDestroyedNotification (" + BrokerDescription + ")";

            // Always returns false. Cleanup happens in the Disposed handlers attached elsewhere,
            // OnFormDisposed and OnXrayControlDisposed, not in this notification.
            Control control = Control.FromHandle(hwnd);
            if (control != null)
            {
                Log.Verbose(string.Format("{0}: Found control {1} [{2}] for {3}", name, control.Name, control.GetType(), Utilities.HwndToString(hwnd)));
                Log.Verbose(name + ": * not doing anything with window-destroyed yet! *");
            }
            else
            {
                Log.Error(name + ": Unable to find control for " + Utilities.HwndToString(hwnd));
            }

            return false;
        }//WindowDestroyedNotification

        /// <summary>
        /// Accepts the notification and performs no action beyond building its log label.
        /// </summary>
        public override void MethodCalledNotification(global::RaltaRix.Translators.DotNetUiFramework uiFramework,
                                                      global::RaltaRix.Translators.DotNetMethod method)
        {
            string name = ClassName + ".MethodCalledNotification";
        }

        #region Proxy Notifications
        public void FormOnLoadNotification(Object thisObject, Object eventArgs)
        {
            // Every Xray proxy notification does nothing at all when XrayVisionEnabled is false.
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".FormOnLoadNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Warning(name + ": has null this");
                return;
            }

            Form control = thisObject as Form;

            if (control == null)
            {
                Log.Verbose(String.Format("{0}: {1} is not a Form.", name, control));
                return;
            }

            Log.Verbose(String.Format("{0}: {1} is loaded.", name, control));

            // Only top-level forms are reported to Xray. Hooking FormClosing here pairs each
            // FormLoaded with a later FormClosed from OnXrayFormClosing.
            if (control.TopLevel)
            {
                control.FormClosing += OnXrayFormClosing;

                XrayMain.FormLoaded(control, typeof(Control), this);
            }
            else
            {
                // Reading control.Handle for this log line creates the handle if it does not exist
                // yet.
                Log.Info(String.Format("{0}: {1} ['{2}'] with {3} is not top-level.", name, control, control.Text, Utilities.HwndToString(control.Handle)));
            }
        }

        /// <summary>
        /// The handler detaches itself first, so each FormLoaded registration yields at most one
        /// FormClosed report.
        /// </summary>
        private void OnXrayFormClosing(System.Object sender, EventArgs e)
        {
            Form topLevelForm = sender as Form;
            if (topLevelForm != null)
            {
                topLevelForm.FormClosing -= OnXrayFormClosing;

                bool bLastFormClosing = false;
                // MDI children are included in Application.OpenForms, so they are subtracted when
                // the closing form is an MDI container. Example: an MDI container with two
                // children open and no other forms gives a count of 3 - 2 = 1, which marks it as
                // the last form.
                int openFormCount = Application.OpenForms.Count;
                if (topLevelForm.IsMdiContainer)
                {
                    //child formsare counted as open forms, subtract them so we don't count them
                    openFormCount -= topLevelForm.MdiChildren.Length;
                }

                // The closing form also counts as last when it sits first in OpenForms, even if
                // other forms remain open.
                if (openFormCount == 1 ||
                    (openFormCount > 0 && Application.OpenForms[0] == sender))
                    bLastFormClosing = true;

                XrayMain.FormClosed(topLevelForm, bLastFormClosing, this);
            }
        }

        /// <summary>
        /// No Xray event is sent from here. Top-level closes are reported from OnXrayFormClosing,
        /// and this method only logs non-top-level forms.
        /// </summary>
        public void OnFormClosedNotification(Object thisObject, Object eventArgs)
        {
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".OnFormClosedNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Warning(name + ": has null this");
                return;
            }

            Form control = thisObject as Form;

            if (control == null)
            {
                Log.Verbose(String.Format("{0}: {1} is not a Form.", name, control));
                return;
            }

            Log.Verbose(String.Format("{0}: {1} closed.", name, control));

            if (control.TopLevel == false)
            {
                Log.Info(String.Format("{0}: {1} ['{2}'] with {3} is not top-level.", name, control, control.Text, Utilities.HwndToString(control.Handle)));
            }
        }

        public void SetPropertyNotification(Object thisObject, Object newValue, long ptrToPropertyName)
        {
            // Runs only when Xray is on and its operation modes include Designer. It then also
            // requires the sender to be a Control that already has a ghost.
            if (!XrayVisionEnabled || !XrayMain.OperationModes.IsSet(XrayOperationModes.Designer))
                return;

            string name = ClassName + ".SetPropertyNotification (" + BrokerDescription + ")";

            Control control = thisObject as Control;

            if (control == null)
            {
                return;
            }

            if (!XrayMain.GhostExists(control))
            {
                return;
            }

            // Convert the ptrToPropertyName to a String.
            string propertyName;

            try
            {
                // ptrToPropertyName is the address of a native null-terminated UTF-16 string.
                // PtrToStringUni reads characters up to the terminator. Any failure logs a warning
                // and ends the notification.
                IntPtr ptr = new IntPtr(ptrToPropertyName);
                propertyName = Marshal.PtrToStringUni(ptr);
            }
            catch (Exception e)
            {
                Log.Warning(name + ": exception casting native string to managed string - " + e.Message);
                return;
            }

            string attrValue;

            // A change is forwarded only for properties whose value Xray has cached for this
            // control. Properties that are not cached are ignored. The cached value is used only
            // for logging.
            if (XrayMain.TryGetCachedAttributeValue(control, propertyName, out attrValue))
            {
                Log.Verbose(string.Format("{0}: propertyName = [{1}], [{2}] changed to [{3}]",
                    name, propertyName, attrValue, newValue));

                XrayMain.AttributeChanged(control, propertyName, newValue, this);
            }
        }

        /// <summary>
        /// thisObject is the ControlCollection that received the control, and control is the
        /// control that was added.
        /// </summary>
        public void ControlAddedNotification(Object thisObject, Object control)
        {
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".ControlAddedNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Error(name + ": this is null");
                return;
            }

            Control addedControl = control as Control;

            if (addedControl == null)
            {
                Log.Verbose(name + ": control is null");
                return;
            }

            Control.ControlCollection controlCollection = thisObject as Control.ControlCollection;

            if (controlCollection == null)
            {
                Log.Error(String.Format("{0}: {1} is not a Control.ControlCollection", name, thisObject));
                return;
            }

            // If the added control's Parent is still null, the collection's Owner stands in as the
            // parent. Nothing is reported unless that parent already has a ghost.
            Control parent = addedControl.Parent;

            if (parent == null)
            {
                parent = controlCollection.Owner;
            }

            if (!XrayMain.GhostExists(parent))
                return;

            // The Disposed hook that follows is needed because disposal does not raise a removal
            // notification. OnXrayControlDisposed does the untracking instead.
            NotifyXrayEvent(name, "Control=" + ObjectToString(control), TraceLevel.Verbose);

            //Since Control.Disposed does not count as a Control.RemovedNotification we need to listen for disposed
            addedControl.Disposed += OnXrayControlDisposed;

            // Visible controls are reported at once. Hidden ones go through DeferToVisible and are
            // reported from the Invalidated or VisibleChanged handler installed there.
            if (IsVisible(addedControl))
                XrayMain.ControlAdded(parent, addedControl, this);
            else
            {
                NotifyXrayEvent(name, String.Format("{0} Visible: {1}", ObjectToString(control),
                                                    addedControl.Visible), TraceLevel.Verbose);
                DeferToVisible(addedControl);
            }
        }

        /// <summary>
        /// Installed by DeferToVisible. The handler stays attached until the control is visible and
        /// its parent has a ghost, so earlier visibility changes return without detaching it.
        /// </summary>
        private void OnXrayVisibleChanged(object sender, EventArgs e)
        {
            string name = ClassName + ".OnXrayVisibleChanged (" + BrokerDescription + ")";

            Control control = sender as Control;
            if (control == null)
            {
                Log.Verbose(name + ": control param is not a Control");
                return;
            }

            if (!IsVisible(control))
                return;

            NotifyXrayEvent(name, ObjectToString(control) + " now Visible", TraceLevel.Verbose);
            if (!XrayMain.GhostExists(control.Parent))
                return;


            // Panels that expose a Tab property are reported from this branch and return before
            // the general path below.
            if (control is Panel)
            {
                object obj = null;
                if (GetPropertyValue(control, "Tab", out obj))
                {
                    control.Invalidated -= OnXrayVisibleChanged;
                    XrayMain.ControlAdded(control.Parent, control, this);
                    return;
                }

            }

            // The general path detaches the handler before reporting, so a control is added to
            // Xray only once through it.
            control.VisibleChanged -= OnXrayVisibleChanged;
            XrayMain.ControlAdded(control.Parent, control, this);
        }

        /// <summary>
        /// Cleanup runs in this order: detach the handler, drop platform references and mappings,
        /// recurse through the children, and only then tell Xray the control was removed.
        /// </summary>
        private void OnXrayControlDisposed(object sender, EventArgs e)
        {
            string name = ClassName + ".OnXrayControlDisposed (" + BrokerDescription + ")";

            Control control = sender as Control;

            if (control == null)
            {
                Log.Verbose(name + ": control param is not a Control");
                return;
            }

            NotifyXrayEvent(name, "Control=" + sender.GetType().Name, TraceLevel.Verbose);

            control.Disposed -= OnXrayControlDisposed;

            mPlatformBroker.VirtualBroker.DereferenceControlObjects(control);

            mPlatformBroker.VirtualBroker.RemoveObject(control);

            // may be @design disposed the control
            // so children are not untracked through the Dispose
            RemoveChildControls(control);

            Log.Verbose(String.Format("{0}: {1} was disposed.", name, control));

            XrayMain.ControlRemoved(control, true, this);
        }

        /// <summary>
        /// thisObject is the ControlCollection the control left, and control is the control that
        /// was removed.
        /// </summary>
        public void ControlRemovedNotification(Object thisObject, object control)
        {
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".ControlRemovedNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Error(name + ": this is null");
                return;
            }

            Control.ControlCollection controlCollection = thisObject as Control.ControlCollection;

            if (controlCollection == null)
            {
                Log.Verbose(String.Format("{0}: {1} is not a Control.ControlCollection", name, thisObject));
                return;
            }

            Control removedControl = control as Control;

            if (removedControl == null)
            {
                Log.Verbose(name + ": control param is not a Control");
                return;
            }

            // The same Owner fallback as in ControlAddedNotification. parent.Disposing tells Xray
            // whether the removal happened while the parent was being disposed.
            Control parent = removedControl.Parent;
            if (parent == null)
            {
                parent = controlCollection.Owner;
            }

            NotifyXrayEvent(name, "Control=" + control.GetType().Name, TraceLevel.Verbose);

            Control owner = controlCollection.Owner;

            Log.Verbose(String.Format("{0}: {1} was removed from {2} {3}", name, removedControl, parent, owner));

            // Controls without a ghost were never reported to Xray, so no removal is reported for
            // them either.
            if (!XrayMain.GhostExists(removedControl))
            {
                Log.Verbose(String.Format("{0}: {1} has no Ghost", name, removedControl));
                return;
            }

            XrayMain.ControlRemoved(removedControl, parent.Disposing, this);
        }

        public void LayoutNotification(Object thisObject, DotNetMethod method)
        {
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".LayoutNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Verbose(name + ": this is null");
                return;
            }

            Control control = thisObject as Control;

            if (control == null)
            {
                Log.Verbose(String.Format("{0}: {1} not a Control.", name, control));
                return;
            }

            // SuspendLayout maps straight to Xray, and ResumeLayout is routed through
            // ResumeLayoutNotification with performLayout set to true. PerformLayout reads the
            // control's IsLayoutSuspended through GetPropertyValue and passes that flag on.
            if (method == DotNetMethod.SuspendLayout)
            {
                XrayMain.SuspendLayout(control, this);
            }
            else if (method == DotNetMethod.ResumeLayout)
            {
                // call ResumeLayoutNotification to handle exception running layoutnotification for ispb
                ResumeLayoutNotification(thisObject, true);
            }
            else if (method == DotNetMethod.PerformLayout)
            {
                object isLayoutSuspendedObj;
                GetPropertyValue(control, "IsLayoutSuspended", out isLayoutSuspendedObj);
                XrayMain.ResumeLayout(control, (bool)isLayoutSuspendedObj, this);
            }
        }

        /// <summary>
        /// Acts only when performLayout is true. It then reads IsLayoutSuspended the same way
        /// LayoutNotification does for PerformLayout. Its log label reuses the LayoutNotification
        /// name.
        /// </summary>
        public void ResumeLayoutNotification(Object thisObject, bool performLayout)
        {
            if (!XrayVisionEnabled)
                return;

            string name = ClassName + ".LayoutNotification (" + BrokerDescription + ")";

            if (thisObject == null)
            {
                Log.Verbose(name + ": this is null");
                return;
            }

            Control control = thisObject as Control;

            if (control == null)
            {
                Log.Verbose(String.Format("{0}: {1} not a Control.", name, control));
                return;
            }

            if (performLayout)
            {
                object isLayoutSuspendedObj;
                GetPropertyValue(control, "IsLayoutSuspended", out isLayoutSuspendedObj);
                XrayMain.ResumeLayout(control, (bool)isLayoutSuspendedObj, this);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns the name of the broker.
        /// </summary>
        public override string Name
        {
            // Fixed name made from the class name plus a " v20" suffix.
            get { return ClassName + " v20"; }
        }

        /// <summary>
        /// Returns the supported translators if any.
        /// </summary>
        public override DotNetTranslator[] ConfiguredTranslators
        {
            // Builds a new array on every read. Each entry gives an assembly name, which may end
            // in a wildcard, the translator type, the translator DLL and a version, where an empty
            // string means no version. The same assembly name appears several times paired with
            // different translator DLLs. The list holds 24 entries, within the preallocated
            // capacity of 25.
            get
            {
                List<DotNetTranslator> translators = new List<DotNetTranslator>(25);
                translators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                        "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                        "Torrovio.Translators.DotNet.v20.WindowsForms.dll",
                                                        "2.0.0.0"));

                translators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                        "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                        "Torrovio.Translators.DotNet.v40.WindowsForms.dll",
                                                        "4.0.0.0"));

                translators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                        "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                        "Torrovio.Translators.DotNet.v80.WindowsForms.dll",
                                                        "8.0.0.0"));

                //(assemblyName,type,path, version)
                translators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                                                        "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator",
                                                        "Torrovio.Translators.DotNet.v40.DevComponents.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                                                        "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator",
                                                        "Torrovio.Translators.DotNet.v80.DevComponents.dll",
                                                        ""));

                translators.Add(CreateDotNetTranslator("DevExpress.Data3",
                                                       "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                       "Torrovio.Translators.DotNet.v20.DevExpress.dll",
                                                       ""));
                translators.Add(CreateDotNetTranslator("DevExpress.Data.v*",
                                                       "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                       "Torrovio.Translators.DotNet.v20.DevExpress.dll",
                                                       ""));

                translators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v40.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v40.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v40.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraTab.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v40.DevExpress.dll",
                                                        ""));

                translators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v80.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v80.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v80.DevExpress.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraBars.v*",
                                                        "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                        "Torrovio.Translators.DotNet.v80.DevExpress.dll",
                                                        ""));

                // One entry names an exact versioned assembly. The wildcard entry after it uses
                // the same translator type but a different DLL.
                translators.Add(CreateDotNetTranslator("Infragistics2.Win.v11.1",
                                                       "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                       "Torrovio.Translators.DotNet.v40.Infragistics.dll",
                                                       ""));
                translators.Add(CreateDotNetTranslator("Infragistics2.Win.v*",
                                                        "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                        "Torrovio.Translators.DotNet.v20.Infragistics.dll",
                                                        ""));
                //1.2.0.5 is the last version by infragistics to support .net 2.0
                translators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars.v5.*",
                                                       "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                       "Torrovio.Translators.DotNet.v20.Infragistics.dll",
                                                       ""));

                //2.0 DLLs renamed to UltraWinToolbars
                translators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars",
                                                       "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                       "Torrovio.Translators.DotNet.v40.Infragistics.dll",
                                                       ""));

                translators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                                                        "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                        "Torrovio.Translators.DotNet.v40.Infragistics.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                                                        "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                        "Torrovio.Translators.DotNet.v80.Infragistics.dll",
                                                        ""));

                // The same wildcard assembly name is listed three times, once with each translator
                // DLL, and all with an empty version.
                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                        "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                        "Torrovio.Translators.DotNet.v20.Syncfusion.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                        "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                        "Torrovio.Translators.DotNet.v40.Syncfusion.dll",
                                                        ""));
                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                        "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                        "Torrovio.Translators.DotNet.v80.Syncfusion.dll",
                                                        ""));


                return translators.ToArray();
            }
        }

        /// <summary>
        /// Returns true if the window is a WinForms window.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        public override bool IsFrameworkWindow(IntPtr hwnd, string className)
        {
            // The class name is not used. A window counts only when WinForms can map its HWND to a
            // Control in this process.
            return Control.FromHandle(hwnd) != null;
        }

        /// <summary>
        /// Determines if the instance exists in the broker's
        /// list of maintained objects. 
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool UntrackControl(object o)
        {
            // We only subscribed to ControlCreated in WindowCreatedNotification so just 
            //initiate the untracking under this if scope.
            if (o is Control)
            {
                Control c = o as Control;
                c.ParentChanged -= new EventHandler(OnControlParentChanged);
                c.ControlAdded -= new ControlEventHandler(OnControlAdded);
                if (c is Form)
                {
                    (c as Form).Shown -= new EventHandler(OnFormShown);
                }
                else
                {
                    c.VisibleChanged -= new EventHandler(OnControlVisibleChanged);
                }

                // Now untrack the children that may not have handles created.
                if (c.HasChildren == true)
                {
                    // Only direct children that have no handle are removed here. Children with
                    // handles are expected to go through their own disposal.
                    foreach (Control child in c.Controls)
                    {
                        if (child.IsHandleCreated == false)
                        {
                            mPlatformBroker.VirtualBroker.RemoveObject(child, true);

                        }
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the top level form's hwnd given an ID for an instance.
        /// If the instance is found to be inside a Form, the Form hwnd is returned.
        /// Enables auto translator discovery  for WinForms-based apps. All WinForms
        /// apps should provide an implementation of this function
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            string name = ClassName + ".GetTopLevelHwndForObject (" + BrokerDescription + ")";

            IntPtr parentHwnd = IntPtr.Zero;

            object o = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId);

            if (o == null)
            {
                return IntPtr.Zero;
            }

            // ToolStripMenuItem does not have a Parent. So we need to special case this.
            if (o is ToolStripDropDownMenu)
            {
                // Drop-down menus are resolved from their owner item, source control or first
                // item, because their container cannot be found through Parent the way ordinary
                // controls are.
                return GetHwndForToolStripDropDownMenu(o as ToolStripDropDownMenu, objectId);
            }

            // Get the owner
            Control control = GetControlForVCC(o, objectId);
            if (control != null)
            {
                parentHwnd = IntPtr.Zero;
                Control virtualContainer = GetVirtualContainer(control);
                // Returns the enclosing form's handle when that handle exists. Without an
                // enclosing form it falls back to ControlHwndMap and then to the hosted-WinForms
                // map.
                parentHwnd = GetHwndFromVirtualContainer(virtualContainer, control, objectId);
                if (parentHwnd == IntPtr.Zero)
                {
                    Log.Error(string.Format("{0}: Could not find a valid container HWND for {1} with ID 0x{2:X}",
                                            name, control, objectId));
                }

                return parentHwnd;
            }

            return IntPtr.Zero;
        }//GetTopLevelHwndForObject
        public override bool AddHostedControls(object host, IpcUri parentUri, IntPtr hwnd)
        {
            // The host is read through reflection, looking for a public Child property. A host
            // without one, or whose Child is not a Control, makes this return false.
            PropertyInfo propertyInfo = host.GetType().GetProperty("Child");

            if (propertyInfo != null)
            {
                object child = propertyInfo.GetValue(host, new object[] { });

                Control controlChild = child as Control;
                if (controlChild != null)
                {
                    ulong objectId = mPlatformBroker.VirtualBroker.GetObjectId(controlChild);

                    // The id, HWND and parent URI are stored before creation, so GetParentUri and
                    // GetHwndFromVirtualContainer can resolve this control while it is created.
                    // Only the first registration for an id is kept.
                    if (!GetHostedWinFormsMap().ContainsKey(objectId))
                    {
                        GetHostedWinFormsMap().Add(objectId, new HostedWinFormsInfo(hwnd, parentUri));
                    }


                    // The child control is created or queued, and then its whole subtree is
                    // walked, whatever the outcome for the child.
                    CreateOrEnqueueWinFormsVirtualControls(controlChild);
                    CreateChildrenOfWinFormsVirtualControls(controlChild.Controls);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the object's references and mappings first. For a Control it then walks its
        /// descendants, or hands off to the WPF broker if it is an ElementHost.
        /// </summary>
        public override void RemoveHostedControls(object control)
        {
            mPlatformBroker.VirtualBroker.DereferenceControlObjects(control);
            mPlatformBroker.VirtualBroker.RemoveObject(control);

            if (control is Control)
            {
                RemoveChildControls(control as Control);
            }
        }

        /// <summary>
        /// Returns the framework name of this broker.
        /// </summary>
        public override string FrameworkName
        {
            get { return "WinForms"; }
        }
        /// <summary>
        /// Joins the id values from GetControlIdValues with ";". For example, the values "Form1"
        /// and "panel2" give "Form1;panel2". Non-Control objects get a descriptive string instead.
        /// </summary>
        public override string GetContainerUniqueIdentifier(object control)
        {
            string IDT_SEP = ";";
            if (control is Control)
            {

                string[] compareids = GetControlIdValues(control);
                string ids = string.Join(IDT_SEP, compareids);
                return ids;
            }
            return control.GetType().Name + " is not a Control";
        }

        // gets the control default label
        public override string GetDefaultLabel(object control)
        {

            // Returned unchanged for a null object.
            string label = "(null)";

            if (control != null)
            {


                label = control.GetType().Name;
                Control c = control as Control;
                if (c != null)
                {

                    // A non-empty Name is used as the label. Otherwise the type name gets the
                    // first five characters of Text appended. Example: an unnamed Button with Text
                    // "Submit Order" gives "Button" + "Submi" = "ButtonSubmi". Text-box types are
                    // excluded and keep the bare type name, so their text is never added.
                    if (!string.IsNullOrEmpty(c.Name))
                    {
                        label = c.Name;
                    }
                    else if (c is TextBoxBase == false)
                    {
                        //Try to get the "Text" property from the object. 
                        System.Reflection.PropertyInfo property = c.GetType().GetProperty("Text");
                        if (property != null)
                        {
                            string text = property.GetValue(c, new object[] { }) as string;
                            if (text.Length <= 5)
                            {
                                label += text;
                            }
                            else
                            {
                                label += text.Substring(0, 5);
                            }
                        }

                    }
                }
            }

            return label;
        }

        /// <summary>
        /// True only for a Form whose TopLevel is set. MDI children and controls embedded in other
        /// controls return false.
        /// </summary>
        public override bool IsTopLevel(object control)
        {
            if (control is Control)
            {
                if (control is Form)
                {
                    Form f = control as Form;
                    if (f.TopLevel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Any ScrollableControl counts as a container, which covers Panel, Form, UserControl and
        /// TabPage, except PropertyGrid and UpDownBase. TabControl, GroupBox and MdiClient are
        /// added explicitly because they do not derive from ScrollableControl.
        /// </summary>
        public override bool IsContainer(object control)
        {
            if (control is ScrollableControl)
            {
                if (control is PropertyGrid)
                {
                    return false;
                }

                if (control is UpDownBase)
                {
                    return false;
                }

                return true;
            }
            if (control is TabControl)
            {
                return true;
            }
            if (control is GroupBox)
            {
                return true;
            }
            if (control is MdiClient)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the control is a top-level Form or an MDI child Form.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public override bool IsFrameworkContainer(object control)
        {
            if (control is Control)
            {
                if (control is Form)
                {
                    Form f = control as Form;
                    if (f.TopLevel)
                    {
                        return true;
                    }

                    if (f.IsMdiChild)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reports a wrapped type for a container whose only child is itself a container. The
        /// child's full type name is returned only when the supported-type dictionary maps it to a
        /// different name, meaning the child's own type is not directly supported. Otherwise the
        /// result is false with an empty name.
        /// </summary>
        public override bool GetUnderlyingTypeName(object obj, out string underlyingTypeName)
        {
            underlyingTypeName = string.Empty;

            if (IsContainer(obj))
            {
                Control control = obj as Control;


                if (control.Controls.Count == 1 && IsContainer(control.Controls[0]))
                {
                    Type childType = control.Controls[0].GetType();

                    //does the unified attributes supported types dictionary
                    // have the real type
                    string supportedType = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(this)
                                                                        .GetSupportedTypeName(childType);

                    if (supportedType.Equals(childType.FullName) == false)
                    {
                        underlyingTypeName = childType.FullName;
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool HasChildControls(object container)
        {
            return (container is Control && (container as Control).Controls.Count > 0);
        }

        /// <summary>
        /// Copies the children into a new array, so later changes to the collection do not affect
        /// the result. Non-Controls give an empty array.
        /// </summary>
        public override object[] GetChildControls(object container)
        {
            Control control = container as Control;
            if (control == null)
            {
                return new object[] { };
            }

            List<object> controls = new List<object>();
            foreach (Control child in control.Controls)
            {
                controls.Add(child);
            }

            return controls.ToArray();
        }

        public override object GetParent(object instance)
        {
            if (instance is Control)
            {
                Control control = instance as Control;
                if (control.Parent != null)
                    return control.Parent;
            }
            return null;
        }

        /// <summary>
        /// A Control that is not Visible is never visible. A Panel whose synthetic tab-page caption
        /// resolves to an empty string is also treated as hidden, even when Visible is true.
        /// Non-Controls return false.
        /// </summary>
        public override bool IsVisible(object instance)
        {
            if (instance is Control)
            {
                Control c = instance as Control;

                if (!c.Visible)
                    return false;

                if (c is Panel)
                {
                    object o = string.Empty;

                    if (WinFormSynthetics.GetUltraTabPageCaption(this, instance, out o))
                    {
                        string t = o.ToString();

                        if (string.IsNullOrEmpty(t))
                            return false;
                    }

                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Panels with a Tab property wait on their parent's Invalidated event. The handler is
        /// removed and then added again, so repeated calls leave only one subscription. Other
        /// controls wait on VisibleChanged through OnXrayVisibleChanged.
        /// </summary>
        public override void DeferToVisible(object instance)
        {
            if (instance is Control)
            {
                if (instance is Panel)
                {
                    object obj = null;
                    if (GetPropertyValue(instance, "Tab", out obj))
                    {
                        (instance as Control).Parent.Invalidated -= OnUltraTabControlInvalidated;
                        (instance as Control).Parent.Invalidated += OnUltraTabControlInvalidated;
                        return;
                    }
                }

                //control container is not initially visible...so wait before exploding child controls

                Control control = instance as Control;
                control.VisibleChanged += OnXrayVisibleChanged;
            }
        }

        /// <summary>
        /// Raised on the parent of a Tab-bearing Panel and stays subscribed. Each time it fires, it
        /// reports children that are visible and have no ghost yet, so the GhostExists check keeps
        /// a child from being added twice.
        /// </summary>
        private void OnUltraTabControlInvalidated(object sender, EventArgs e)
        {
            string name = ClassName + ".OnUltraTabControlInvalidated (" + BrokerDescription + ")";

            Control control = sender as Control;

            if (control == null)
            {
                Log.Verbose(String.Format("{0}: {1} is not a Control", name, control));
                return;
            }
            Ghost ghost = XrayMain.GetGhost(control);

            if (ghost == null)
                return;

            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control c = control.Controls[i];
                // Children whose full type name contains "UltraTabSharedControlsPage" are skipped.
                if (!c.GetType().FullName.Contains("UltraTabSharedControlsPage")
                    && !XrayMain.GhostExists(c)
                    && IsVisible(c))
                    XrayMain.ControlAdded(c.Parent, c, this);
            }
        }

        //determines if the control represents the ghost and not considered an abort.
        public override bool IsCompatible(Ghost ghost, Object instance)
        {
            Control control = instance as Control;

            if (control == null)
                return false;

            if (ghost.InstanceAssigned(instance))
                return true;

            //if the type doesn't match, then don't claim the instance
            string instanceName = instance.GetType().FullName;

            if (!ghost.RealTypeName.Equals(instanceName))
                return false;

            if (IsFrameworkContainer(control) || control.GetType().Equals(typeof(UserControl)))
                return true;

            //some WinForms applications recreate containers to wrap its contents resulting
            //in differing instances but same location/dimensions. so we treat this as a compatible
            //instance to minimize tree flipping

            if (ghost.Parent.ContainerChildBehavior == ContainerChildBehavior.Relative)
            {
                ControlRect rc;

                if (!GetRect(instance, out rc))
                    return false;

                //the current control rect bounds completely
                //contains the instance rect or the instance
                //rect bounds contains the ghost rect

                if ((ghost.ControlRect.Contains(rc) || rc.Contains(ghost.ControlRect)))
                {
                    if (!ghost.HasInstance)
                        return true;
                }
            }

            if (!ghost.CompareInstance(instance))
                return false;

            return true;
        }

        /// <summary>
        /// width and height stay -1 for non-Controls. Otherwise they take the container's client
        /// size. Children whose rectangle cannot be read are skipped.
        /// </summary>
        public override Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height)
        {
            width = -1;
            height = -1;

            //UNSORTED!! callers are responsible for sorting


            Dictionary<object, ControlRect> d = new Dictionary<object, ControlRect>();
            Control c = container as Control;
            if (c != null)
            {
                width = c.ClientSize.Width;
                height = c.ClientSize.Height;

                foreach (Control child in c.Controls)
                {
                    ControlRect rc;

                    if (GetRect(child, out rc))
                    {
                        d.Add(child, rc);
                    }
                }
            }

            return d;
        }

        /// <summary>
        /// Location is relative to the parent's client area, while Width and Height are the
        /// control's outer size. Example: a control at (8,12) that is 75 by 23 gives ControlRect(8,
        /// 12, 75, 23). Non-Controls give ControlRect.Empty and false.
        /// </summary>
        public override bool GetRect(object instance, out ControlRect rect)
        {
            rect = ControlRect.Empty;

            Control c = instance as Control;
            if (c != null)
            {

                int x = c.Location.X;
                int y = c.Location.Y;
                int width = c.Width;
                int height = c.Height;

                rect = new ControlRect(x, y, width, height);

                return true;
            }

            return false;
        }

        #endregion

        #region Virtual Handling Methods
        protected override void AddAttributeDelegates()
        {
            // Maps attribute names to getter delegates. "Child Index" and "Initial Child Index"
            // share the same getter.
            mAttributeDelegates.Add("Initial Text", CreateParamAttributes.GetInitialText);
            mAttributeDelegates.Add("Initial Height", CreateParamAttributes.GetInitialHeight);
            mAttributeDelegates.Add("Initial Width", CreateParamAttributes.GetInitialWidth);
            mAttributeDelegates.Add("Initial X", CreateParamAttributes.GetInitialX);
            mAttributeDelegates.Add("Initial Y", CreateParamAttributes.GetInitialY);

            mAttributeDelegates.Add("Child Count", ContainerAttributes.GetChildCount);
            mAttributeDelegates.Add("Child Names", ContainerAttributes.GetChildNames);

            mAttributeDelegates.Add("Container Color", ContainerAttributes.GetContainerColor);
            mAttributeDelegates.Add("Container Depth", ContainerAttributes.GetContainerDepth);
            mAttributeDelegates.Add("Container RealTypeNames", ContainerAttributes.GetContainerRealTypeNames);
            mAttributeDelegates.Add("Container First Control Text", ContainerAttributes.GetContainerFirstControlText);

            mAttributeDelegates.Add("Real Type Name", WinFormSynthetics.GetRealTypeName);
            mAttributeDelegates.Add("UltraTabPage Caption", WinFormSynthetics.GetUltraTabPageCaption);
            mAttributeDelegates.Add("Tab Page Index", WinFormSynthetics.GetTabPageIndex);
            mAttributeDelegates.Add("Child Index", WinFormSynthetics.GetChildIndex);
            mAttributeDelegates.Add("Initial Child Index", WinFormSynthetics.GetChildIndex);
            mAttributeDelegates.Add("Z-Order", WinFormSynthetics.GetZOrder);
            mAttributeDelegates.Add("Link Label Links", WinFormSynthetics.GetLinkLabelLinks);
        }//AddSyntheticAttributeDelegates

        /// <summary>
        /// Set the idle timer for winforms applications. Values are read in from the Advanced Configuration json.
        /// Defaults are assumed to be correct and are checked before override.
        /// </summary>
        private void SetupWinFormsIdleTimer()
        {
            string n = ClassName + ".SetupWinFormsIdleTimer (" + BrokerDescription + ")";

            int tempInt;
            // The timer exists only when the idle timeout key parses to a positive int. Zero,
            // negative or missing values leave both timer and queue null, and creation stays
            // synchronous.
            if (AdvancedConfigurationHelper.ParseIntConfiguration(mAdvancedConfigJson, WINFORMS_IDLE_TIMEOUT_KEY, out tempInt))
            {

                //Now we have an int of some kind check that it's positive
                if (tempInt > 0)
                {
                    WINFORMS_IDLE_TIMEOUT = tempInt;
                    Log.Info(string.Format("{0}: AdvancedConfiguration contained {1} for {2}",
                                                n, WINFORMS_IDLE_TIMEOUT, WINFORMS_IDLE_TIMEOUT_KEY));

                    // The queue is created only together with the timer. The lock-based helpers
                    // that read it are reached only when the timer exists.
                    mWinFormsControlQueue = new Queue<Control>();

                    int tempMaxIdleTimeout;
                    // The ceiling is worked out from the idle timeout. Idle 500 with no maximum
                    // gives Max(2000, 500) = 2000, and idle 3000 with no maximum gives 3000. Idle
                    // 500 with a maximum of 400 gives 2000. Idle 500 with a maximum of 5000 uses
                    // 5000 as configured.
                    if (!AdvancedConfigurationHelper.ParseIntConfiguration(mAdvancedConfigJson, MAX_WINFORMS_IDLE_TIMEOUT_KEY,
                                                                            out tempMaxIdleTimeout))
                    {
                        //we ignored the hard max timer if the idle tick is already greater than that
                        MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                        Log.Warning(n + ": AdvancedConfiguration did not contain a value for WinFormsMaxIdleTimeout, "
                                    + $"using {MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT} milliseconds");
                    }
                    else if (tempMaxIdleTimeout <= WINFORMS_IDLE_TIMEOUT)
                    {
                        MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                        Log.Warning(string.Format("{0}: AdvancedConfiguration contained {1} for {2} ",
                                                    n, tempMaxIdleTimeout, MAX_WINFORMS_IDLE_TIMEOUT_KEY)
                                                    + $"which is less than {WINFORMS_IDLE_TIMEOUT_KEY}, using {MAX_WINFORMS_IDLE_TIMEOUT} milliseconds");
                    }
                    else
                    {
                        MAX_WINFORMS_IDLE_TIMEOUT = tempMaxIdleTimeout;
                        Log.Info(string.Format("{0}: AdvancedConfiguration contained {1} for {2}",
                                                    n, MAX_WINFORMS_IDLE_TIMEOUT, MAX_WINFORMS_IDLE_TIMEOUT_KEY));
                    }

                    // IdleTimer takes the idle timeout in milliseconds. The ceiling is converted
                    // to a TimeSpan through its milliseconds argument.
                    mWinFormsIdleTimer = new IdleTimer(WINFORMS_IDLE_TIMEOUT);
                    mWinFormsIdleTimer.Idle += WinFormsIdleTimerElapsedEventHandler;
                    mWinFormsIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAX_WINFORMS_IDLE_TIMEOUT);
                }
                else
                {
                    Log.Info(string.Format("{0}: AdvancedConfiguration contained {1} for {2}, ", n, tempInt,
                                                WINFORMS_IDLE_TIMEOUT_KEY) + "the WinForms IdleTimer will not be used");
                }
            }
            else
            {
                Log.Info(n + ": AdvancedConfiguration did not have a value for " + WINFORMS_IDLE_TIMEOUT_KEY +
                            ", the WinForms IdleTimer will not be used");
            }
        }

        /// <summary>
        /// Handle the <see cref="mWinFormsIdleTimer"/> Elapsed event. This is the core logic when the idle timer
        /// determines that it's time to process the queued controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinFormsIdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            string n = ClassName + ".WinFormsIdleTimerElapsedEventHandler (" + BrokerDescription + ")";
            // Guards against overlapping passes. If a pass is still running, the timer is
            // restarted or re-enabled so the queued controls get another tick instead of being
            // left behind.
            if (mProcessingQueuedControls)
            {
                Log.Info(n + ": We are currently processing controls, try again later");
                if (mWinFormsIdleTimer.Enabled)
                    mWinFormsIdleTimer.UpdateTimerState();
                else
                    mWinFormsIdleTimer.Enabled = true;
            }
            else
            {
                try
                {
                    // The flag is set before processing and cleared in finally, so an exception in
                    // a pass cannot leave it stuck and block later ticks. The flag is static and
                    // therefore shared across instances.
                    mProcessingQueuedControls = true;
                    Log.Info(n + ": Starting to process queued controls");
                    ProcessQueuedControls();
                }
                catch (Exception ex)
                {
                    Log.Error(n + ": Exception processing queued controls");
                    ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
                }
                finally
                {
                    mProcessingQueuedControls = false;
                    Log.Info(n + ": Finished processing queued controls");
                }
            }
        }

        /// <summary>
        /// Check to ensure that the idle timer is appropriate and process the control queue.
        /// </summary>
        private void ProcessQueuedControls()
        {
            string name = ClassName + ".ProcessQueuedControls (" + BrokerDescription + ")";
            // An empty queue on a tick is logged as an error and nothing else is done.
            if (GetControlQueueCount() == 0)
            {
                Log.Error(name + ": IdleTimer fired but there are no Controls to be processed");
            }
            else
            {
                ProcessControlQueueTillEmpty();
            }
        }

        /// <summary>
        /// Process the <see cref="mWinFormsControlQueue"/> queue until there are no more controls enqueued.
        /// </summary>
        private void ProcessControlQueueTillEmpty()
        {
            string name = ClassName + ".ProcessControlQueueTillEmpty (" + BrokerDescription + ")";
            // Each round swaps the queue out for a snapshot and works through that. Controls
            // queued during the round are caught by the outer loop, for example children queued
            // while a TabPage is created. The loop ends only after a round leaves the queue empty.
            while (GetControlQueueCount() > 0)
            {
                Queue<Control> tempQueue = GetControlQueueCopy();
                int count = tempQueue.Count;

                Log.Verbose(string.Format("{0}: There are {1} Controls in the queue to be processed", name, count));
                for (int i = 0; i < count; i++)
                {
                    Control control = tempQueue.Dequeue();
                    try
                    {
                        // Controls owned by another thread are created on that thread through
                        // Invoke, using the wrapper that turns exceptions into EXCEPTION. A
                        // failure on one control is traced and does not stop the rest of the
                        // snapshot.
                        if (control.InvokeRequired)
                        {
                            control.Invoke(new CreateWinFormsVirtualControlsDelegate(SafeCreateWinFormsVirtualControls),
                                        new object[] { control });
                        }
                        else
                        {
                            // Dequeued controls call the creator directly rather than
                            // CreateOrEnqueue, so they are not queued a second time.
                            CreateWinFormsVirtualControls(control);
                        }
                    }
                    catch (Exception e)
                    {
                        ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the <see cref="mWinFormsControlQueue"/> holding the same <see cref="Control"/>s.
        /// 
        /// This function also clears the <see cref="mWinFormsControlQueue"/> so it is empty and ready to be filled again
        /// with controls from the main UI thread.
        /// </summary>
        /// <returns></returns>
        private Queue<Control> GetControlQueueCopy()
        {
            Queue<Control> tempControlQueue;
            // The queue object itself is the lock shared with enqueueing and counting. Copying and
            // clearing together under it means no control is lost or processed twice between the
            // two steps.
            lock (mWinFormsControlQueue)
            {
                tempControlQueue = new Queue<Control>(mWinFormsControlQueue);
                mWinFormsControlQueue.Clear();
            }
            return tempControlQueue;
        }

        /// <summary>
        /// Returns the control associated with the virtual control container or the <paramref name="o"/>.
        /// </summary>
        /// <param name="o">Object to look for a control container of</param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private Control GetControlForVCC(object o, ulong objectId)
        {
            Control control = null;
            // ToolBarButton and ToolStripItem are not Controls, so their hosting control stands in
            // for them.
            if (o is ToolBarButton)
            {
                control = (o as ToolBarButton).Parent;
            }
            else if (o is ToolStripItem)
            {
                control = (o as ToolStripItem).GetCurrentParent();
            }

            if (control == null)
            {
                // When no hosting control was found, the object is fetched again by its id and
                // used only if it is a Control.
                control = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId) as Control;
            }
            return control;
        }

        /// <summary>
        /// Get a valid Hwnd for a virtual container from a <paramref name="tsDropDownMenu"/>.
        /// </summary>
        /// <param name="tsDropDownMenu"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private IntPtr GetHwndForToolStripDropDownMenu(ToolStripDropDownMenu tsDropDownMenu, ulong objectId)
        {
            string name = ClassName + ".GetHwndForToolStripDropDownMenu (" + BrokerDescription + ")";
            IntPtr parentHwnd = IntPtr.Zero;
            // Check for context menu source control
            ContextMenuStrip cms = tsDropDownMenu as ContextMenuStrip;
            // A context menu with a source control uses the form around that control. Without one,
            // it uses the form around the tool strip that currently holds its owner item.
            if (cms != null)
            {
                Control cmsSourceControl = cms.SourceControl;
                if (cmsSourceControl != null)
                {
                    Control virtualContainer = GetVirtualContainer(cmsSourceControl);
                    parentHwnd = GetHwndFromVirtualContainer(virtualContainer, cms, objectId);
                    Log.Info(string.Format("{0}: Got VCC HWND from ContextMenuStrip sourceControl {1} [{2}]",
                                            name, cmsSourceControl.GetType(), cmsSourceControl));
                }
                else
                {
                    // following should work for tool strip drop down menus that are children of tool strip menu items
                    ToolStripItem ownerItem = cms.OwnerItem;
                    if (ownerItem != null)
                    {
                        ToolStrip parent = ownerItem.GetCurrentParent();
                        if (parent != null)
                        {
                            Control virtualContainer = GetVirtualContainer(parent);
                            parentHwnd = GetHwndFromVirtualContainer(virtualContainer, cms, objectId);
                            Log.Info(string.Format("{0}: Got VCC HWND from ContextMenuStrip ownerItem {1} [{2}]", name,
                                                    ownerItem.GetType(), ownerItem));
                        }
                    }
                }
            }
            else
            {
                // for tool strip drop down menus that are children of tool strip menu items
                ToolStripItem dropDownItem = tsDropDownMenu.OwnerItem;
                // A plain drop-down menu uses the HWND already mapped for its owner item. Without
                // an owner item, it uses the HWND mapped for its first menu item. Both lookups
                // need that item to be present in ControlHwndMap.
                if (dropDownItem != null)
                {
                    ulong itemID = mPlatformBroker.VirtualBroker.GetIdFromObject(dropDownItem);
                    if (mPlatformBroker.ControlHwndMap.Contains(itemID))
                    {
                        parentHwnd = mPlatformBroker.ControlHwndMap.GetHwnd(itemID);
                        Log.Info(string.Format("{0}: Got VCC HWND from ToolStripDropDownMenu dropDownOwner {1} [{2}]",
                                                name, dropDownItem.GetType(), dropDownItem));
                    }
                }
                else
                {
                    // first item in tool strip drop down menu items collection is the owner tool strip or drop down item
                    ToolStripItemCollection menuItems = tsDropDownMenu.Items;
                    if (menuItems.Count > 0)
                    {
                        ToolStripItem tsDropDownMenuItem = menuItems[0];
                        ulong tsDropDownMenuItemID = mPlatformBroker.VirtualBroker.GetIdFromObject(tsDropDownMenuItem);
                        if (mPlatformBroker.ControlHwndMap.Contains(tsDropDownMenuItemID))
                        {
                            parentHwnd = mPlatformBroker.ControlHwndMap.GetHwnd(tsDropDownMenuItemID);
                            Log.Info(string.Format("{0}: Got VCC HWND from ToolStripDropDownMenu tsDropDownMenuItem {1} [{2}]",
                                                name, tsDropDownMenuItem.GetType(), tsDropDownMenuItem));
                        }
                    }
                }
            }

            if (parentHwnd == IntPtr.Zero)
            {
                Log.Error(name + ": Could not find a valid container " +
                          string.Format("HWND for control with type {0} and ID 0x{1:X}.  ",
                                        tsDropDownMenu.GetType(), objectId) +
                          "No valid virtualContainers found to associate with control");
            }
            else
            {
                Log.Verbose(string.Format("{0}: Control ID 0x{1:X} is on the VirtualControlContainer {2}",
                                            name, objectId, Utilities.HwndToString(parentHwnd)));
            }
            return parentHwnd;
        }

        /// <summary>
        /// Return the <see cref="IntPtr"/> for the <paramref name="virtualContainer"/>. 
        /// If <paramref name="virtualContainer"/> is null, attempt to get an HWND from 
        /// <see cref="mPlatformBroker.ControlHwndMap"/>.
        /// </summary>
        /// <param name="virtualContainer">Control to check</param>
        /// <param name="control"></param>
        /// <param name="objectId">Id of the control, used to look in <see cref="mPlatformBroker.ControlHwndMap"/></param>
        /// <returns></returns>
        private IntPtr GetHwndFromVirtualContainer(Control virtualContainer, Control control, ulong objectId)
        {
            // Three sources are tried in order: the container's own handle, the HWND mapped for
            // objectId, and the hosted-WinForms map. A container whose handle is not created
            // returns IntPtr.Zero without trying the other two.
            string name = ClassName + ".GetHwndFromVirtualContainer (" + BrokerDescription + ")";

            IntPtr parentHwnd = IntPtr.Zero;
            if (virtualContainer != null)
            {
                //The PersonalizeDialog requires a different handling for the case where 
                //the virtualContainer Panel are not yet visible (creates offscreen)
                if (virtualContainer.IsHandleCreated == true)
                {
                    Log.Verbose(string.Format("{0}: {1} with ID 0x{2:X}", name, control, objectId) +
                             string.Format(" is associated with visible virtualContainer type {0}", virtualContainer.GetType()));
                    parentHwnd = virtualContainer.Handle;
                }
                else
                {
                    Log.Info(string.Format("{0}: {1} with ID 0x{2:X}", name, control, objectId) +
                                           string.Format(" is associated with virtualContainer type {0}. VCC handle is not created", virtualContainer.GetType()));
                }
            }
            else
            {
                if (mPlatformBroker.ControlHwndMap.Contains(objectId))
                {
                    parentHwnd = mPlatformBroker.ControlHwndMap.GetHwnd(objectId);
                    Log.Verbose(string.Format("{0}: Control ID 0x{1:X} is mapped to virtualContainer {2}",
                                                name, objectId, Utilities.HwndToString(parentHwnd)));
                }
                else if (UsingHostedWinForms())
                {
                    // For each hosted entry, the control and then each of its ancestors is
                    // compared by id with the entry's key. The first match returns that entry's
                    // HWND, so a hosted control nested at any depth is found.
                    foreach (KeyValuePair<ulong, HostedWinFormsInfo> item in GetHostedWinFormsMap())
                    {
                        for (Control parent = control; parent != null; parent = parent.Parent)
                        {
                            if (item.Key == mPlatformBroker.VirtualBroker.GetIdFromObject(parent))
                            {
                                Log.Verbose(string.Format("{0}: Hosted Control ID 0x{1:X} is mapped to virtualContainer {2}",
                                            name, objectId, Utilities.HwndToString(item.Value.Hwnd)));
                                return item.Value.Hwnd;
                            }
                        }
                    }
                }

                if (parentHwnd == IntPtr.Zero)
                {
                    Log.Warning(string.Format("{0}: {1} with ID 0x{2:X}", name, control, objectId) +
                                           string.Format(" does not have an associated virtualContainer"));
                }
            }
            return parentHwnd;
        }

        /// <summary>
        /// Attached by CreateWinFormsVirtualControls to every control it creates, so controls added
        /// later to a created control get created as well. Exceptions are traced and not rethrown
        /// into WinForms.
        /// </summary>
        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            string n = ClassName + ".OnControlAdded (" + BrokerDescription + ")";

            try
            {
                Control control = e.Control;
                if (control == null)
                {
                    Log.Warning(string.Format("{0}: Sender type {1} added a null Control", n, sender));
                    return;
                }

                //[DAT-24654] Do not create RVCs for MDI children as they will be created on the form 
                //visible changed event.
                //[BUG-100577] Only skip MDI children. All other forms must be created or they will cause [BUG-100525]
                else if (control is Form && (control as Form).IsMdiChild)
                {
                    //skip these for now until the form becomes visible - after this add/remove
                    //processing winds down.  The forms will be created as part of the hide/show
                    //done by win forms in this condition
                    return;
                }
                else
                {
                    // Reading control.Handle for this log line creates the handle if it is
                    // missing. That affects the IsHandleCreated check made during creation.
                    Log.Info(string.Format("{0}: Control {1} was added.  {2}", n, control.GetType(),
                                            Utilities.HwndToString(control.Handle)));

                    WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(control);
                    if (IsCreatedOrEnqueued(result) && control.HasChildren)
                    {
                        Log.Verbose(string.Format("{0}: Need to create children of Control {1} with ID 0x{2:X}",
                                            n, control.GetType(), mPlatformBroker.GetIdFromObject(control, false)));
                        CreateChildrenOfWinFormsVirtualControls(control.Controls);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// Walks the children depth-first and goes into a child only when it was created or queued.
        /// Children of unsupported or postponed controls are not visited now. With the queue
        /// active, the whole subtree is queued parents first, which matters for the parent-created
        /// check during creation.
        /// </summary>
        private void CreateChildrenOfWinFormsVirtualControls(Control.ControlCollection controls)
        {
            string name = ClassName + ".CreateChildrenOfWinFormsVirtualControls (" + BrokerDescription + ")";
            foreach (Control childControl in controls)
            {
                // IsHandleCreated is checked first, so logging does not force a child's handle
                // into existence.
                string handle = childControl.IsHandleCreated ? Utilities.HwndToString(childControl.Handle) : "<handlenotcreated>";
                Log.Verbose(String.Format("{0}: Control {1} (handle={2}) will be created or enqueued",
                                            name, childControl, handle));

                WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(childControl);
                if (IsCreatedOrEnqueued(result) && childControl.HasChildren)
                {
                    Log.Verbose(string.Format("{0}: Need to create children of {1} ", name, childControl.GetType()) +
                                string.Format("with ID 0x{0:X}", mPlatformBroker.GetIdFromObject(childControl, false)));
                    CreateChildrenOfWinFormsVirtualControls(childControl.Controls);
                }
            }
        }

        /// <summary>
        /// Either enqueue the <paramref name="control"/> based on <see cref="mWinFormsIdleTimer"/> existing,
        /// or create the control immediately.
        /// </summary>
        /// <param name="control"></param>
        private WinFormCreate CreateOrEnqueueWinFormsVirtualControls(Control control)
        {
            // With no idle timer, creation happens right away and its real outcome is returned.
            if (mWinFormsIdleTimer == null)
            {
                return CreateWinFormsVirtualControls(control);
            }
            else
            {
                // Every enqueue restarts or enables the timer, which pushes processing back while
                // controls keep arriving. The MaximumIdleTimeout set in SetupWinFormsIdleTimer
                // bounds how long that can go on.
                lock (mWinFormsControlQueue)
                {
                    mWinFormsControlQueue.Enqueue(control);
                }
                if (mWinFormsIdleTimer.Enabled)
                {
                    mWinFormsIdleTimer.UpdateTimerState();
                }
                else
                {
                    mWinFormsIdleTimer.Enabled = true;
                }

                return WinFormCreate.ENQUEUED;
            }
        }

        /// <summary>
        /// Wrapper function to be used when Invoke is required to safelyCreateWinFormsVirtualControls.
        /// </summary>
        /// <param name="control"></param>
        private WinFormCreate SafeCreateWinFormsVirtualControls(object control)
        {
            string name = ClassName + ".SafeCreateWinFormsVirtualControls (" + BrokerDescription + ")";

            WinFormCreate result;

            try
            {
                result = CreateWinFormsVirtualControls(control);
            }
            catch (Exception e)
            {
                Log.Error(name + ": Exception creating WinForms virtual controls");
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, e);
                result = WinFormCreate.EXCEPTION;
            }

            return result;
        }

        /// <summary>
        /// Create the given control if appropriate
        /// </summary>
        /// <param name="control">The control to create</param>
        private WinFormCreate CreateWinFormsVirtualControls(object control)
        {
            string name = ClassName + ".CreateWinFormsVirtualControls (" + BrokerDescription + ")";

            if (control == null)
            {
                Log.Warning(name + ": Control is null");
                return WinFormCreate.NULL_CONTROL;
            }

            // A control without a handle waits for VisibleChanged. The handler is removed and then
            // added again, so repeated attempts leave exactly one subscription.
            if ((control is Control) && !((Control)control).IsHandleCreated)
            {
                Log.Info(string.Format("{0}: Control {1} does not have a handle assigned. Wait for it to be made visible.", name, control.GetType()));
                // If the control handle has not been acquired we should wait until the visible is set to true. Only do this if not handled before to avoid duplicate event handlers.
                ((Control)control).VisibleChanged -= OnControlVisibleChanged;
                ((Control)control).VisibleChanged += OnControlVisibleChanged;
                return WinFormCreate.HANDLE_NOT_CREATED;
            }

            // if we dont have it yet, and we know we can supply it - queue it for validation/creation
            Log.Verbose(string.Format("{0}: Control with type {1}", name, control.GetType()));

            // Check to see if the control has already been created
            if (mPlatformBroker.VirtualBroker.GetTranslatorIdForObject(mPlatformBroker.GetIdFromObject(control, true)) != 0)
            {
                IpcUri uri = mPlatformBroker.GetUriFromObject(control);
                Log.Info(String.Format("{0}: Control with type {1} and uri={2} already created. Skipping",
                                            name, control.GetType(), uri));
                return WinFormCreate.ALREADY_CREATED;
            }

            // Check if Control is ElementHost
            ElementHost host = control as ElementHost;
            // An ElementHost is handed to the WPF framework broker instead of a WinForms
            // translator.
            if (host != null)
            {
                if (CreateElementHostControls(host))
                {
                    return WinFormCreate.WPF_CONTROL_CREATED;
                }
                else
                {
                    return WinFormCreate.WPF_CONTROL_NOT_CREATED;
                }
            }

            // Check if the control is supported
            if (!mPlatformBroker.TranslatorManager.Supports(control))
            {
                Log.Warning(string.Format("{0}: No translator supports Control with type {1}.", name, control.GetType()));
                return WinFormCreate.NOT_SUPPORTED;
            }

            // Check for a handled translator
            CVirtualControlTranslator translator = mPlatformBroker.TranslatorManager.GetTranslator(control);
            if (translator != null)
            {
                IpcUri uri = mPlatformBroker.GetUriFromObject(control);

                // Get the action messenger's HWND,
                IntPtr parentHwnd = GetTopLevelHwndForObject(uri.ObjectId);
                // Without a container HWND there is nowhere to send the creation message, so the
                // control is skipped for now.
                if (parentHwnd == IntPtr.Zero)
                {
                    Log.Info(string.Format("{0}: Unable to create Control {1}, uri={2}, parentHwnd is 0", name, control.GetType(), uri));
                    return WinFormCreate.PARENT_HANDLE_ZERO;
                }

                Control controlObj = control as Control;
                if (controlObj == null)
                {
                    Log.Info(string.Format("{0}: Control {1}, uri={2} is not a Windows.Forms.Control", name, control.GetType(), uri));
                    return WinFormCreate.NOT_A_CONTROL;
                }

                // An empty parent URI, meaning the parent is a top-level form or the control has
                // no parent, passes this check. A non-empty one must already be announced,
                // otherwise PARENT_NOT_CREATED is returned so the parent is never announced after
                // its child.
                IpcUri parentUri = GetParentUri(controlObj);
                if (parentUri.IsEmpty == false && mPlatformBroker.VirtualBroker.GetTranslatorIdForObject(parentUri.ObjectId) == 0)
                {
                    Log.Info(string.Format("{0}: Postpone creation of Control {1}, uri={2}, parent {3} not yet created",
                                            name, controlObj.GetType(), uri, parentUri));
                    return WinFormCreate.PARENT_NOT_CREATED;
                }

                // These handlers are attached only after all the checks above pass. Controls added
                // later and reparenting are then tracked for announced controls only.
                controlObj.ControlAdded += new ControlEventHandler(OnControlAdded);
                controlObj.ParentChanged += new EventHandler(OnControlParentChanged);

                // The creation notice carries the interface and target type names from the
                // translator, plus the control's own type name and version from TypeHelper.
                mPlatformBroker.VirtualBroker.SendControlCreatedNotification(parentHwnd, uri, parentUri,
                                                translator.VirtualInterfaceTypeName(control),
                                                translator.TargetTypeName(control),
                                                global::RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetTypeName(control),
                                                global::RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetVersion(control));

                translator.SubscribeToEvents(control);
                if (XrayVisionEnabled)
                    XrayMain.AssignTargetTypeName(control, translator.TargetTypeName(control));

                // Before we mark ElementHost controls as created, we need to create the children of the 
                // TabPage, so that all of the WPF Controls inside each TabPage are known when the ElementHost first
                // sends the MethodCalled:OnGotFocus message.
                if (control is TabPage)
                {
                    // A TabPage's children are created before the page is tied to its HWND. That
                    // way everything inside each page is known before the hosted content first
                    // reports focus.
                    CreateChildrenOfWinFormsVirtualControls(((Control)control).Controls);
                }

                // Ties the control's URI to the container HWND as the final step of a successful
                // creation.
                mPlatformBroker.VirtualBroker.AssociateControlWithHwnd(mPlatformBroker.GetUriFromObject(control), parentHwnd);

                return WinFormCreate.CREATED;
            }

            // The control gets no translator
            Log.Warning(string.Format("{0}: Control {1} gets NULL translator", name, control));
            return WinFormCreate.NO_TRANSLATOR;
        }

        /// <summary>
        /// Returns false when there is no WPF broker, the parent URI is empty, or the HWND found
        /// through the parent's object id is zero. CreateWinFormsVirtualControls reports any of
        /// these as WPF_CONTROL_NOT_CREATED.
        /// </summary>
        private bool CreateElementHostControls(ElementHost host)
        {
            IFrameworkBroker wpfFrameworkBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.Wpf);
            if (wpfFrameworkBroker != null)
            {
                IpcUri parentUri = GetParentUri(host);
                IntPtr parentHwnd = GetTopLevelHwndForObject(parentUri.ObjectId);
                if (parentUri.Equals(IpcUri.Empty) || parentHwnd.Equals(IntPtr.Zero))
                {
                    return false;
                }
                else
                {
                    return wpfFrameworkBroker.AddHostedControls(host, parentUri, parentHwnd);
                }
            }
            return false;
        }

        private void RemoveElementHostControls(ElementHost host)
        {
            IFrameworkBroker wpfFrameworkBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.Wpf);
            if (wpfFrameworkBroker != null)
            {
                wpfFrameworkBroker.RemoveHostedControls(host);
            }
        }

        /// <summary>
        /// Created on first use. Code that must not allocate it checks UsingHostedWinForms instead.
        /// </summary>
        private Dictionary<ulong, HostedWinFormsInfo> GetHostedWinFormsMap()
        {
            if (mHostedWinFormsHwndMap == null)
            {
                mHostedWinFormsHwndMap = new Dictionary<ulong, HostedWinFormsInfo>();
            }
            return mHostedWinFormsHwndMap;
        }

        private bool UsingHostedWinForms()
        {
            // The null-conditional gives null when the map was never built, and null > 0 is false,
            // so this is false until a hosted control is registered.
            return (mHostedWinFormsHwndMap?.Count > 0);
        }


        /// <summary>
        /// Only a ToolStripDropDownMenu with an announced owner item gets a parent URI. Everything
        /// else returns IpcUri.Empty and is placed directly under the VCC.
        /// </summary>
        private IpcUri GetParentUriForOrphan(Control currentControl)
        {
            string name = ClassName + ".GetParentUriForOrphan (" + BrokerDescription + ")";

            IpcUri parentUri = IpcUri.Empty;
            if (currentControl is ToolStripDropDownMenu)
            {
                ToolStripItem ownerItem = (currentControl as ToolStripDropDownMenu).OwnerItem;

                //The owner item may not be created for context menu strip.
                //Therefore, use VCC for such situations to avoid orphaning.
                //(possibly revist for logic for dynamically loading context menus when used with context menu strips).
                if (ownerItem != null)
                {
                    parentUri = mPlatformBroker.GetUriFromObject(ownerItem);
                }

                if (parentUri.IsEmpty == true)
                {
                    string strOwnerItem = (ownerItem != null) ? ownerItem.ToString() : "null";
                    Log.Info(string.Format("{0}: Control {1} will be placed under the VCC; ", name, currentControl) +
                    "ownerItem " + strOwnerItem);
                }
            }
            else
            {
                Log.Warning(string.Format("{0}: Could not find a parent for Control {1}, it will be orphaned under the VCC",
                            name, currentControl));
            }

            return parentUri;
        }

        private IpcUri GetParentUri(Control currentControl)
        {
            string name = ClassName + ".GetParentUri (" + BrokerDescription + ")";

            IpcUri parentUri;
            Form parentForm = currentControl.Parent as Form;
            // A child of a top-level form gets an empty parent URI, which places it directly under
            // the container window. That is also why CreateWinFormsVirtualControls does not
            // require such a parent to be announced first.
            if (parentForm != null && parentForm.TopLevel && parentForm.IsMdiChild == false)
            {
                // Do not parent to the top-level form at this time. For DAT Test Automation 2.0, a DataTestAutomationInvoke 
                // window will be used for messaging in winforms apps with Form as the top control (udpating parentUri to parent to the instance). 
                // DataTestAutomation 2.0 sends messages to the Form window proc.
                Log.Verbose(string.Format("{0}: The Parent of Control {1} is a top-level Form, parentUri is Empty", name, currentControl.GetType()));
                parentUri = IpcUri.Empty;
            }
            else
            {
                string parentType = (currentControl.Parent == null) ? "<null>" : currentControl.Parent.GetType().ToString();
                Log.Verbose(string.Format("{0}: The Parent of Control {1} is not a top-level Form, it is a {2}", name, currentControl, parentType));
                Control parent = currentControl.Parent;
                if (parent != null)
                {
                    // check if hosted
                    HostedWinFormsInfo info;
                    // A control counts as hosted only when the hosted map is in use, its parent's
                    // lower-cased type name equals WIN_FORMS_ADAPTER, and the control's own id is
                    // a key in the map. The parent URI stored at registration is then used.
                    if (UsingHostedWinForms() && parent.GetType().ToString().ToLower().Equals(WIN_FORMS_ADAPTER)
                        && GetHostedWinFormsMap().TryGetValue(mPlatformBroker.GetIdFromObject(currentControl, true), out info))
                    {
                        Log.Info(String.Format("{0}: Using Parent ID {1} for this Hosted WinForms Control", name, info.ParentUri));
                        return info.ParentUri;
                    }

                    parentUri = mPlatformBroker.GetUriFromObject(parent);
                }
                else
                {
                    parentUri = GetParentUriForOrphan(currentControl);
                }
            }

            return parentUri;
        }

        /// <summary>
        /// Returns the outermost form that serves as the control's container, or null. FindForm
        /// includes the control itself when it is a Form.
        /// </summary>
        private Control GetVirtualContainer(Control control)
        {
            string name = ClassName + ".GetVirtualContainer (" + BrokerDescription + ")";
            if (control == null)
            {
                Log.Info(name + ": Control is NULL");
                return null;
            }

            Control virtualContainer = null;
            Form vcc = control.FindForm();
            if (vcc != null)
            {
                // find the top-level parent form
                if (vcc == control || (vcc.ParentForm != null && vcc.ParentForm != vcc))
                {
                    while (vcc.ParentForm != null)
                    {
                        vcc = vcc.ParentForm;
                    }
                }
                else if (vcc.IsMdiChild)
                {
                    // DAT-4434 This is a child of MDI parent form.  Back up to the parent of the form. 
                    // For some applications, controls that are dropdowns are not children of the Owner form
                    // ContainingForm references the parent of the Owner form.
                    while (vcc != null && vcc.Parent != null)
                    {
                        vcc = vcc.Parent.FindForm();
                    }
                }

                // We are done finding the vcc. Set our output variable.  

                virtualContainer = vcc;
            }
            else
            {
                Log.Info(string.Format("{0}: Could not identify a VirtualControlContainer for {1}", name, control));
            }
            return virtualContainer;
        }

        /// <summary>
        /// Will either create the virtual control when a parent is assigned, or at the time of the
        /// control being added to the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnControlAddedToForm(object sender, EventArgs e)
        {
            string n = ClassName + ".OnControlAddedToForm (" + BrokerDescription + ")";
            try
            {
                Control c = sender as Control;
                if (c == null)
                {
                    Log.Warning(string.Format("{0}: [{1}] is not System.Windows.Forms.Control.", n, sender.GetType()));
                    return;
                }
                // Detaches before doing anything, so this handler runs once. A first reparent to a
                // non-Form parent leaves the control uncreated and no longer watched.
                c.ParentChanged -= new EventHandler(OnControlAddedToForm);
                if (c.Parent is System.Windows.Forms.Form)
                {
                    Log.Warning(string.Format("{0}: [{1} was added to {2}", n, c, c.Parent));
                    WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(c);
                    if (IsCreatedOrEnqueued(result) && c.HasChildren)
                    {
                        Log.Verbose(string.Format("{0}: Need to create children of {1} with ID 0x{2:X}",
                            n, c, mPlatformBroker.GetIdFromObject(c, false)));
                        CreateChildrenOfWinFormsVirtualControls(c.Controls);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// Visible change will create the virtual controls when the control becomes visible.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnControlVisibleChanged(object sender, EventArgs e)
        {
            string n = ClassName + ".OnControlVisibleChanged (" + BrokerDescription + ")";
            try
            {
                if (sender is Control)
                {
                    Control control = sender as Control;
                    // Works only on a change to visible. The handler detaches first, so each
                    // subscription leads to one creation attempt. Hiding the control again has no
                    // effect.
                    if (control.Visible)
                    {
                        control.VisibleChanged -= OnControlVisibleChanged;
                        // Reading control.Handle for this log line creates the handle if needed,
                        // so the IsHandleCreated check during creation passes.
                        Log.Info(string.Format("{0}: Control {1} made visible.  {2}",
                                                n, control.GetType(), Utilities.HwndToString(control.Handle)));

                        WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(control);
                        if (IsCreatedOrEnqueued(result) && control.HasChildren)
                        {
                            Log.Verbose(string.Format("{0}: Need to create children of {1} with id 0x{2:X}",
                                                n, control, mPlatformBroker.GetIdFromObject(control, false)));
                            CreateChildrenOfWinFormsVirtualControls(control.Controls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// After a top-level form has been shown, it is added to the form list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormShown(object sender, EventArgs e)
        {
            string n = ClassName + ".OnFormShown (" + BrokerDescription + ")";
            try
            {
                if (sender is Form)
                {
                    Form form = sender as Form;
                    //Only do these operations once per form handled here!
                    form.Shown -= OnFormShown;
                    if (form.TopLevel == true)
                    {
                        // A top-level form is not announced as a virtual control. It is added as a
                        // top-level window, which also hooks its Disposed event, and then only its
                        // children are created.
                        Log.Info(string.Format("{0}: Adding form {1}, {2} to the list of approved top level forms",
                            n, form, Utilities.HwndToString(form.Handle)));

                        // DAT-4904; formClosedNotification will never occur if this method isn't called for forms. 
                        AddTopLevelHwnd(form.Handle, form);

                        Log.Info(n + ": Creating form's virtual control children");
                        CreateChildrenOfWinFormsVirtualControls(form.Controls);
                    }
                    else if (form.IsMdiChild)
                    {
                        Log.Info(string.Format("{0}: MDI child form created.  Type:{1}, {2}",
                            n, form.GetType(), Utilities.HwndToString(form.Handle)));

                        // An MDI child is created or queued here without walking its children,
                        // unlike the nested-form branch below.
                        CreateOrEnqueueWinFormsVirtualControls(form);
                    }
                    else
                    {
                        Log.Info(string.Format("{0}: Nested form created.  Type:{1}, {2}",
                            n, form.GetType(), Utilities.HwndToString(form.Handle)));

                        WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(form);
                        if (IsCreatedOrEnqueued(result) && form.HasChildren)
                        {
                            Log.Info(n + ": Creating nested form's virtual control children");
                            CreateChildrenOfWinFormsVirtualControls(form.Controls);
                        }
                    }
                }
            }
            catch (ObjectDisposedException od)
            {
                // The form may be disposed by the time Shown is handled. That exception is traced
                // at verbose level and otherwise ignored, while any other exception is traced in
                // full.
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Verbose, n + ": Event Sender: {0}. Exception: {1}",
                    new object[] { sender != null ? sender.ToString() : "null", od.ToString() });
                //[DAT-29270] if the form is disposed will throw this exception. Just ignore and continue. 
                //[DAT-26724] If a form is closed then shown very quickly the Disposed exception can occur.
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// Attached only to controls that were announced. The container HWND is read before the
        /// parent check, and it comes from the virtual broker's own lookup rather than from this
        /// class's override.
        /// </summary>
        private void OnControlParentChanged(object sender, EventArgs e)
        {
            string n = ClassName + ".OnControlParentChanged (" + BrokerDescription + ")";
            try
            {
                Control control = sender as Control;
                if (control == null)
                {
                    Log.Warning(string.Format("{0}: sender is not System.Windows.Forms.Control.  Type is {1}",
                                            n, sender.GetType()));
                    return;
                }

                IpcUri controlUri = mPlatformBroker.GetUriFromObject(control);
                IntPtr parentHwnd = mPlatformBroker.VirtualBroker.GetTopLevelHwndForObject(controlUri.ObjectId);
                IpcUri parentUri;
                if (control.Parent != null)
                {
                    parentUri = mPlatformBroker.GetUriFromObject(control.Parent);
                }
                else
                {
                    // Losing its parent removes the control and its whole subtree instead of
                    // sending a reparent notice.
                    Log.Info(string.Format("{0}: Parent is null for Control uri={1}, type={2}. This control and it's children will be destroyed.",
                                n, controlUri, control.GetType()));
                    mPlatformBroker.VirtualBroker.RemoveObject(control);
                    RemoveChildControls(control);
                    return;
                }
                Log.Info(string.Format("{0}: Control being reparented: Control uri={1}, type={2}, new parent uri={3}",
                                        n, controlUri, control.GetType(), parentUri));
                mPlatformBroker.VirtualBroker.SendControlReparentedNotification(parentHwnd, controlUri, parentUri);

            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// An ElementHost's hosted content is not in its Controls collection. The WPF broker
        /// removes that content, and then the host alone is removed, with no recursion.
        /// </summary>
        public void RemoveChildControls(Control control)
        {
            // if the control is an ElementHost, the rest of the controls are not children in the winforms sense,
            // so there is special handling to remove the Wpf controls from this framework
            ElementHost host = (control) as ElementHost;
            if (host != null)
            {
                RemoveElementHostControls(host);

                // Appears the ElementHost does not have any children.  In the event the Element has children, call this version 
                // of remove to skip handling the children
                mPlatformBroker.VirtualBroker.RemoveObject(host, false);

                return;
            }

            // otherwise handle the children controls, and their update mappings
            if (control.HasChildren)
            {
                // Each child is removed and then recursed into, so a subtree is removed top-down,
                // each node before its descendants.
                foreach (Control childControl in control.Controls)
                {
                    // Context menus for certian applications may not be created and therefore
                    // would not call disposed, remove a control if handle has not been created
                    // If a handle has been created then it will rely on the Dispose.
                    mPlatformBroker.VirtualBroker.RemoveObject(childControl, false);

                    // recurse
                    RemoveChildControls(childControl);
                }
            }
        }

        /// <summary>
        /// Each Form added here gets a Disposed handler, so its top-level entry and mappings are
        /// cleared when it goes away. The base class then records the HWND.
        /// </summary>
        internal override void AddTopLevelHwnd(IntPtr hwnd, object o)
        {
            //broker responsibility to untrack the form to free up memory
            //the platform will take care of removing it from its internally
            //tracked list of top-level informations
            if (o is Form)
            {
                (o as Form).Disposed += OnFormDisposed;
            }
            base.AddTopLevelHwnd(hwnd, o);
        }//AddToplevelhwnd

        private void OnFormDisposed(object sender, EventArgs e)
        {
            string n = ClassName + ".OnFormDisposed (" + BrokerDescription + ")";
            try
            {
                //need to remove the platform querying mechanisms

                if (sender == null)
                {
                    return;
                }

                Form form = sender as Form;
                if (form != null)
                {
                    // The id is looked up before anything is removed. The top-level window entry
                    // goes first, then the form's own object mapping.
                    ulong vObjectId = mPlatformBroker.GetIdFromObject(sender, true);
                    Log.Info(string.Format("{0}: Form with ID {1} will be cleaned up", n, vObjectId));

                    // Removing top level window map's window
                    mPlatformBroker.VirtualBroker.RemoveTopLevelWindow(vObjectId);

                    // Remove the form from its mappings
                    mPlatformBroker.VirtualBroker.RemoveObject(sender);
                }
                else
                {
                    Log.Error(string.Format("{0}: {1} is not a Form", n, sender.GetType()));
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Broker, ex);
            }
        }

        /// <summary>
        /// Provides a thread-safe way to get the size of <see cref="mWinFormsControlQueue"/>
        /// </summary>
        /// <returns></returns>
        private int GetControlQueueCount()
        {
            // Same lock as enqueueing and the snapshot copy, so the count never reflects a
            // half-finished swap.
            lock (mWinFormsControlQueue)
            {
                return mWinFormsControlQueue.Count;
            }
        }

        /// <summary>
        /// Store info used to track "hosted" WinForms, created via ElementHost
        /// </summary>
        private class HostedWinFormsInfo
        {
            /// <summary>
            /// Immutable pair set once at registration: the parent URI the hosted control attaches
            /// to, and the HWND its creation messages go to.
            /// </summary>
            internal IpcUri ParentUri { get; }
            internal IntPtr Hwnd { get; }

            internal HostedWinFormsInfo(IntPtr hwnd, IpcUri parentUri)
            {
                Hwnd = hwnd;
                ParentUri = parentUri;
            }
        }

        #endregion
    }



}
