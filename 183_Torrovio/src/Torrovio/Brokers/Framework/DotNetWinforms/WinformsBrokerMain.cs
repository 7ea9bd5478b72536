/*
 * Connects a Windows Forms application to the virtual-control layer. As native windows appear,
 * their managed Control objects are looked up and checked for a handle, visibility and parent.
 * Each one is then announced as a virtual control through the translator that supports its type,
 * and a child is only announced once its parent is known. Creation happens at once or, when an
 * idle timeout is configured, through a locked queue that an IdleTimer drains on each control's
 * own UI thread. Form, visibility, parent and child events keep the virtual tree current, and
 * disposal removes objects recursively. A second set of callbacks keeps the Xray ghost model in
 * step with loads, closes, additions, removals, property changes and layout passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RaltaRix.Common.Utils;
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Xray.DotNet;
using Torrovio.Xray;
using TraceLevel = System.Diagnostics.TraceLevel;


namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    /// <summary>
    /// One instance per loaded broker, reached only through GetBroker. mPlatformBroker,
    /// mAdvancedConfigJson, XrayVisionEnabled, GetPropertyValue and the base AddTopLevelHwnd are
    /// not declared here and come from the base class.
    /// </summary>
    public class WinformsBrokerMain : Translators.DotNet.Common.FrameworkBrokerBase
    {
        #region Constants
        /// <summary>
        /// Configuration key whose integer value is handed to the IdleTimer constructor. When the
        /// key is absent, or its value is zero or negative, no timer or queue is built and every
        /// control is created synchronously.
        /// </summary>
        private const string WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsIdleTimeout";
        /// <summary>
        /// Configuration key for the upper bound on queued idling. It is honoured only when larger
        /// than the idle timeout, and it is turned into a TimeSpan of that many milliseconds.
        /// </summary>
        private const string MAX_WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsMaxIdleTimeout";
        /// <summary>
        /// Fallback bound in milliseconds, used whenever the configured bound is missing or too
        /// small, and raised to the idle timeout if that is larger. An idle timeout of 3000 with no
        /// bound gives Math.Max(2000, 3000) = 3000.
        /// </summary>
        private const int MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT = 2000;
        #endregion Constants

        #region Static Fields
        /// <summary>
        /// Lower-case full type name that GetParentUri compares against the lower-cased type name
        /// of a control's parent, to recognise a control hosted inside a WPF element.
        /// </summary>
        private const string WIN_FORMS_ADAPTER = "system.windows.forms.integration.winformsadapter";
        /// <summary>
        /// Prefix for the FULL_METHOD strings built at the top of most methods for log messages.
        /// </summary>
        private const string ClassName = "WinformsBrokerMain";
        /// <summary>
        /// Filled lazily by GetBroker. Because the constructor is private, that method is the only
        /// way an instance is made.
        /// </summary>
        public static WinformsBrokerMain sFrameworkBroker = null;
        #endregion Static Fields

        /// <summary>
        /// Time to wait between queuing controls and processing this queue to give
        ///  controls the opportunity to finish creation, gain a handle and become visible
        /// </summary>
        private int WINFORMS_IDLE_TIMEOUT;

        /// <summary>
        /// The maximum time-span between state change (such as visibility) of controls
        ///  before processing queued controls
        /// </summary>
        private int MAX_WINFORMS_IDLE_TIMEOUT;

        /// <summary>
        /// Used to process WinForms Controls that need to be 'deferred'. Either they don't yet have
        ///  a handle assigned or have not yet been made visible. The timer is disabled and enabled
        ///  (restarted) when a WinForms Control is added to the WinForms Control Queue; the timer
        ///  will elapse after 100 ms of this timer being state and we will process the queued Controls then
        /// </summary>
        private IdleTimer mWinFormsIdleTimer;

        /// <summary>
        /// A sized queue of WinForms Controls that must be processed after the timer elapses. This
        ///  amount of controls will be processed all at once
        /// </summary>
        private Queue<Control> mWinFormsControlQueue;

        /// <summary>
        /// Whether we are currently in the process of processing the WinForms Control Queue
        /// Since this broker supports AppDomains, and stores queued Controls in a static Queue that is shared
        ///  by all AppDomains, we don't want more than one Timer Elapsed event being processed at a time
        /// </summary>
        private static bool mProcessingQueuedControls = false;

        /// <summary>
        /// Maps top-level parentUri controls to the hwnd the controls are hosted in.
        /// We don't have access to any HWND directly, these Controls are hosted in an
        ///  ElementHost so we will need to query the parent to get the hwnd
        /// There is typically only one root parentUri control for a hosted WinForms Window
        /// </summary>
        private Dictionary<ulong, HostedWinFormsInfo> mHostedWinFormsHwndMap;

        /// <summary>
        /// Counts as new only a plain CREATED or an ElementHost whose WPF content was created. The
        /// WindowCreatedNotification paths return this, so an ENQUEUED result reports false even
        /// though creation is still pending.
        /// </summary>
        private bool WasNewlyCreated(WinFormCreate result)
        {
            return result == WinFormCreate.CREATED || result == WinFormCreate.WPF_CONTROL_CREATED;
        }

        /// <summary>
        /// ALREADY_CREATED joins the newly created results, so a control that was announced earlier
        /// still counts as present.
        /// </summary>
        private bool IsCreated(WinFormCreate result)
        {
            return result == WinFormCreate.ALREADY_CREATED || WasNewlyCreated(result);
        }

        /// <summary>
        /// Widens IsCreated with ENQUEUED. Callers use it to decide whether to walk a control's
        /// children, so with the idle timer on, the children are enqueued directly behind their
        /// parent.
        /// </summary>
        private bool IsCreatedOrEnqueued(WinFormCreate result)
        {
            return result == WinFormCreate.ENQUEUED || IsCreated(result);
        }

        /// <summary>
        /// Gets a reference to our singleton.
        /// NOTE: This is called by the remoting framework and AppDomain id may be incorrect for
        ///  this operation, depending on the AppDomain configuration in the config file, do not
        ///  do 'actual' translation work in this factory method
        /// </summary>
        public static IFrameworkBroker GetBroker()
        {
            string FULL_METHOD = "WinformsBrokerMain.GetBroker";
            // The first call builds the instance and logs it; every later call returns that same
            // object. The constructor is the only place that might set up the idle timer.
            if (sFrameworkBroker == null)
            {
                sFrameworkBroker = new WinformsBrokerMain();
                Torrovio.Xray.Log.Verbose(FULL_METHOD + ": Creating instance of WinformsBrokerMain");
            }
            return sFrameworkBroker;
        }

        /// <summary>
        /// Private constructor to make us a singleton.  This will be called once per
        ///  load of the Framework broker so it's safe to assume it's called once per AppDomain
        /// </summary>
        private WinformsBrokerMain()
        {
            string FULL_METHOD = "WinformsBrokerMain.WinformsBrokerMain";
            // Without an advanced configuration the timer and queue stay null, and every creation
            // request runs synchronously on the calling thread.
            if (mAdvancedConfigJson != null)
            {
                SetupWinFormsIdleTimer();
            }
        }

        #region Public Interface

        /// <summary>
        /// This is called when a new window is createed.  The new window may be
        /// any type of WIN32 window, such as a form, button.  <I>beforeAdapter</I>
        /// indicates whether this broker is being called before or after the
        /// broker.poller detects a control creation.  This broker usually will
        /// want to ignore the <I>beforeAdapter</I> creations, and wait for the
        /// creation to be detected by broker.poller.  However, some controls will
        /// never be detected by broker.poller, and this broker may want to process
        /// the beforeAdapter creation.
        /// </summary>
        /// <param name="hwnd">hwnd of new window</param>
        /// <param name="beforeAdapter">whether this notification is being called
        /// before or after the broker poller detected the creation.</param>
        public override bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // Only the early notification is acted on. A call with beforeAdapter false returns
            // false at once, so everything below runs before the adapter has seen the window.
            if (!beforeAdapter)
            {
                return false;
            }

            // Control.FromHandle finds only windows owned by a Windows Forms Control in this
            // process. Any other hwnd falls through to the error log and a false result.
            Control control = Control.FromHandle(hwnd);
            if (control != null)
            {
                Log.Verbose($"{FULL_METHOD}: Found control {control.Name} [{control.GetType()}] for {Utilities.HwndToString(hwnd)}");

                // A control reported while its handle is still being created is skipped with
                // false. Nothing here subscribes to it, so it is picked up again only through
                // another notification or event.
                if (!control.IsHandleCreated)
                {
                    Log.Verbose($"{FULL_METHOD}: Control of type {control.GetType()}, {Utilities.HwndToString(hwnd)} is in a 'forced' handle creation. Skipping processing");
                    return false;
                }

                // Only top-level forms and MDI child forms are handled inside this block. A nested
                // form that is neither falls out of it and takes the virtual-container path below
                // like any child control, without the visibility check.
                if (control is Form)
                {
                    Form form = control as Form;
                    // if form is top level window, we don't need to do anything for virtual objects
                    if (form.TopLevel)
                    {
                        Log.Info($"{FULL_METHOD}: Potential top-level form created.  Type:{form.GetType()}, {Utilities.HwndToString(hwnd)}");
                        // we need to register IPC_INVOKE messages to be processed
                        if (!RaltaRix.Translators.DotNet.Virtual.HandlerRegistration.RegisterHandlers(
                                mPlatformBroker.VirtualBroker.RegisterHandler,
                                hwnd, mPlatformBroker.VirtualBroker.WM_OS_IPC_INVOKE,
                                TranslatorMessageProcExDelegate, NotifyTimingFlags.Pre, null, NotifyTimingFlags.Post, null, NotifyTimingFlags.Post))
                        {
                            Log.Error($"{FULL_METHOD}: RegisterHandlers failed for form {form.GetType()}, {Utilities.HwndToString(hwnd)}");
                            return false;
                        }
                        Log.Info($"{FULL_METHOD}: Form registered for WM_OS_IPC_INVOKE messages");

                        // A visible form is approved now. A hidden one is approved later by
                        // OnFormShown, which also creates its child controls. Both cases return
                        // true without creating any virtual controls here.
                        if (form.Visible)
                        {
                            Log.Info($"{FULL_METHOD}: Form is visible and will be added to list of approved top level forms");
                            AddTopLevelHwnd(hwnd, control);
                            return true;
                        }

                        Log.Info($"{FULL_METHOD}: Form is not visible and will be added to list of approved top level forms when shown");
                        form.Shown += OnFormShown;
                        return true;
                    }
                    else if (form.IsMdiChild)
                    {
                        Log.Info($"{FULL_METHOD}: MDI child form created.  Type:{form.GetType()}, {Utilities.HwndToString(hwnd)}");
                        // The MDI child itself is created or queued first, and its children are
                        // walked only after that. A child is postponed while its parent is not yet
                        // created, so the order matters.
                        WinFormCreate wfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                        if (IsCreatedOrEnqueued(wfCreate) && control.HasChildren)
                        {
                            Log.Verbose($"{FULL_METHOD}: Need to create children of {control.GetType()} " +
                                $"with ID 0x{mPlatformBroker.GetIdFromObject(control, false):X}");
                            CreateChildrenOfWinFormsVirtualControls(control.Controls);
                        }
                        // ENQUEUED yields false here, although the form will be created when the
                        // queue drains.
                        return WasNewlyCreated(wfCreate);
                    }
                } // if control is form
                else if (!control.Visible)
                {
                    Log.Verbose($"{FULL_METHOD}: Child control, type:{control.GetType()}, {Utilities.HwndToString(hwnd)} is not yet visible.  " +
                        $"Created message will be sent when it becomes visible");
                    // This is a one-shot handler. OnControlVisibleChanged detaches itself the
                    // first time the control turns visible, then creates the control and its
                    // children.
                    control.VisibleChanged += OnControlVisibleChanged;
                    return false;
                }

                // A control with a Form ancestor is created or queued now. Its children are not
                // walked on this path; they arrive through their own notifications or through the
                // ControlAdded handler attached during creation.
                if (GetVirtualContainer(control) != null)
                {
                    Log.Verbose($"{FULL_METHOD}: Child control created.  Type:{control.GetType()}, {Utilities.HwndToString(hwnd)}");
                    var vWfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                    return WasNewlyCreated(vWfCreate);
                }
                else if (control.Parent == null)
                {
                    // A parentless control waits for its first parent change. OnControlAddedToForm
                    // creates it only if that parent is a Form.
                    control.ParentChanged += OnControlAddedToForm;
                    Log.Info($"{FULL_METHOD}: Added ParentChanged handler to {control.GetType()}, {Utilities.HwndToString(hwnd)}");
                }
                else
                {
                    // Reached when the control has a parent but no Form anywhere above it, so
                    // there is no container to attach it to and nothing is subscribed.
                    Log.Warning($"{FULL_METHOD}: Child control does not have an associated VirtualContainer and will be skipped.  Type:{control.GetType()}, {Utilities.HwndToString(hwnd)}");
                }
            }
            else
            {
                Log.Error(FULL_METHOD + ": Unable to find control for " + Utilities.HwndToString(hwnd));
            }

            return false;
        }

        /// <summary>
        /// called when a window is destroyed.  Note that the hwnd of the
        /// destroyed window may or may not be a hwnd registered with this broker.
        /// </summary>
        /// <param name="hwnd">hwnd of the destroyed window</param>
        public override bool WindowDestroyedNotification(IntPtr hwnd)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})"; ;

            // Only logs whether the hwnd maps to a managed Control, and always returns false.
            // Virtual objects are removed through the Disposed, ParentChanged and form-disposal
            // handlers instead.
            Control control = Control.FromHandle(hwnd);
            if (control != null)
            {
                Log.Verbose($"{FULL_METHOD}: Found control {control.Name} [{control.GetType()}] for {Utilities.HwndToString(hwnd)}");
                Log.Verbose(FULL_METHOD + ": * not doing anything with window-destroyed yet! *");
            }
            else
            {
                Log.Error(FULL_METHOD + ": Unable to find control for " + Utilities.HwndToString(hwnd));
            }

            return false;
        }

        /// <param name="uiFramework">uiFramework of control for the given method call</param>
        /// <param name="method">method called on a control </param>
        public override void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method)
        {
            string FULL_METHOD = "WinformsBrokerMain.MethodCalledNotification";
        }
        #endregion Public Interface

        #region Xray Implementation

        public void FormOnLoadNotification(object thisObject, object eventArgs)
        {
            // Every Xray callback returns at once when XrayVisionEnabled is off, so no ghost state
            // is read or changed.
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Warning(FULL_METHOD + ": has null this");
                return;
            }

            Form form = thisObject as Form;
            if (form == null)
            {
                Log.Verbose($"{FULL_METHOD}: {form} is not a Form.");
                return;
            }
            Log.Verbose($"{FULL_METHOD}: {form} is loaded.");

            // Only top-level forms start a ghost tree in XrayMain.FormLoaded. The closing handler
            // removes itself when it runs, so each subscription reports one closing.
            if (form.TopLevel)
            {
                form.FormClosing += OnXrayFormClosing; // we'll use FormClosing so we still get the controls in FormClosed
                XrayMain.FormLoaded(form, typeof(Control), this);
            }
            else
            {
                Log.Info($"{FULL_METHOD}: {form} ['{form.Text}'] with " +
                        $"{Utilities.HwndToString(form.Handle)} is not top-level.");
            }
        }

        /// <summary>
        /// Decides whether this closing leaves the application without other forms.
        /// Application.OpenForms still lists the closing form, and for an MDI container the code
        /// subtracts its MdiChildren.Length. For example, an MDI parent with two open children
        /// gives 3 - 2 = 1 and counts as the last window. A form at index 0 of OpenForms is also
        /// treated as last; the formCount &gt; 0 test guards that index.
        /// </summary>
        private void OnXrayFormClosing(object sender, EventArgs e)
        {
            Form form = sender as Form;
            if (form != null)
            {
                form.FormClosing -= OnXrayFormClosing;
                bool lastWindowClosing = false;
                int formCount = Application.OpenForms.Count;
                if (form.IsMdiContainer)
                {
                    // we'll handle it all in here
                    formCount -= form.MdiChildren.Length;
                }
                if (formCount == 1 || (formCount > 0 && Application.OpenForms[0] == sender))
                {
                    lastWindowClosing = true;
                }
                XrayMain.FormClosed(form, lastWindowClosing, this);
            }
        }

        /// <summary>
        /// Only logs. The close is reported to Xray earlier, by OnXrayFormClosing through
        /// XrayMain.FormClosed.
        /// </summary>
        public void OnFormClosedNotification(object thisObject, object eventArgs)
        {
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Warning(FULL_METHOD + ": has null this");
                return;
            }

            Form form = thisObject as Form;
            if (form == null)
            {
                Log.Verbose($"{FULL_METHOD}: {form} is not a Form.");
                return;
            }
            Log.Verbose($"{FULL_METHOD}: {form} closed.");

            if (!form.TopLevel)
            {
                Log.Info($"{FULL_METHOD}: {form} ['{form.Text}'] with " +
                        $"{Utilities.HwndToString(form.Handle)} is not top-level.");
            }
        }

        public void SetPropertyNotification(object thisObject, object newValue, long ptrToPropertyName)
        {
            // Property changes are forwarded only while Xray is in Monitoring mode, and only for
            // Controls that already have a ghost.
            if (!XrayVisionEnabled || !XrayMain.OperationModes.IsSet(XrayOperationModes.Monitoring))
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            Control thisControl = thisObject as Control;
            if (thisControl == null)
            {
                return;
            }
            if (!XrayMain.GhostExists(thisControl))
            {
                return;
            }

            string name = "";
            try
            {
                // ptrToPropertyName carries the native address of a UTF-16 string as a long. It is
                // wrapped in an IntPtr and copied with Marshal.PtrToStringUni, and any exception
                // drops this notification after a warning.
                IntPtr pString = new IntPtr(ptrToPropertyName);
                name = Marshal.PtrToStringUni(pString);
            }
            catch (Exception ex)
            {
                Log.Warning(FULL_METHOD + ": exception casting native string to managed string - " + ex.Message);
                return;
            }

            string value;
            // Only attributes that already have a cached value are reported, so a property the
            // ghost never recorded is ignored. The cached value is used just for the log line; the
            // new value goes to AttributeChanged.
            if (XrayMain.TryGetCachedAttributeValue(thisControl, name, out value))
            {
                Log.Verbose($"{FULL_METHOD}: propertyName = [{name}], [{value}] changed to [{newValue}]");
                XrayMain.AttributeChanged(thisControl, name, newValue, this);
            }
        }

        public void ControlAddedNotification(object thisObject, object control)
        {
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Error(FULL_METHOD + ": this is null");
                return;
            }

            Control arg = control as Control;
            if (arg == null)
            {
                Log.Verbose(FULL_METHOD + ": control is null");
                return;
            }

            // thisObject must be the ControlCollection that received the control. When the added
            // control's Parent is still null, the collection's Owner is used as the parent.
            Control.ControlCollection controlCollection = thisObject as Control.ControlCollection;
            if (controlCollection == null)
            {
                Log.Error($"{FULL_METHOD}: {thisObject} is not a Control.ControlCollection");
                return;
            }

            Control parent = arg.Parent;
            if (parent == null)
            {
                parent = controlCollection.Owner;
            }

            // Additions under a parent that has no ghost are ignored, so only subtrees Xray
            // already tracks grow here.
            if (!XrayMain.GhostExists(parent))
            {
                return;
            }

            NotifyXrayEvent(FULL_METHOD, "Control=" + ObjectToString(control), TraceLevel.Verbose);

            // The Disposed handler later removes the control, its descendants and its ghost. It is
            // attached before the visibility test, so a deferred control is also cleaned up.
            arg.Disposed += OnXrayControlDisposed;

            // Behavior changed in .Net 3.5, this may no longer be relevant
            if (IsVisible(arg))
            {
                XrayMain.ControlAdded(parent, arg, this);
            }
            else
            {
                NotifyXrayEvent(FULL_METHOD, ObjectToString(control) + " Visible: " + arg.Visible, TraceLevel.Verbose);
                DeferToVisible(arg);
            }
        }

        private void OnXrayVisibleChanged(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            Control control = sender as Control;
            if (control == null)
            {
                Log.Verbose(FULL_METHOD + ": control param is not a Control");
                return;
            }

            // A change to hidden leaves the handler attached, so the next change to visible is
            // still seen.
            if (!IsVisible(control))
            {
                return;
            }

            NotifyXrayEvent(FULL_METHOD, ObjectToString(control) + " now Visible", TraceLevel.Verbose);
            // While the parent has no ghost, the handler stays attached and the control is not
            // added.
            if (!XrayMain.GhostExists(control.Parent))
            {
                return;
            }

            // A panel that exposes a Tab property detaches the Invalidated handler and is added;
            // any other control detaches VisibleChanged before the add, so it is added once per
            // subscription.
            if (control is Panel)
            {
                object tab = null;
                if (GetPropertyValue(control, "Tab", out tab))
                {
                    control.Invalidated -= OnXrayVisibleChanged;
                    XrayMain.ControlAdded(control.Parent, control, this);
                    return;
                }
            }

            control.VisibleChanged -= OnXrayVisibleChanged;
            XrayMain.ControlAdded(control.Parent, control, this);
        }

        private void OnXrayControlDisposed(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            Control control = sender as Control;
            if (control == null)
            {
                Log.Verbose(FULL_METHOD + ": control param is not a Control");
                return;
            }

            NotifyXrayEvent(FULL_METHOD, "Control=" + sender.GetType().Name, TraceLevel.Verbose);

            // Cleanup order is: detach this handler, drop the control's references and object from
            // the virtual broker, remove every descendant, then tell Xray. The value true sits
            // where ControlRemovedNotification passes the parent's Disposing flag.
            control.Disposed -= OnXrayControlDisposed;
            mPlatformBroker.VirtualBroker.DereferenceControlObjects(control);
            mPlatformBroker.VirtualBroker.RemoveObject(control);
            RemoveChildControls(control);
            Log.Verbose($"{FULL_METHOD}: {control} was disposed.");
            XrayMain.ControlRemoved(control, true, this);
        }

        public void ControlRemovedNotification(object thisObject, object control)
        {
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Error(FULL_METHOD + ": this is null");
                return;
            }

            Control.ControlCollection controlCollection = thisObject as Control.ControlCollection;
            if (controlCollection == null)
            {
                Log.Verbose($"{FULL_METHOD}: {thisObject} is not a Control.ControlCollection");
                return;
            }

            Control arg = control as Control;
            if (arg == null)
            {
                Log.Verbose(FULL_METHOD + ": control param is not a Control");
                return;
            }

            // Same fallback as on add: when the control's Parent is already null, the collection's
            // Owner stands in as the parent.
            Control parent = arg.Parent;
            if (parent == null)
            {
                parent = controlCollection.Owner;
            }

            NotifyXrayEvent(FULL_METHOD, "Control=" + control.GetType().Name, TraceLevel.Verbose);

            Control owner = controlCollection.Owner;
            Log.Verbose($"{FULL_METHOD}: {arg} was removed from {parent} {owner}");

            // Removals of controls without a ghost stop here after the log, so XrayMain only hears
            // about controls it holds.
            if (!XrayMain.GhostExists(arg))
            {
                Log.Verbose($"{FULL_METHOD}: {arg} has no Ghost");
                return;
            }

            // parent.Disposing tells XrayMain whether the removal happens because the parent is
            // being disposed.
            XrayMain.ControlRemoved(arg, parent.Disposing, this);
        }

        public void LayoutNotification(object thisObject, DotNetMethod method)
        {
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Verbose(FULL_METHOD + ": this is null");
                return;
            }

            Control control = thisObject as Control;
            if (control == null)
            {
                Log.Verbose($"{FULL_METHOD}: {control} not a Control.");
                return;
            }

            // SuspendLayout is forwarded as is, and ResumeLayout is treated as a resume that
            // performs layout. PerformLayout reads the control's IsLayoutSuspended value by name
            // through GetPropertyValue, so Xray learns whether layout is still held back.
            if (method == DotNetMethod.SuspendLayout)
            {
                XrayMain.SuspendLayout(control, this);
            }
            else if (method == DotNetMethod.ResumeLayout)
            {
                ResumeLayoutNotification(thisObject, true);
            }
            else if (method == DotNetMethod.PerformLayout)
            {
                object suspended;
                GetPropertyValue(control, "IsLayoutSuspended", out suspended);
                XrayMain.ResumeLayout(control, (bool)suspended, this);
            }
        }

        public void ResumeLayoutNotification(object thisObject, bool performLayout)
        {
            if (!XrayVisionEnabled)
            {
                return;
            }

            string FULL_METHOD = $"{ClassName}.{nameof(LayoutNotification)} ({BrokerDescription})";

            if (thisObject == null)
            {
                Log.Verbose(FULL_METHOD + ": this is null");
                return;
            }

            Control control = thisObject as Control;
            if (control == null)
            {
                Log.Verbose($"{FULL_METHOD}: {control} not a Control.");
                return;
            }

            // With performLayout false nothing is reported. Only a resume that lays out is
            // forwarded, carrying the control's current IsLayoutSuspended state.
            if (performLayout)
            {
                object suspended;
                GetPropertyValue(control, "IsLayoutSuspended", out suspended);
                XrayMain.ResumeLayout(control, (bool)suspended, this);
            }
        }
        #endregion Xray Implementation

        #region FrameworkBrokerBase Implementation
        public override string Name
        {
            get { return "WinformsBrokerMain v80"; }
        }

        /// <summary>
        /// Gets our supporting translators.  Any implementation should include all translators from super class, <see cref="RaltaRix.Translators.DotNet.Common.FrameworkBrokerBase"/>
        /// </summary>
        /// <seealso cref="RaltaRix.Translators.DotNet.Common.FrameworkBrokerBase"/>
        public override DotNetTranslator[] ConfiguredTranslators
        {
            get
            {
                // Each entry pairs an assembly name or wildcard pattern with a translator type and
                // the translator assembly that implements it. Several patterns appear more than
                // once with the v20, v40 and v80 assemblies, and only the System.Windows.Forms
                // entries carry a version string. The capacity of 25 only preallocates the list.
                List<DotNetTranslator> translators = new List<DotNetTranslator>(25);

                // Three builds of the same WinForms translator type, each tagged with its own
                // version string.
                translators.Add(CreateDotNetTranslator("System.Windows.Forms", 
                    "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator", "Torrovio.Translators.DotNet.v20.WindowsForms.dll", "2.0.0.0"));
                translators.Add(CreateDotNetTranslator("System.Windows.Forms",
                    "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator", "Torrovio.Translators.DotNet.v40.WindowsForms.dll", "4.0.0.0"));
                translators.Add(CreateDotNetTranslator("System.Windows.Forms",
                    "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator", "Torrovio.Translators.DotNet.v80.WindowsForms.dll", "8.0.0.0"));

                translators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                    "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator", "Torrovio.Translators.DotNet.v40.DevComponents.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                    "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator", "Torrovio.Translators.DotNet.v80.DevComponents.dll", string.Empty));


                // The trailing .v* and .* patterns are wildcards over versioned assembly names,
                // and one pattern may map to more than one translator assembly.
                translators.Add(CreateDotNetTranslator("DevExpress.Data3",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v20.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.Data.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v20.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v40.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v40.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v40.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraTab.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v40.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v80.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v80.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v80.DevExpress.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("DevExpress.XtraBars.v*",
                    "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator", "Torrovio.Translators.DotNet.v80.DevExpress.dll", string.Empty));


                translators.Add(CreateDotNetTranslator("Infragistics2.Win.v11.1",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.Infragistics.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Infragistics2.Win.v*",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v20.Infragistics.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars.v5.*",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v20.Infragistics.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.Infragistics.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v40.Infragistics.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                    "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator", "Torrovio.Translators.DotNet.v80.Infragistics.dll", string.Empty));

                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                    "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator", "Torrovio.Translators.DotNet.v20.Syncfusion.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                    "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator", "Torrovio.Translators.DotNet.v40.Syncfusion.dll", string.Empty));
                translators.Add(CreateDotNetTranslator("Syncfusion.*",
                    "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator", "Torrovio.Translators.DotNet.v80.Syncfusion.dll", string.Empty));
                // A new list and array are built on every read of this property.
                return translators.ToArray();
            }
        }

        /// <summary>
        /// Cross check whether hwnd belongs to a Form associated with this applet or any dialog created by that Form. It's OK to return false
        /// if there are no WinForms dialogs being popped from the current broker's Form.
        /// </summary>
        /// <param name="hwnd">hwnd</param>
        /// <param name="className">className</param>
        /// <returns></returns>
        public override bool IsFrameworkWindow(IntPtr hwnd, string className)
        {
            // True whenever the hwnd belongs to any Windows Forms Control in this process, not
            // only to forms this broker approved.
            return (Control.FromHandle(hwnd) != null);
        }

        public override bool UntrackControl(object o)
        {
            if (o is Control)
            {
                Control control = o as Control;
                // Removing a delegate that was never added is a no-op for these events. That is
                // why every handler this broker may have attached is detached without checking.
                control.ParentChanged -= OnControlParentChanged;
                control.ControlAdded -= OnControlAdded;

                if (control is Form)
                {
                    (control as Form).Shown -= OnFormShown;
                }
                else
                {
                    control.VisibleChanged -= OnControlVisibleChanged;
                }

                // Only direct children that never got a handle are removed from the virtual broker
                // here. Children with a handle, and deeper descendants, are left in place.
                if (control.HasChildren)
                {
                    foreach (Control child in control.Controls)
                    {
                        if (!child.IsHandleCreated)
                        {
                            mPlatformBroker.VirtualBroker.RemoveObject(child, true);
                        }
                    }
                }
                // Any Control counts as untracked, and any other object returns false.
                return true;
            }

            return false;
        }

        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // Ids unknown to the virtual broker yield IntPtr.Zero.
            object o = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId);
            if (o == null)
            {
                return IntPtr.Zero;
            }

            // Drop-down menus may have no parent. They are resolved through their owner item or
            // source control rather than a Form ancestor.
            if (o is ToolStripDropDownMenu)
            {
                return GetHwndForToolStripDropDownMenu(o as ToolStripDropDownMenu, objectId);
            }

            // A ToolStripItem is replaced by its current ToolStrip, since an item is not a
            // Control. The hwnd then comes from the root form's handle, or from a mapped or hosted
            // hwnd when there is no form.
            Control vcc = GetControlForVCC(o, objectId);
            if (vcc != null)
            {
                IntPtr hwnd = IntPtr.Zero;
                Control virtualContainer = GetVirtualContainer(vcc);
                hwnd = GetHwndFromVirtualContainer(virtualContainer, vcc, objectId);

                if (hwnd == IntPtr.Zero)
                {
                    Log.Error($"{FULL_METHOD}: Could not find a valid container HWND for {vcc} with ID 0x{objectId:X}");
                }
                return hwnd;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Specifically for WinFormsElementHosts, the broker is the one that will create
        /// the Virtual* controls, and we implement this to ensure they are created before wiring
        /// up the hosted Controls in the HostBase
        /// </summary>
        /// <param name="host"></param>
        /// <param name="parentUri"></param>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public override bool AddHostedControls(object host, IpcUri parentUri, IntPtr hwnd)
        {
            // The host is read through reflection, so any object with a public Child property
            // holding a Control qualifies. Otherwise false is returned and nothing is recorded.
            PropertyInfo pInfo = host.GetType().GetProperty("Child");
            if (pInfo != null)
            {
                Object o = pInfo.GetValue(host, new object[0]);
                Control control = o as Control;
                if (control != null)
                {
                    ulong uri = mPlatformBroker.VirtualBroker.GetObjectId(control);
                    // The first registration of a root control wins. A later call with another
                    // hwnd or parent uri keeps the original entry, which GetParentUri and
                    // GetHwndFromVirtualContainer then use.
                    if(!GetHostedWinFormsMap().ContainsKey(uri))
                    {
                        GetHostedWinFormsMap().Add(uri, new HostedWinFormsInfo(hwnd, parentUri));
                    }

                    // The create status is ignored here, and the children are walked whatever it
                    // was.
                    CreateOrEnqueueWinFormsVirtualControls(control);

                    // hosted nested children will not be created unless we invoke our broker's CreateWinFormsVirtualControls, defer
                    // this operation until we have set UseHostContainer and we're sure our broker has been told to create vc's if necessary
                    CreateChildrenOfWinFormsVirtualControls(control.Controls);
                    return true;
                }
            }
            return false;
        }

        public override void RemoveHostedControls(object control)
        {
            // Mirrors the cleanup of a disposed control: references and the object go first, then
            // every descendant, or only the hosted content when the control is an ElementHost.
            mPlatformBroker.VirtualBroker.DereferenceControlObjects(control);
            mPlatformBroker.VirtualBroker.RemoveObject(control);
            Control winFormsControl = control as Control;
            if (winFormsControl != null)
            {
                RemoveChildControls(winFormsControl);
            }
        }

        public override string FrameworkName
        {
            get { return "WinForms"; }
        }
        #endregion FrameworkBrokerBase Implementation

        public override string GetContainerUniqueIdentifier(object control)
        {
            string seperator = ";";
            if (control is Control)
            {
                string[] values = GetControlIdValues(control);
                // The id values are joined with semicolons, so the values a and b give "a;b".
                string identifier = string.Join(seperator, values);
                return identifier;
            }


            // A non-Control gets a descriptive string instead of an identifier.
            return (control.GetType().Name + " is not a Control");
        }

        public override string GetDefaultLabel(object control)
        {
            // Null input gives "(null)", and any other object starts from its short type name.
            string defaultLabel = "(null)";
            if (control != null)
            {
                defaultLabel = control.GetType().Name;

                if (control is Control)
                {
                    Control winFormsControl = control as Control;
                    // Form overrides this, so we don't need special case
                    if (!string.IsNullOrEmpty(winFormsControl.Name))
                    {
                        defaultLabel = winFormsControl.Name;
                    }
                    // TextBoxBase is an ugly special case
                    else if (!(winFormsControl is TextBoxBase))
                    {
                        PropertyInfo info = winFormsControl.GetType().GetProperty("Text");
                        if (info != null)
                        {
                            string controlText = info.GetValue(winFormsControl, new object[ 0 ]) as string;
                            if (controlText.Length <= 5)
                            {
                                defaultLabel += controlText;
                            }
                            else
                            {
                                defaultLabel += controlText.Substring(0, 5);
                            }
                        }
                    }
                }
            }
            return defaultLabel;
        }

        /// <summary>
        /// Determines whether the Control is a root VisualContainerControl
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public override bool IsTopLevel(object control)
        {
            // Only a Form with TopLevel set counts. MDI children and ordinary controls on a form
            // do not.
            if (control is Control)
            {
                if (control is Form)
                {
                    Form form = control as Form;
                    if (form.TopLevel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool IsContainer(object control)
        {
            // Every ScrollableControl counts except PropertyGrid and UpDownBase, which includes
            // Form, Panel and UserControl. TabControl, GroupBox and MdiClient are added
            // explicitly. Everything accepted derives from Control, which GetUnderlyingTypeName
            // relies on for its casts.
            if (control is ScrollableControl)
            {
                // PropertyGrids are abnormally defaulting their scroll position after setting the SelectedObject which throws us off
                // Other ScrollableControls historically have not shown much weirdness with restoring expected scroll position after creation
                // We will treat PropertyGrids differently from other ScrollableControls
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

        public override bool IsFrameworkContainer(object control)
        {
            // Top-level forms and MDI child forms are framework containers. A form nested inside
            // another control is not.
            if (control is Control)
            {
                if (control is Form)
                {
                    Form form = control as Form;
                    if (form.TopLevel)
                    {
                        return true;
                    }
                    if (form.IsMdiChild)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool GetUnderlyingTypeName(object obj, out string underlyingTypeName)
        {
            // Stays empty unless the single-child case below matches.
            underlyingTypeName = string.Empty;
            // This is a hack to workaround Infragistics ultraformmanager issue
            if (IsContainer(obj) && (obj as Control).Controls.Count == 1 && IsContainer((obj as Control).Controls[ 0 ]))
            {
                Type childType = (obj as Control).Controls[ 0 ].GetType();
                string supportedTypeName = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(this).GetSupportedTypeName(childType);
                if (!supportedTypeName.Equals(childType.FullName))
                {
                    underlyingTypeName = childType.FullName;
                    return true;
                }
            }
            return false;
        }

        public override bool HasChildControls(object container)
        {
            // False for non-controls and for controls with an empty Controls collection.
            return container is Control && (container as Control).Controls.Count > 0;
        }

        public override object[] GetChildControls(object container)
        {
            // A non-control gives an empty array. Otherwise the children are copied in collection
            // order into a new array, so later changes to Controls do not affect the result.
            Control control = container as Control;
            if (control == null)
            {
                return new object[0];
            }
            List<object> children = new List<object>();
            foreach (Control c in control.Controls)
            {
                children.Add(c);
            }
            return children.ToArray();
        }

        public override object GetParent(object instance)
        {
            // Null for non-controls and for controls not yet placed in a parent.
            if (instance is Control)
            {
                Control control = instance as Control;
                return control.Parent;
            }
            return null;
        }

        public override bool IsVisible(object instance)
        {
            if (instance is Control)
            {
                Control control = instance as Control;
                // Control.Visible reads false when the control or any of its ancestors is hidden.
                if (!control.Visible)
                {
                    return false;
                }

                if (control is Panel)
                {
                    // UltraTabControl + UltraTabPage caption doesn't invalidate an OnVisibleChanged trigger, so invalidate onto the parent control
                    // We know the Panel control is part of a visible UltraTabControl + UltraTabPage if it is a Panel with a valid caption

                    // You'll note, there's no mention of UltraTabControl or UltraTabPage, if Infragistics changes the object name
                    // use the on windows forms translator, this won't work, if that translator doesn't include infragistics references by default
                    object value = string.Empty;
                    // When the synthetic caption lookup succeeds and returns an empty caption, the
                    // panel counts as hidden even though Visible is true. When the lookup fails,
                    // the panel counts as visible.
                    if (WinFormSynthetics.GetUltraTabPageCaption(this, instance, out value))
                    {
                        string tab = value.ToString();
                        if (string.IsNullOrEmpty(tab))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            return false;
        }

        public override void DeferToVisible(object instance)
        {
            if (instance is Control)
            {
                if (instance is Panel)
                {
                    object tab = null;
                    // A panel with a Tab property watches its parent's Invalidated event instead
                    // of its own VisibleChanged. Removing before adding keeps one subscription on
                    // the parent, however many panels share it.
                    if (GetPropertyValue(instance, "Tab", out tab))
                    {
                        (instance as Control).Parent.Invalidated -= OnUltraTabControlInvalidated;
                        (instance as Control).Parent.Invalidated += OnUltraTabControlInvalidated;
                        return;
                    }
                }

                // Any other control is added when OnXrayVisibleChanged sees it become visible.
                // Non-controls are ignored.
                Control control = instance as Control;
                control.VisibleChanged += OnXrayVisibleChanged;
            }
        }

        private void OnUltraTabControlInvalidated(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            Control control = sender as Control;
            if (control == null)
            {
                Log.Verbose($"{FULL_METHOD}: {control} is not a Control");
                return;
            }

            // Only a parent that already has a ghost can receive children here.
            Ghost parentGhost = XrayMain.GetGhost(control);
            if (parentGhost == null)
            {
                return;
            }

            // This handler is never detached, so it runs on every invalidation. The GhostExists
            // test keeps a child from being added twice, and children whose type name contains
            // UltraTabSharedControlsPage are always skipped.
            for (int index = 0; index < control.Controls.Count; index++)
            {
                Control child = control.Controls[ index ];
                if (child.GetType().FullName.Contains("UltraTabSharedControlsPage"))
                {
                    continue;
                }
                if (!XrayMain.GhostExists(child) && IsVisible(child))
                {
                    XrayMain.ControlAdded(child.Parent, child, this);
                }
            }
        }

        /// <summary>
        /// Decides whether an instance may be bound to a ghost, trying the cheap tests first.
        /// Non-controls fail, the instance already on the ghost passes, and a different full type
        /// name fails. Framework containers and plain UserControls pass on type alone. Under a Flow
        /// parent, rect containment either way passes when the ghost has no instance yet;
        /// everything else goes to Ghost.CompareInstance.
        /// </summary>
        public override bool IsCompatible(Ghost ghost, object instance)
        {
            Control control = instance as Control;
            if (control == null)
            {
                return false;
            }
            if (ghost.InstanceAssigned(instance))
            {
                // They're the same instance
                return true;
            }

            string instanceType = instance.GetType().FullName;
            if (!ghost.RealTypeName.Equals(instanceType))
            {
                return false;
            }

            // Form checking due to translation issues with Form.TopMDIWindowClosing
            if (IsFrameworkContainer(control) || (control.GetType().Equals(typeof(UserControl))))
            {
                return true;
            }

            // Some controls (like images) may be replaced with another instance.
            // In that case, we will check their bounds and mathing of them.

            // Sometimes a control can have multiple instances. This is typical when using embedded controls 
            // as is the case with Infragistics and Magic controls. 
            if (ghost.Parent.ContainerChildBehavior == ContainerChildBehavior.Flow)
            {
                ControlRect rect;
                // An instance with no rect fails outright under a Flow parent.
                if (!GetRect(instance, out rect))
                {
                    return false;
                }
                // we have the simple case where the rect of one of the instances is completely contained by the other
                if (ghost.ControlRect.Contains(rect) || rect.Contains(ghost.ControlRect))
                {
                    if (!ghost.HasInstance)
                    {
                        return true;
                    }
                }
            }

            // For all other cases:
            if (!ghost.CompareInstance(instance))
            {
                return false;
            }

            return true;
        }

        #region XRay Required Methods

        public override Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height)
        {
            // Width and height stay -1, and the map stays empty, when the container is not a
            // Control.
            width = -1;
            height = -1;
            Dictionary<object, ControlRect> children = new Dictionary<object, ControlRect>();

            Control control = container as Control;
            if (control != null)
            {
                // The sizes are the client area. Each child rect comes from GetRect, so it is in
                // the parent's client coordinates.
                width = control.ClientSize.Width;
                height = control.ClientSize.Height;
                foreach (Control child in control.Controls)
                {
                    ControlRect childRect;
                    if (GetRect(child, out childRect))
                    {
                        children.Add(child, childRect);
                    }
                }
            }

            return children;
        }

        public override bool GetRect(object instance, out ControlRect rect)
        {
            // Builds the rect from Location and the outer size. A control at (10, 20) sized 80 x
            // 24 gives ControlRect(10, 20, 80, 24). A non-control gets ControlRect.Empty and
            // false.
            rect = ControlRect.Empty;
            Control control = instance as Control;
            if (control != null)
            {
                int x = control.Location.X;
                int y = control.Location.Y;
                int width = control.Width;
                int height = control.Height;
                rect = new ControlRect(x, y, width, height);
                return true;
            }

            return false;
        }

        protected override void AddAttributeDelegates()
        {
            // Maps attribute names to getter delegates in the base class collection. "Child Index"
            // and "Initial Child Index" share one getter, so both return the same value for a
            // control.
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
        }
        #endregion XRay Required Methods
        #region Private Methods

        #region WinFormsIdleTimer Methods
        private void SetupWinFormsIdleTimer()
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // WinFormsIdleTimeout is how long to wait between queuing Controls and processing the queue, it is REQUIRED to
            //  use this mechanism and process WinForms Controls on a timer
            int winFormsIdleTimeout;
            // A missing idle-timeout key leaves both the timer and the queue null, so every
            // creation runs immediately.
            if(!Translators.DotNet.Common.AdvancedConfigurationHelper.ParseIntConfiguration(mAdvancedConfigJson, WINFORMS_IDLE_TIMEOUT_KEY, out winFormsIdleTimeout))
            {
                Log.Info($"{FULL_METHOD}: AdvancedConfiguration did not have a value for {WINFORMS_IDLE_TIMEOUT_KEY}, " +
                    $"the WinForms IdleTimer will not be used");
                return;
            }

            // Zero or a negative value also disables queuing.
            if (winFormsIdleTimeout <= 0)
            {
                Log.Info($"{FULL_METHOD}: AdvancedConfiguration contained {winFormsIdleTimeout} for {WINFORMS_IDLE_TIMEOUT_KEY}, " +
                    $"the WinForms IdleTimer will not be used");
                return;
            }
            else
            {
                WINFORMS_IDLE_TIMEOUT = winFormsIdleTimeout;
                Log.Info($"{FULL_METHOD}: AdvancedConfiguration contained {WINFORMS_IDLE_TIMEOUT} for {WINFORMS_IDLE_TIMEOUT_KEY}");
            }

            // The queue is created before the bound is parsed. Nothing after this point returns
            // early, so the queue and the timer always exist together.
            mWinFormsControlQueue = new Queue<Control>();

            // MaxWinFormsIdleTimeout sets an upper bound for how long a control can remain in the queue
            int maxWinFormsIdleTimeout;
            if (!Translators.DotNet.Common.AdvancedConfigurationHelper.ParseIntConfiguration(mAdvancedConfigJson, MAX_WINFORMS_IDLE_TIMEOUT_KEY, out maxWinFormsIdleTimeout))
            {
                // No bound configured: idle 300 gives Math.Max(2000, 300) = 2000, and idle 3000
                // gives 3000.
                MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                Log.Warning($"{FULL_METHOD}: AdvancedConfiguration did not contain a value for {MAX_WINFORMS_IDLE_TIMEOUT_KEY}, " +
                    $"using {MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT} milliseconds");
            }
            else
            {
                // A bound not above the idle timeout is replaced. Idle 300 with bound 250 gives
                // Math.Max(2000, 300) = 2000, while a bound of 5000 is kept.
                if (maxWinFormsIdleTimeout <= WINFORMS_IDLE_TIMEOUT)
                {
                    MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                    Log.Warning($"{FULL_METHOD}: AdvancedConfiguration contained {maxWinFormsIdleTimeout} for {MAX_WINFORMS_IDLE_TIMEOUT_KEY} " +
                        $"which is less than {WINFORMS_IDLE_TIMEOUT_KEY}, using {MAX_WINFORMS_IDLE_TIMEOUT} milliseconds");
                }
                else
                {
                    MAX_WINFORMS_IDLE_TIMEOUT = maxWinFormsIdleTimeout;
                    Log.Info($"{FULL_METHOD}: AdvancedConfiguration contained {MAX_WINFORMS_IDLE_TIMEOUT} for {MAX_WINFORMS_IDLE_TIMEOUT_KEY}");
                }
            }

            // The idle handler is attached before MaximumIdleTimeout is set. The bound becomes a
            // TimeSpan of that many milliseconds, so 2000 is two seconds.
            mWinFormsIdleTimer = new IdleTimer(WINFORMS_IDLE_TIMEOUT);
            mWinFormsIdleTimer.Idle += WinFormsIdleTimerElapsedEventHandler;
            mWinFormsIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAX_WINFORMS_IDLE_TIMEOUT);
        }

        private void WinFormsIdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // A tick that arrives while a drain is still running does not start a second drain. It
            // keeps the timer going, through UpdateTimerState when enabled or by re-enabling it,
            // so the queue is looked at again on a later tick.
            if (mProcessingQueuedControls)
            {
                Log.Info(FULL_METHOD + ": We are currently processing controls, try again later");
                if (mWinFormsIdleTimer.Enabled)
                {
                    mWinFormsIdleTimer.UpdateTimerState();
                }
                else
                {
                    mWinFormsIdleTimer.Enabled = true;
                }
                return;
            }

            try
            {
                // Raised inside try and dropped in finally, so an exception from a drain is logged
                // and traced, and the next tick can process again.
                mProcessingQueuedControls = true;
                Log.Info(FULL_METHOD + ": Starting to process queued controls");

                ProcessQueuedControls();
            }
            catch (Exception ex)
            {
                Log.Error(FULL_METHOD + ": Exception processing queued controls");
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
            finally
            {
                mProcessingQueuedControls = false;
                Log.Info(FULL_METHOD + ": Finished processing queued controls");
            }
        }

        /// <summary>
        /// Process until the queue is empty
        /// This needs to be it's own method to pass the 'warningLevel' audit, we should be able to uncomplicate it a little when we upgrade to VS2012
        ///  which builds with Roslyn compiler (which fixes the 'recursion' warning)
        /// </summary>
        private void ProcessQueuedControls()
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // A tick with an empty queue is only logged as an error.
            if (GetControlQueueCount() == 0)
            {
                Log.Error(FULL_METHOD + ": IdleTimer fired but there are no Controls to be processed");
            }
            else
            {
                ProcessControlQueueTillEmpty();
            }
        }

        private void ProcessControlQueueTillEmpty()
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // Each pass takes a snapshot and empties the shared queue under the lock, then
            // processes the snapshot outside the lock so new enqueues are not blocked. Controls
            // queued meanwhile, such as TabPage children or ControlAdded arrivals, are picked up
            // by the next pass. The loop ends once the count check finds the queue empty.
            while (GetControlQueueCount() > 0)
            {
                Queue<Control> controlQueue = GetControlQueueCopy();

                int currentControlCount = controlQueue.Count;
                Log.Verbose($"{FULL_METHOD}: There are {currentControlCount} Controls in the queue to be processed");

                for (int index = 0; index < currentControlCount; ++index)
                {
                    Control queuedControl = controlQueue.Dequeue();
                    try
                    {
                        // A control owned by another thread is created on its own UI thread
                        // through Invoke. SafeCreateWinFormsVirtualControls catches creation
                        // errors there, so only marshalling failures reach the catch below.
                        if (queuedControl.InvokeRequired)
                        {
                            queuedControl.Invoke(new CreateWinFormsVirtualControlsDelegate(SafeCreateWinFormsVirtualControls), new object[] { queuedControl });
                        }
                        else
                        {
                            // A control owned by the current thread is created directly. Any
                            // exception is traced below and the next control in the snapshot is
                            // still processed.
                            CreateWinFormsVirtualControls(queuedControl);
                        }
                    }
                    catch (Exception ex)
                    {
                        ScoutInterop.TraceException(TraceSource.Default, ex);
                    }
                }
            }
        }

        private Queue<Control> GetControlQueueCopy()
        {
            Queue<Control> windControlQueue;

            // We need to copy these atomically, other threads can be adding OR removing while enumerating
            lock (mWinFormsControlQueue)
            {
                // Copy and Clear happen under one lock, so no control can be enqueued between them
                // and lost, and none is returned twice.
                windControlQueue = new Queue<Control>(mWinFormsControlQueue);
                mWinFormsControlQueue.Clear();
            }

            return windControlQueue;
        }
        #endregion WinFormsIdleTimer Methods

        /// <summary>
        /// In same cases we need to check an object to determine the Control that it is associated with
        /// This is effectively replacing the object with the control
        /// </summary>
        /// <param name="o"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private Control GetControlForVCC(object o, ulong objectId)
        {
            Control vcc = null;

            // A ToolStripItem is not a Control, so its current ToolStrip stands in for it.
            if (o is ToolStripItem)
            {
                vcc = (o as ToolStripItem).GetCurrentParent();
            }

            // In all other cases it is Control we can cast directly
            if (vcc == null)
            {
                // For any other object, or an item not currently on a strip, the id is looked up
                // and used only if it is a Control. A detached item therefore yields null.
                vcc = mPlatformBroker.VirtualBroker.GetObjectFromId(objectId) as Control;
            }

            return vcc;
        }

        /// <summary>
        /// ToolStripDropDownMenus and ContextMenuItems can be standalone Controls
        /// This means they methods cannot reside on the parent (ie. TsMenuItem or ContextMenuItem) and will have
        ///  to go through one of these specific containers
        ///  
        /// Because these standalone Controls cannot construct from a parent control (ie. MenuItem.CreateMenuItem() does not
        ///  exist in WinForms), we must walk backwards from toolStripDropDownMenu (there isn't a reverse createing mechansim)
        ///  then we group some additional pointers together to determine if this member is parented to ie. a TsMenu or directly
        ///  to a parent Form.  The net result brings logic that previously existed in .Net 4.0 and reuses it here.
        /// 
        /// To see the actual 'walk back' logic, look at ItemReference.GetParentHwnd() in the WinForms translator
        /// </summary>
        /// <param name="tsDropDownMenu">The ToolStripDropDownMenu we are attempting to get the HWND for</param>
        /// <param name="objectId">The ObjectId of tsDropDownMenu</param>
        /// <returns></returns>
        private IntPtr GetHwndForToolStripDropDownMenu(ToolStripDropDownMenu tsDropDownMenu, ulong objectId)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            IntPtr hwnd = IntPtr.Zero;

            // A ContextMenuStrip resolves through the control it was opened on, or failing that
            // through the ToolStrip holding its owner item. In both cases the hwnd comes from that
            // control's virtual container.
            ContextMenuStrip cms = tsDropDownMenu as ContextMenuStrip;
            if (cms != null)
            {
                // We will begin to walk back through the pointers to figure out, this is called from current, hover, 
                // and we are skipping right to VirtualContainer
                Control contextMenuListesnerControl = cms.SourceControl;
                if (contextMenuListesnerControl != null)
                {
                    Control virtualContainer = GetVirtualContainer(contextMenuListesnerControl);
                    hwnd = GetHwndFromVirtualContainer(virtualContainer, cms, objectId);
                    Log.Info($"{FULL_METHOD}: Got VCC HWND from ContextMenuStrip sourceControl {contextMenuListesnerControl.GetType()} [{contextMenuListesnerControl}]");
                }
                else // Item parented
                {
                    ToolStripItem ownerItem = cms.OwnerItem;
                    if (ownerItem != null)
                    {
                        ToolStrip toolStripItemParent = ownerItem.GetCurrentParent();
                        if (toolStripItemParent != null)
                        {
                            Control virtualContainer = GetVirtualContainer(toolStripItemParent);
                            hwnd = GetHwndFromVirtualContainer(virtualContainer, cms, objectId);
                            Log.Info($"{FULL_METHOD}: Got VCC HWND from ContextMenuStrip ownerItem {ownerItem.GetType()} [{ownerItem}]");
                        }
                    }
                }
            }
            else
            {
                // If ToolStripDropDownMenu is a dropdown for Control, use that objectId to get HWND
                ToolStripItem dropDownOwner = tsDropDownMenu.OwnerItem;
                // A drop-down owned by an item uses the hwnd already recorded for that item in
                // ControlHwndMap. If nothing is recorded, the result stays zero.
                if (dropDownOwner != null)
                {
                    ulong id = mPlatformBroker.VirtualBroker.GetIdFromObject(dropDownOwner);
                    if (mPlatformBroker.ControlHwndMap.Contains(id))
                    {
                        hwnd = mPlatformBroker.ControlHwndMap.GetHwnd(id);
                        Log.Info($"{FULL_METHOD}: Got VCC HWND from ToolStripDropDownMenu dropDownOwner {dropDownOwner.GetType()} [{dropDownOwner}]");
                    }
                }
                else
                {
                    // We are a toolStripDropDownMenu of MenuItems
                    ToolStripItemCollection collection = tsDropDownMenu.Items;
                    // We know it's set up all the same, so we will just pick the first one to do the lookup
                    if (collection.Count > 0)
                    {
                        // Only the first item is consulted. An empty menu skips the lookup and
                        // ends with IntPtr.Zero and the error log below.
                        ToolStripItem tsDropDownMenuItem = collection[ 0 ];
                        ulong id = mPlatformBroker.VirtualBroker.GetIdFromObject(tsDropDownMenuItem);
                        if (mPlatformBroker.ControlHwndMap.Contains(id))
                        {
                            hwnd = mPlatformBroker.ControlHwndMap.GetHwnd(id);
                            Log.Info($"{FULL_METHOD}: Got VCC HWND from ToolStripDropDownMenu tsDropDownMenuItem {tsDropDownMenuItem.GetType()} [{tsDropDownMenuItem}]");
                        }
                    }
                }
            }

            // Zero means none of the branches found a container hwnd, and callers treat that as no
            // window.
            if (hwnd == IntPtr.Zero)
            {
                Log.Error(FULL_METHOD + ": Could not find a valid container " +
                    $"HWND for control with type {tsDropDownMenu.GetType()} and ID 0x{objectId:X}.  No valid virtualContainers found to associate with control");
            }
            else
            {
                Log.Verbose($"{FULL_METHOD}: Control ID 0x{objectId:X} is on the VirtualControlContainer {Utilities.HwndToString(hwnd)}");
            }

            return hwnd;
        }

        /// <summary>
        /// The virtualContainer is just the Control or 'parent' of the control
        /// We can resolve all controls from the ToolStrip Forms level,
        /// some controls (like ToolStripDropDownMenu) are always at the top most VirtualComponent, but 
        /// in a more normal case we attempt to associate further-down objects to their VirtualControlComponent
        /// </summary>
        /// <param name="virtualContainer"></param>
        /// <param name="control"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private IntPtr GetHwndFromVirtualContainer(Control virtualContainer, Control control, ulong objectId)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            IntPtr hwnd = IntPtr.Zero;
            // Lookup order: the container's own handle if it exists, else the hwnd recorded in
            // ControlHwndMap for objectId, else the hwnd of a hosted root that is the control or
            // one of its parents.
            if (virtualContainer != null)
            {
                // Handle is read only after IsHandleCreated, so this lookup never creates a
                // window. A container without a handle gives IntPtr.Zero and the other sources are
                // not tried.
                if (virtualContainer.IsHandleCreated)
                {
                    Log.Verbose($"{FULL_METHOD}: {control} with ID 0x{objectId:X} is associated with visible virtualContainer type {virtualContainer.GetType()}");
                    hwnd = virtualContainer.Handle;
                }
                else
                {
                    Log.Info($"{FULL_METHOD}: {control} with ID 0x{objectId:X} is associated with virtualContainer type {virtualContainer.GetType()}. VCC handle is not created");
                }
            }
            else
            {
                if (mPlatformBroker.ControlHwndMap.Contains(objectId))
                {
                    hwnd = mPlatformBroker.ControlHwndMap.GetHwnd(objectId);
                    Log.Verbose($"{FULL_METHOD}: Control ID 0x{objectId:X} is mapped to virtualContainer {Utilities.HwndToString(hwnd)}");
                }
                else if (UsingHostedWinForms())
                {
                    // Every hosted root id is compared with the ids of the control and each of its
                    // parents. The first match returns at once, skipping the warning below.
                    foreach (KeyValuePair<ulong, HostedWinFormsInfo> entry in GetHostedWinFormsMap())
                    {
                        for (Control parent = control; parent != null; parent = parent.Parent)
                        {
                            if (entry.Key == mPlatformBroker.VirtualBroker.GetIdFromObject(parent))
                            {
                                Log.Verbose($"{FULL_METHOD}: Hosted Control ID 0x{objectId:X} is mapped to virtualContainer {Utilities.HwndToString(entry.Value.Hwnd)}");
                                return entry.Value.Hwnd;
                            }
                        }
                    }
                }

                if (hwnd == IntPtr.Zero)
                {
                    Log.Warning($"{FULL_METHOD}: {control} with ID 0x{objectId:X} does not have an associated virtualContainer");
                }
            }
            return hwnd;
        }

        /// <summary>
        /// Called when a control is added to the object collection.  We create the control and commit it and its parent.
        /// </summary>
        /// <param name="sender">object that sent this notification</param>
        /// <param name="e">creation event information</param>
        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                Control control = e.Control;
                if (control == null)
                {
                    Log.Warning($"{FULL_METHOD}: Sender type {sender} added a null Control");
                    return;
                }

                // MDI child forms are skipped here. The MDI branches of WindowCreatedNotification
                // and OnFormShown create them.
                if (control is Form && ((Form)control).IsMdiChild)
                {
                    // MDI child forms do not show up as created via normal notifications, we'll get them here
                    return;
                }

                // Reading control.Handle for this log creates the window handle if it does not
                // exist yet. As a result, the handle check in CreateWinFormsVirtualControls finds
                // a handle for an added control.
                Log.Info($"{FULL_METHOD}: Control {control.GetType()} was added.  {Utilities.HwndToString(control.Handle)}");


                WinFormCreate wfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                // Children are walked only when the added control was created, already existed or
                // was queued.
                if (IsCreatedOrEnqueued(wfCreate) && control.HasChildren)
                {
                    Log.Verbose($"{FULL_METHOD}: Need to create children of Control {control.GetType()} " +
                        $"with ID 0x{mPlatformBroker.GetIdFromObject(control, false):X}");
                    CreateChildrenOfWinFormsVirtualControls(control.Controls);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed, so none escapes into the Windows Forms
                // event dispatch.
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        private void CreateChildrenOfWinFormsVirtualControls(Control.ControlCollection controls)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            // Depth-first, parent before child: each control is created or queued before its own
            // children are visited. With the queue in use, FIFO order keeps every parent ahead of
            // its children. Without it, the children of a control whose creation did not succeed
            // are not attempted.
            foreach (Control control in controls)
            {
                // The handle text is chosen through IsHandleCreated, so logging here never forces
                // a handle to be created.
                string controlHandle = control.IsHandleCreated ? Utilities.HwndToString(control.Handle) : "<handlenotcreated>";
                Log.Verbose($"{FULL_METHOD}: Control {control} (handle={controlHandle}) will be created or enqueued");
                WinFormCreate wfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                if (IsCreatedOrEnqueued(wfCreate) && control.HasChildren)
                {
                    Log.Verbose($"{FULL_METHOD}: Need to create children of {control.GetType()} " +
                        $"with ID 0x{mPlatformBroker.GetIdFromObject(control, false):X}");

                    CreateChildrenOfWinFormsVirtualControls(control.Controls);
                }
            }
        }

        private WinFormCreate CreateOrEnqueueWinFormsVirtualControls(Control control)
        {
            // Without a configured timer, the control is created synchronously and its real result
            // is returned.
            if (mWinFormsIdleTimer == null)
            {
                return CreateWinFormsVirtualControls(control);
            }
            else
            {
                // Enqueued under the same lock the drain uses for its snapshot.
                lock (mWinFormsControlQueue)
                {
                    mWinFormsControlQueue.Enqueue(control);
                }

                // Each enqueue either nudges the running timer through UpdateTimerState or starts
                // a stopped one, so a burst of additions keeps it active. The caller always gets
                // ENQUEUED, even for a control that will later be skipped.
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

        private WinFormCreate SafeCreateWinFormsVirtualControls(object control)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                // Wrapper used as the Invoke target. Any creation exception is logged and traced
                // on the UI thread and becomes WinFormCreate.EXCEPTION instead of travelling back
                // through Invoke.
                return CreateWinFormsVirtualControls(control);
            }
            catch (Exception ex)
            {
                // We don't want any exceptions to propagate to the outside world (WinForms) and anger Microsoft
                Log.Error(FULL_METHOD + ": Exception creating WinForms virtual controls");
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }

            return WinFormCreate.EXCEPTION;
        }

        /// <summary>
        /// The checks run in a fixed order and each stops with its own result: null, no handle yet,
        /// already known, ElementHost, no supporting translator, null translator, zero top-level
        /// hwnd, not a Control, parent not yet created. A control is announced only when all of
        /// them pass.
        /// </summary>
        private WinFormCreate CreateWinFormsVirtualControls(object control)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (control == null)
            {
                Log.Warning(FULL_METHOD + ": Control is null");
                return WinFormCreate.NULL_CONTROL;
            }

            // A control without a handle is parked on VisibleChanged. Removing before adding keeps
            // a single subscription if this runs more than once for the same control.
            if (control is Control && !(control as Control).IsHandleCreated)
            {
                Log.Info($"{FULL_METHOD}: Control {control.GetType()} does not have a handle assigned. Wait for it to be made visible.");
                (control as Control).VisibleChanged -= OnControlVisibleChanged;
                (control as Control).VisibleChanged += OnControlVisibleChanged;

                return WinFormCreate.HANDLE_NOT_CREATED;
            }

            Log.Verbose($"{FULL_METHOD}: Control with type {control.GetType()}");

            // Special case ElementHost to create additional hosted controls
            ElementHost host;

            CVirtualControlTranslator vcTrans;

            // A non-zero translator id for the control's object id means it was already announced,
            // so it is never sent twice.
            if (mPlatformBroker.VirtualBroker.GetTranslatorIdForObject(mPlatformBroker.GetIdFromObject(control, true)) != 0)
            {
                IpcUri controlUri = mPlatformBroker.GetUriFromObject(control);
                Log.Info(FULL_METHOD + ": Control with type " + control.GetType() + " and uri=" + controlUri + " already created. Skipping");
                return WinFormCreate.ALREADY_CREATED;
            }

            // ElementHost content is handed to the WPF broker. Success returns
            // WPF_CONTROL_CREATED, which WasNewlyCreated counts as new.
            host = control as ElementHost;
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
            else if (mPlatformBroker.TranslatorManager.Supports(control))
            {
                vcTrans = mPlatformBroker.TranslatorManager.GetTranslator(control);
                if (vcTrans != null)
                {
                    IpcUri controlUri = mPlatformBroker.GetUriFromObject(control);
                    // The hwnd comes from GetTopLevelHwndForObject: the root form's handle, a
                    // mapped hwnd, or a hosted hwnd. Zero means there is no window to announce the
                    // control under yet.
                    IntPtr parentHwnd = GetTopLevelHwndForObject(controlUri.ObjectId);
 
                    if (parentHwnd == IntPtr.Zero)
                    {
                        Log.Info(FULL_METHOD + ": Unable to create Control " + control.GetType() + ", uri=" + controlUri + ", parentHwnd is 0");
                        return WinFormCreate.PARENT_HANDLE_ZERO;
                    }

                    Control c = control as Control;
                    if (c == null)
                    {
                        Log.Info(FULL_METHOD + ": Control " + control.GetType() + ", uri=" + controlUri + " is not a Windows.Forms.Control");
                        return WinFormCreate.NOT_A_CONTROL;
                    }

                    IpcUri parentUri = GetParentUri(c);

                    // if the parentUri is NOT Control.ParentUri.Empty, and the NEW Control's parentUri is also not Empty, we need to see the parentUri is created or we exit creating this child
                    if (!parentUri.IsEmpty && mPlatformBroker.VirtualBroker.GetTranslatorIdForObject(parentUri.ObjectId) == 0)
                    {
                        Log.Info(FULL_METHOD + ": Postpone creation of Control " + c.GetType() + ", uri=" + controlUri + ", parent " + parentUri + " not yet created");
                        return WinFormCreate.PARENT_NOT_CREATED;
                    }

                    // Both handlers are attached before the created notification, so later
                    // additions and reparenting are seen. UntrackControl detaches both.
                    c.ControlAdded += OnControlAdded;
                    c.ParentChanged += OnControlParentChanged;

                    // The notification carries the top-level hwnd, the control and parent uris,
                    // the translator's virtual interface and target type names, and the control's
                    // type name and version from TypeHelper.
                    mPlatformBroker.VirtualBroker.SendControlCreatedNotification(parentHwnd, controlUri, parentUri, vcTrans.VirtualInterfaceTypeName(control),
                        vcTrans.TargetTypeName(control), TypeHelper.GetTypeName(control), TypeHelper.GetVersion(control));

                    // Subscribe to the Translator to return a list of events
                    vcTrans.SubscribeToEvents(control);

                    if (XrayVisionEnabled)
                    {
                        XrayMain.AssignTargetTypeName(control, vcTrans.TargetTypeName(control));
                    }

                    // With the idle timer on, these children are queued directly behind the page
                    // instead of being created during this call.
                    if (control is TabPage)
                    {
                        // we have to add children here since these don't seem to be showing in child count
                        CreateChildrenOfWinFormsVirtualControls((control as TabPage).Controls);
                    }
                    // The control's uri is tied to the same top-level hwnd that was used for the
                    // notification.
                    mPlatformBroker.VirtualBroker.AssociateControlWithHwnd(mPlatformBroker.GetUriFromObject(control), parentHwnd);
                    return WinFormCreate.CREATED;
                }
                else
                {
                    Log.Warning(FULL_METHOD + ": Control " + control + " gets NULL translator");
                }
            }
            else
            {
                Log.Warning(FULL_METHOD + ": No translator supports Control with type " + control.GetType() + ".");
                return WinFormCreate.NOT_SUPPORTED;
            }

            // Reached only when a supporting translator returned null.
            return WinFormCreate.NO_TRANSLATOR;
        }

        private bool CreateElementHostControls(ElementHost host)
        {
            // Delegates the host to the WPF framework broker. Returns false when no WPF broker is
            // loaded, or when the host's parent uri is empty, which GetParentUri returns for a
            // host placed directly on a top-level form, or when no top-level hwnd is found.
            IFrameworkBroker wpfBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.Wpf);
            if (wpfBroker != null)
            {
                IpcUri parentUri = GetParentUri(host);
                IntPtr parenthwnd = GetTopLevelHwndForObject(parentUri.ObjectId);
                if (parentUri.Equals(IpcUri.Empty) || parenthwnd.Equals(IntPtr.Zero))
                {
                    return false;
                }
                else
                {
                    return wpfBroker.AddHostedControls(host, parentUri, parenthwnd);
                }
            }
            return false;
        }

        private void RemoveElementHostControls(ElementHost host)
        {
            // Without a loaded WPF broker there is nothing to remove.
            IFrameworkBroker wpfBroker = mPlatformBroker.GetFrameworkBroker(DotNetUiFramework.Wpf);
            if (wpfBroker != null)
            {
                wpfBroker.RemoveHostedControls(host);
            }
        }

        private Dictionary<ulong, HostedWinFormsInfo> GetHostedWinFormsMap()
        {
            // Created on first use. UsingHostedWinForms reads the field directly, so asking that
            // question never creates the map.
            if (mHostedWinFormsHwndMap == null)
            {
                mHostedWinFormsHwndMap = new Dictionary<ulong, HostedWinFormsInfo>();
            }
            return mHostedWinFormsHwndMap;
        }

        private bool UsingHostedWinForms()
        {
            // If there are unburdened elements in the map, we're using hosted controls
            return mHostedWinFormsHwndMap?.Count > 0;
        }

        /// <summary>
        /// Hosted Controls have no real immediate relation to the tree, so their parent is faked.  Here we
        ///  lookup the hwnd we've applied as the 'parent' then get the parentUri pointer from it
        /// </summary>
        /// <param name="currentControl"></param>
        /// <returns></returns>
        private IpcUri GetParentUri(Control currentControl)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            IpcUri parentUri;

            // A control directly on a top-level, non-MDI form reports an empty parent uri, so it
            // hangs directly under the form's window. A control on an MDI child form gets that
            // form's uri.
            Form form = currentControl.Parent as Form;
            if (form != null && form.TopLevel && !form.IsMdiChild)
            {
                Log.Verbose($"{FULL_METHOD}: The Parent of Control {currentControl.GetType()} is a top-level Form, parentUri is Empty");
                parentUri = IpcUri.Empty;
            }
            else
            {
                string parentType = currentControl.Parent != null ? currentControl.Parent.GetType().ToString() : "<null>";
                Log.Verbose($"{FULL_METHOD}: The Parent of Control {currentControl} is not a top-level Form, it is a {parentType}");

                Control realParent = currentControl.Parent;

                if (realParent != null)
                {
                    HostedWinFormsInfo info;
                    // A hosted control's parent has the adapter type. When the control's id is in
                    // the hosted map, the parent uri recorded by AddHostedControls is returned
                    // instead of the adapter's.
                    if (UsingHostedWinForms() && 
                        realParent.GetType().ToString().ToLower().Equals(WIN_FORMS_ADAPTER) &&
                        GetHostedWinFormsMap().TryGetValue(mPlatformBroker.GetIdFromObject(currentControl, true), out info))
                    {
                        Log.Info($"{FULL_METHOD}: Using Parent ID {info.ParentUri} for this Hosted WinForms Control");
                        return info.ParentUri;
                    }
                    else
                    {
                        parentUri = mPlatformBroker.GetUriFromObject(realParent);
                    }
                }
                else
                {
                    // A control with no parent at all falls to the orphan rules.
                    parentUri = GetParentUriForOrphan(currentControl);
                }
            }
            return parentUri;
        }

        /// <summary>
        /// We will provide an uri only for specific Controls in this method
        /// We're doing this to maintain compatibility with ToolStripDropDownMenus, which have no direct parent, but can be described at thru an uri
        /// </summary>
        /// <param name="currentControl"></param>
        /// <returns></returns>
        private IpcUri GetParentUriForOrphan(Control currentControl)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            IpcUri parentUri = IpcUri.Empty;
            // Only drop-down menus can name a parent, namely their owner item. Every other orphan,
            // a menu without an owner item, and an owner with an empty uri all return
            // IpcUri.Empty, which places the control directly under the container.
            if (currentControl is ToolStripDropDownMenu)
            {
                ToolStripItem dropDownOwner = (currentControl as ToolStripDropDownMenu).OwnerItem;
                if (dropDownOwner != null)
                {
                    parentUri = mPlatformBroker.GetUriFromObject(dropDownOwner);
                }

                if (parentUri.IsEmpty)
                {
                    string dropDownOwnerStr = dropDownOwner != null ? dropDownOwner.ToString() : "null";
                    Log.Info($"{FULL_METHOD}: Control {currentControl} will be placed under the VCC; " +
                            $"ownerItem {dropDownOwnerStr}");
                }
            }
            else
            {
                Log.Warning($"{FULL_METHOD}: Could not find a parent for Control {currentControl}, it will be orphaned under the VCC");
            }

            return parentUri;
        }

        private Control GetVirtualContainer(Control control)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            if (control == null)
            {
                Log.Info(FULL_METHOD + ": Control is NULL");
                return null;
            }

            // FindForm returns the control itself when it is a Form. So for a Form the first
            // branch is skipped, and the loop at the end climbs ParentForm to the outermost form.
            Form parentForm = control.FindForm();
            if (parentForm != null)
            {
                if (parentForm != control)
                {
                    // For a control inside a form with no distinct ParentForm, that form is the
                    // container. An MDI child is first replaced by climbing Parent.FindForm until
                    // a form without a Parent is reached, such as the MDI container.
                    if (parentForm.ParentForm == null || parentForm.ParentForm == parentForm)
                    {
                        // If this Form is MDI child form, set the VirtualContainer as the parent (MDIClient) Form.
                        if (parentForm.IsMdiChild)
                        {
                            for (; parentForm != null && parentForm.Parent != null; parentForm = parentForm.Parent.FindForm()) ;
                        }
                        return parentForm;
                    }
                }

                // Get the deepest Parent form and inject the object into that.
                // If child form is created first and is added to scout as virtual object Parent Form might not be visible.
                // The object will still be associated with the virtual container but may have invalid coordinates which 
                // will be fixed in the next Windows enum in vivaldi loop.
                // If the parent object then comes we will change the parent to the ultimate Parent
                Form tempForm = parentForm;
                for (; tempForm.ParentForm != null; tempForm = tempForm.ParentForm) ;
                return tempForm;
            }

            // Null only when the control has no Form ancestor at all.
            Log.Info($"{FULL_METHOD}: Could not identify a VirtualControlContainer for {control}");

            return null;
        }

        /// <summary>
        /// Called when a control is added to a form collection.  We create the control and commit it and its parent.
        /// </summary>
        /// <param name="sender">object that sent this notification</param>
        /// <param name="e">creation event information</param>
        private void OnControlAddedToForm(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                Control control = sender as Control;
                if (control == null)
                {
                    Log.Warning($"{FULL_METHOD}: [{sender.GetType()}] is not System.Windows.Forms.Control.");
                    return;
                }

                // Detached on the first parent change whatever the new parent is. A control first
                // placed in a container that is not a Form is therefore not picked up here again.
                control.ParentChanged -= OnControlAddedToForm;

                // Only a direct Form parent triggers creation, followed by the child walk when the
                // control was created, existed or was queued.
                if (control.Parent is Form)
                {
                    Log.Warning($"{FULL_METHOD}: [{control} was added to {control.Parent}");

                    WinFormCreate wfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                    if (IsCreatedOrEnqueued(wfCreate) && control.HasChildren)
                    {
                        Log.Verbose($"{FULL_METHOD}: Need to create children of {control} with ID 0x{mPlatformBroker.GetIdFromObject(control, false):X}");
                        CreateChildrenOfWinFormsVirtualControls(control.Controls);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        /// <summary>
        /// Called when a control is made visible. We create the control if it has not yet been created and commit it and its parent
        /// </summary>
        /// <param name="sender">object that sent this notification</param>
        /// <param name="e">creation event information</param>
        private void OnControlVisibleChanged(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                if (sender is Control)
                {
                    Control control = sender as Control;

                    // Ignore anything but visible == true situations
                    if (control.Visible)
                    {
                        // We only care about this event being fired once
                        control.VisibleChanged -= OnControlVisibleChanged;
                        // Reading Handle for this log creates the handle if it is missing, before
                        // the creation call below.
                        Log.Info($"{FULL_METHOD}: Control {control.GetType()} made visible.  {Utilities.HwndToString(control.Handle)}");

                        WinFormCreate wfCreate = CreateOrEnqueueWinFormsVirtualControls(control);
                        if (IsCreatedOrEnqueued(wfCreate) && control.HasChildren)
                        {
                            Log.Verbose($"{FULL_METHOD}: Need to create children of {control} with id 0x{mPlatformBroker.GetIdFromObject(control, false):X}");
                            CreateChildrenOfWinFormsVirtualControls(control.Controls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        /// <summary>
        /// Called when a Form is show.  Shown gets triggered only once for a Form, depending on ownership within the tree,
        /// a Form can be a top-level window that should receive IPC invokes or a nested Form that should create its virtual control
        /// children
        /// </summary>
        /// <param name="sender">object that sent this notification</param>
        /// <param name="e">creation event information</param>
        private void OnFormShown(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                if (sender is Form)
                {
                    Form form = sender as Form;
                    // Detached first, so each subscription fires once even if the form is shown
                    // again.
                    form.Shown -= OnFormShown;

                    // A top-level form becomes an approved top-level window, which also hooks its
                    // Disposed event through AddTopLevelHwnd. Its children are then created; the
                    // form itself is not passed to the creation path.
                    if (form.TopLevel)
                    {
                        Log.Info($"{FULL_METHOD}: Adding form {form}, {Utilities.HwndToString(form.Handle)} to the list of approved top level forms");
                        AddTopLevelHwnd(form.Handle, form);
                        Log.Info(FULL_METHOD + ": Creating form's virtual control children");
                        CreateChildrenOfWinFormsVirtualControls(form.Controls);
                    }
                    else if (form.IsMdiChild)
                    {
                        Log.Info($"{FULL_METHOD}: MDI child form created.  Type:{form.GetType()}, {Utilities.HwndToString(form.Handle)}");
                        // An MDI child is created or queued on its own, without a child walk.
                        CreateOrEnqueueWinFormsVirtualControls(form);
                        // there will be no child controls for this form at this point, they are added after the parent object is created.
                        // rely on the control added event of the children to be triggered.
                    }
                    else
                    {
                        Log.Info($"{FULL_METHOD}: Nested form created.  Type:{form.GetType()}, {Utilities.HwndToString(form.Handle)}");
                        // A nested form is created like a control, and its children follow only if
                        // it was created, existed or was queued.
                        if (IsCreatedOrEnqueued(CreateOrEnqueueWinFormsVirtualControls(form)) && form.HasChildren)
                        {
                            Log.Info(FULL_METHOD + ": Creating nested form's virtual control children");
                            CreateChildrenOfWinFormsVirtualControls(form.Controls);
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                // This can occur in situations where rapid form creation and disposal occur... usually
                // in situations where the sender form was loaded virtually (ie. Controller Config) but then promptly closed without it's Load event ever firing
                ScoutInterop.Trace(TraceSource.Default, Torrovio.Interop.TraceLevel.Error, FULL_METHOD + ": Event Sender: {0}. Exception: {1}", sender == null ? "null" : sender.ToString(), ex.ToString());
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        private void OnControlParentChanged(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                Control control = sender as Control;
                if (control == null)
                {
                    Log.Warning($"{FULL_METHOD}: sender is not System.Windows.Forms.Control.  Type is {sender.GetType()}");
                    return;
                }

                // The hwnd is taken from the virtual broker before the parent is inspected, and it
                // is used only for the reparent notification.
                IpcUri uri = mPlatformBroker.GetUriFromObject(control);
                IntPtr hwnd = mPlatformBroker.VirtualBroker.GetTopLevelHwndForObject(uri.ObjectId);
                IpcUri parentUri;

                // If the parent is null (ie. we were orphaned on an alreadyCreated Control), we definitely need to destroy this Control
                if (control.Parent != null)
                {
                    parentUri = mPlatformBroker.GetUriFromObject(control.Parent);
                }
                // NOTE: This can now only be an 'orphan'
                else
                {
                    Log.Info($"{FULL_METHOD}: Parent is null for Control uri={uri}, type={control.GetType()}. This control and it's children will be destroyed.");
                    mPlatformBroker.VirtualBroker.RemoveObject(control);
                    RemoveChildControls(control);
                    return;
                }

                Log.Info($"{FULL_METHOD}: Control being reparented: Control uri={uri}, type={control.GetType()}, new parent uri={parentUri}");
                // The virtual broker is told the control's existing uri now sits under the new
                // parent's uri.
                mPlatformBroker.VirtualBroker.SendControlReparentedNotification(hwnd, uri, parentUri);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        public void RemoveChildControls(Control control)
        {
            // An ElementHost's content is removed through the WPF broker, and the host itself is
            // removed without descending into its Controls.
            ElementHost host = control as ElementHost;
            if (host != null)
            {
                RemoveElementHostControls(host);
                mPlatformBroker.VirtualBroker.RemoveObject(host, false);
                return;
            }

            // Otherwise every descendant is removed depth-first, each before its own children. For
            // a non-host control, the control passed in is not removed here and is left to the
            // caller.
            if (control.HasChildren)
            {
                foreach (Control child in control.Controls)
                {
                    mPlatformBroker.VirtualBroker.RemoveObject(child, false);
                    RemoveChildControls(child);
                }
            }
        }

        /// <summary>
        /// Adds the specified HWND to the list of approved top level HWNDS.
        /// Windows that are added to this list will be the only top level windows that can receive IPC_INVOKE messages and
        /// cause the FrameworkBroker.  Other methods (such as VwndHookBroker) must trigger adding a window to this list of 
        /// approved HWNDS.
        /// </summary>
        /// <param name="hwnd">HWND to allow to be hooked by Virtual framework</param>
        /// <param name="o">The obtect for which the hwnd is for</param>
        internal override void AddTopLevelHwnd(IntPtr hwnd, object o)
        {
            // Forms also get a Disposed handler, so their top-level registration is dropped on
            // disposal. The base class keeps the list itself.
            if (o is Form)
            {
                (o as Form).Disposed += OnFormDisposed;
            }
            base.AddTopLevelHwnd(hwnd, o);
        }

        /// <summary>
        /// Called when a form is Closed.  When a form is closed, it is removed from our list of top level windows.
        /// </summary>
        /// <param name="sender">object that sent this notification</param>
        /// <param name="e">creation event information</param>
        private void OnFormDisposed(object sender, EventArgs e)
        {
            string FULL_METHOD = $"{ClassName}.{MethodBase.GetCurrentMethod().Name} ({BrokerDescription})";

            try
            {
                if (sender == null)
                {
                    return;
                }

                // For Forms, we know there are specific tasks we MUST do, like destroy the Broker, cleanup child controls, etc
                // for all other Controls we can allow the happy yet vigilant Windows message loop to determine the Object
                //  we must destroy
                  Form formControl = sender as Form;
                if (formControl != null)
                {
                    // NOTE: We are going to use the passed in object for this rather than VirtualBroker.CreateOrGetUri() because
                    // that API default to un-assigning HWNDS (the whole point of this project is to create independent framework broker,
                    // which supports partial and virtual container migration).  Obviously this is not par of the mission, however
                    // Form disposal has too many unintended consequences with IsMdiWindow, etc that justify the course of care we take here
                    ulong id = mPlatformBroker.GetIdFromObject(sender, true);
                    Log.Info($"{FULL_METHOD}: Form with ID {id} will be cleaned up");

                    mPlatformBroker.VirtualBroker.RemoveTopLevelWindow(id);
                    mPlatformBroker.VirtualBroker.RemoveObject(sender);
                }
                else
                {
                    Log.Error($"{FULL_METHOD}: {sender.GetType()} is not a Form");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Default, ex);
            }
        }

        /// <summary>
        /// This class is similar to Form.ControlState and we include this documentation to convey how important it is that we pass this information
        ///  over to the Ghost
        ///  
        /// A bit mask of flags that determine how to process our ControlStates
        /// For example, for the STATE_VISIBLE flag we expect the bit to either be set or properly unset, with a true or false value depending on the Controls
        ///  visibility at the time
        /// </summary>
        private enum ControlStates
        {
            /// <summary>
            /// Members are distinct powers of two, from bit 0 up to bit 30, so states combine with
            /// bitwise OR and are tested with AND.
            /// </summary>
            STATE_CREATED               = 0x00000001,
            STATE_VISIBLE               = 0x00000002,
            STATE_ENABLED               = 0x00000004,
            STATE_TABSTOP               = 0x00000008,
            STATE_RECREATE              = 0x00000010,
            STATE_MODAL                 = 0x00000020,
            STATE_ALLOWDROP             = 0x00000040,
            STATE_DROPTARGET            = 0x00000080,
            STATE_NOZORDER              = 0x00000100,
            STATE_LAYOUTDEFERRED        = 0x00000200,
            STATE_USEWAITCURSOR         = 0x00000400,
            STATE_DISPOSED              = 0x00000800,
            STATE_DISPOSING             = 0x00001000,
            STATE_MOUSEENTERPENDING     = 0x00002000,
            STATE_TRACKINGMOUSEEVENT    = 0x00004000,
            STATE_THREADMARSHALLPENDING = 0x00008000,
            STATE_SIZELOCKEDBYOS        = 0x00010000,
            STATE_CAUSESVALIDATION      = 0x00020000,
            STATE_CREATINGHANDLE        = 0x00040000,
            STATE_TOPLEVEL              = 0x00080000,
            STATE_ISACCESSIBLE          = 0x00100000,
            STATE_OWNCTLBRUSH           = 0x00200000,
            STATE_EXCEPTIONWHILEPAINTING= 0x00400000,
            STATE_LAYOUTISDIRTY         = 0x00800000,
            STATE_CHECKEDHOST           = 0x01000000,
            STATE_HOSTEDINDIALOG        = 0x02000000,
            STATE_DOUBLECLICKFIRED      = 0x04000000,
            STATE_MOUSEPRESSED          = 0x08000000,
            STATE_VALIDATIONCANCELLED   = 0x10000000,
            STATE_PARENTRECREATING      = 0x20000000,
            STATE_MIRRORED              = 0x40000000
        };

        /// <summary>
        /// This class is similar to Form.ControlState2 and we include this documentation to convey how important it is that we pass this information
        ///  over to the Ghost
        ///  
        /// A bit mask of flags that determine how to process our ControlStates
        /// For example, for the STATE2_HAVEINVOKED flag we expect the bit to either be set or properly unset, with a true or false value depending on the
        /// if the Control has been Invoked by the Application
        /// </summary>
        private enum ControlStates2
        {
            /// <summary>
            /// Members are distinct powers of two, from bit 0 up to bit 13, so states combine with
            /// bitwise OR and are tested with AND.
            /// </summary>
            STATE2_HAVEINVOKED                  = 0x00000001,
            STATE2_SETSCROLLPOS                 = 0x00000002,
            STATE2_LISTENINGTOUSERPREFERENCECHANGED = 0x00000004,
            STATE2_INTERESTEDINUSERPREFERENCECHANGED= 0x00000008,
            STATE2_MAINTAINSOWNCAPTUREMODE      = 0x00000010,
            STATE2_BECOMINGACTIVECONTROL        = 0x00000020,
            STATE2_CLEARLAYOUTARGS              = 0x00000040,
            STATE2_INPUTKEY                     = 0x00000080,
            STATE2_INPUTCHAR                    = 0x00000100,
            STATE2_UICUES                       = 0x00000200,
            STATE2_ISACTIVEX                    = 0x00000400,
            STATE2_USEPREFERREDSIZECACHE        = 0x00000800,
            STATE2_TOPMDIWINDOWCLOSING          = 0x00001000,
            STATE2_CURRENTLYBEINGSCALED         = 0x00002000
        };

        /// <summary>
        /// A cursory reference to some notable results from our Winforms work
        /// </summary>
        private enum WinFormCreate
        {
            /// <summary>
            /// Members carry no explicit values and are only compared for equality. Apart from
            /// CREATED, WPF_CONTROL_CREATED, ALREADY_CREATED and ENQUEUED, every result stops the
            /// walk into a control's children.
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
            ENQUEUED,
            EXCEPTION
        }

        /// <summary>
        /// Signature of the Invoke target. SafeCreateWinFormsVirtualControls takes object, and
        /// method-group conversion accepts that for a Control parameter.
        /// </summary>
        private delegate WinFormCreate CreateWinFormsVirtualControlsDelegate(Control control);
        #endregion Private Methods

        #region Nested types
        /// <summary>
        /// Immutable pair set once per hosted root in AddHostedControls: the hwnd reported for
        /// hosted controls, and the parent uri that GetParentUri substitutes for the adapter.
        /// </summary>
        private class HostedWinFormsInfo
        {
            internal IntPtr Hwnd { get; }
            internal IpcUri ParentUri { get; }
            internal HostedWinFormsInfo(IntPtr hwnd, IpcUri parentUri)
            {
                Hwnd = hwnd;
                ParentUri = parentUri;
            }
        }

        private int GetControlQueueCount()
        {
            // Reads Count under the queue lock. It is only called from the timer path, where the
            // queue always exists.
            lock (mWinFormsControlQueue)
            {
                return mWinFormsControlQueue.Count;
            }
        }

        #endregion Nested types
    }
}
