/*
 * Plugs a grid control into a UI automation framework and drives it from another process. The
 * factory inspects each default window target it is given. When the window is name-constrained and
 * its virtual type name matches the grid constant, it builds an SSDBGridTarget, initializes it
 * with the window handle and then calls InitializeVirtual. That call creates two IPC proxies. One
 * handles ordinary calls and events; the other handles blocking calls that wait on a named event
 * signalled by the other side. Every remote call passes the shared mObjectId by reference, so
 * InitializeVirtual (or Replace) must set it before any other member is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;


using Torrovio.Remoting;
using Torrovio.Remoting.IO;

using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using Window = RaltaRix.Adapters.Windows.Window;

using System.Diagnostics.CodeAnalysis;
using Torrovio.Exceptions;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Virtual;

#region file: SheridanDataWidgetsFactory.cs
namespace RaltaRix.Adapters.Sheridan
{
    /// <summary>
    /// A target factory for Sheridan DataWidgets controls.
    /// </summary>
	[TargetFactoryAttribute("Sheridan DataWidgets Factory", "ssdw3b32.ocx", new string[] {"RaltaRix.Translators.Sheridan.DataWidgets.x32.dll"})]
    public class SheridanDataWidgetsFactory: BaseVirtualTargetFactory
    {
        // Non-x32 translator assembly name; Initialize adds it as a file reference and
        // VirtualTranslatorFilesToInject returns it, while the class attribute lists only the x32
        // variant.
        private const string SHERIDAN_DATAWIDGETS_TRANSLATOR = "RaltaRix.Translators.Sheridan.DataWidgets.dll";
        private const string SHERIDAN_DATAWIDGETS_TRANSLATOR_32 = "RaltaRix.Translators.Sheridan.DataWidgets.x32.dll";
        // Exact string compared against the virtual window type name; the comparison is ordinal
        // and case-sensitive, so "ssdbgrid_control" would not match.
        private const string SSDBGridypeName = "SSDBGrid_CONTROL";

        /// <summary>
        /// Creates the appropriate target based on the target type.
        /// </summary>
        /// <param name="targetType">The system type of the target.</param>
        /// <param name="defaultTarget">The default target if a custom target is not applicable.</param>
        /// <returns>The Target.</returns>
        [MemberVisibility(MemberVisibilityLevel.System)]
        public override ITarget CreateTarget( Type targetType, ITarget defaultTarget )
        {
            // Stays null unless every check below passes, so callers get null for any window this
            // factory does not handle.
            ITarget target = null;

            // cast default as window
            var window = defaultTarget as IWindow;
            // Only window targets carry the handle and window type needed below; any other default
            // target is declined.
            if (window == null)
                return null;

            // determine if we are dealing with a grid
            if (window.WindowType != WindowType.NameConstrained)
                return null;

            // matching validation only
            string typeName = GetVirtualWindowTypeName(window);
            // Only the grid type gets a custom target; a name-constrained window with any other
            // virtual type name falls through and returns null.
            if (typeName.Equals(SSDBGridypeName))
            {
                // The target is created through TargetContainer rather than with new, and the "as"
                // cast below guards against it not being an SSDBGridTarget.
                target = TargetContainer.CreateTarget(typeof(Targets.SSDBGridTarget));
                var grid = target as Targets.SSDBGridTarget;
                // Order matters here: Initialize receives the handle, broker and invoke manager
                // first. InitializeVirtual then reads mUri and mContainerHelper to build its
                // proxies, so those must already hold values.
                if (grid != null)
                {
                    // initialize the window with handle
                    grid.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.All);

					// initialize virtual members
					grid.InitializeVirtual();
                }
            }

            // Null when a matching window yielded no target; otherwise the initialized grid
            // target.
            return target;
        }

        /// <summary>
        /// Initializes the factory with the specific target application which calls this factory.
        /// </summary>
        /// <param name="target">Target that invokes the method.</param>
        public override void Initialize(ITarget target)
        {
            // call base
            base.Initialize(target);

            // FixAssemblyName adjusts the translator name before it is registered; the false
            // argument is passed through as is.
            Adapter.AddFileReference(RaltaRix.PathEx.FixAssemblyName(SHERIDAN_DATAWIDGETS_TRANSLATOR, false));
        }

        // Lists the translator files the base factory injects for virtual targets; here only the
        // DataWidgets translator.
        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                // A new array is built on every read, so callers may keep or change it without
                // affecting later reads; the true flag is passed to FileToInject unchanged.
                return new FileToInject[]
                           {
                               new FileToInject(SHERIDAN_DATAWIDGETS_TRANSLATOR, true)
                           };
            }
        }
    }

}
#endregion

#region file: RaltaRix.Adapters.Sheridan.Targets/Targets/SSDBGridTarget.cs
namespace RaltaRix.Adapters.Sheridan.Targets
{
    /// <summary>
    /// Represents a strongly typed Target for SSDBGrid_CONTROL controls.
    /// </summary>
    [System.ComponentModel.Designer("RaltaRix.Adapters.Sheridan.Design.SSDBGridDesigner, RaltaRix.Adapters.Sheridan.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SSDBGridTarget : RaltaRix.Adapters.Virtual.VirtualControlContainer, RaltaRix.Adapters.Targets.IGridTarget, RaltaRix.Adapters.Targets.ISynchronousGridTarget
    {
        /// <summary>Object ID for virtual broker.</summary>
        protected ObjectUri mObjectId;

        /// <summary>Object associated with remote proxy.</summary>
        private IVirtualGrid mVirtualGrid;

        /// <summary>
        /// Initializes virtual members and proxy.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.System)]
        public void InitializeVirtual()
        {
            // initialize values
            mObjectId = new ObjectUri(mUri.ObjectId);

            // create proxy
            mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, false);
            // CreateProxy can yield null; failing here keeps every later member from running
            // against a missing proxy.
            if (mVirtualGrid == null)
                throw new Exception("IVirtualGrid interface is not implemented by broker");
			
			// Second proxy on the same URI, used only by the overloads that take a timeout.
			// Creating it also fails hard on null, so a target whose InitializeVirtual returned
			// normally has both proxies.
			mVirtualVirtualSynchronousGrid = RaltaRixIPCProxy.CreateProxy<IVirtualSynchronousGrid>(mUri, mContainerHelper.InvokeManager, true, false);
                         if (mVirtualVirtualSynchronousGrid == null)
                           throw new Exception("IVirtualSynchronousGrid interface is not implemented by broker");
                   }
		
		
        /// <summary>
        /// Gets the count of columns in the grid.
        /// </summary>
        [Description("Gets the count of columns in the grid.")]
        public int ColumnCount
        {
            // Each read is a round trip through the proxy; nothing is cached, so two reads can
            // differ if the remote grid changed between them.
            get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
        }

        /// <summary>
        /// Gets the count of rows in the grid.
        /// </summary>
        [Description("Gets the count of rows in the grid.")]
        public int RowCount
        {
            // Like ColumnCount, a fresh remote query on every read.
            get { return mVirtualGrid.GetRowCount(ref mObjectId); }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/ClickCellMembers/ClickCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.ClickCell(System.Int32,System.Int32)"]/*' />
        public void ClickCell(int row, int column)
        {
            // Asynchronous form: the call is handed to the proxy, and the method returns without
            // waiting on an event handle the way the timeout overload does.
            mVirtualGrid.ClickCell(ref mObjectId, row, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/DoubleClickCellMembers/DoubleClickCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.DoubleClickCell(System.Int32,System.Int32)"]/*' />
        public void DoubleClickCell(int row, int column)
        {
            // Forwarded as is; row and column indices are not checked here, so any range rules are
            // applied by the remote side.
            mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/EnsureVisibleMembers/EnsureVisible[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.EnsureVisible(System.Int32,System.Int32)"]/*' />
        public void EnsureVisible(int row, int column)
        {
            // Same forwarding pattern as ClickCell; the timeout overload below is the blocking
            // variant.
            mVirtualGrid.EnsureVisible(ref mObjectId, row, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/GetCellValueMembers/GetCellValue[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GetCellValue(System.Int32,System.Int32)"]/*' />
        public string GetCellValue(int row, int column)
        {
            // The cell text is returned as produced by the remote grid, with no conversion on this
            // side.
            return mVirtualGrid.GetCellValue(ref mObjectId, row, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/GetColumnIndexByHeaderMembers/GetColumnIndexByHeader[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GetColumnIndexByHeader(System.String)"]/*' />
        public int GetColumnIndexByHeader(string header)
        {
            // The header string goes to the remote grid unchanged; how a missing header is
            // reported is decided there.
            return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/GetColumnHeaderMembers/GetColumnHeader[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GetColumnHeader(System.Int32)"]/*' />
        public string GetColumnHeader(int column)
        {
            // Column index is forwarded unchanged; range handling is left to the remote grid.
            return mVirtualGrid.GetColumnHeader(ref mObjectId, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectCellMembers/SelectCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectCell(System.Int32,System.Int32)"]/*' />
        public void SelectCell(int row, int column)
        {
            // Non-blocking; use the timeout overload when the caller must wait for the selection
            // to be applied.
            mVirtualGrid.SelectCell(ref mObjectId, row, column);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectRowMembers/SelectRow[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectRow(System.Int32,System.Boolean)"]/*' />
        public void SelectRow(int row, bool value)
        {
            // The value flag is passed through to the remote SelectRow along with the row index.
            mVirtualGrid.SelectRow(ref mObjectId, row, value);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectColumnMembers/SelectColumn[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectColumn(System.Int32,System.Boolean)"]/*' />
        public void SelectColumn(int column, bool value)
        {
            // Mirrors SelectRow for a column.
            mVirtualGrid.SelectColumn(ref mObjectId, column, value);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectedColumnMembers/SelectedColumn[@name="P:RaltaRix.Adapters.Targets.IGridTargetBase.SelectedColumn"]/*' />
        [Description("Gets the column index that the currently selected cell is in.")]
        public int SelectedColumn
        {
            // Read live from the remote grid on every access.
            get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectedRowMembers/SelectedRow[@name="P:RaltaRix.Adapters.Targets.IGridTargetBase.SelectedRow"]/*' />
        [Description("Gets the row index that the currently selected cell is in.")]
        public int SelectedRow
        {
            // Read live from the remote grid on every access.
            get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SetCellValueMembers/SetCellValue[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SetCellValue(System.Int32,System.Int32,System.String)"]/*' />
        public void SetCellValue(int row, int column, string value)
        {
            // Non-blocking write; the overload with a timeout waits on a named event instead.
            mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/events/GridCellClickedEvent/add/member[@name="E:GridCellClicked"]/*' />
        [Description("Occurs when a cell in the grid is clicked.")]
        public event RaltaRix.Adapters.Targets.GridTargetEventHandler GridCellClicked
        {
            // The local handler is always recorded, but the remote event is hooked only on the
            // first subscription, using SubscribedEvents as the marker. Example: two subscribers
            // add handlers, and the proxy sees a single += of GridCellClickedEventHandler.
            add
            {
                // Stores the handler in the base Events list, which FireEvent later invokes.
                AddEventHandler(GridCellClickedEvent, value);
                if (!SubscribedEvents.Contains(GridCellClickedEvent))
                {
                    mVirtualGrid.GridCellClicked += GridCellClickedEventHandler;
                    SubscribedEvents.Add(GridCellClickedEvent);
                }
            }

            // Unhooks the remote event only once no local handler remains. With two subscribers,
            // removing the first leaves Events[key] non-null, so the remote hook stays; removing
            // the second clears it.
            remove
            {
                RemoveEventHandler(GridCellClickedEvent, value);

                // Both checks are needed: Contains avoids a -= that was never paired with a +=,
                // and the null test keeps the hook while other subscribers exist.
                if (SubscribedEvents.Contains(GridCellClickedEvent) && Events[GridCellClickedEvent] == null)
                {
                    mVirtualGrid.GridCellClicked -= GridCellClickedEventHandler;
                    SubscribedEvents.Remove(GridCellClickedEvent);
                }
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/events/GridCellDoubleClickedEvent/add/member[@name="E:GridCellDoubleClicked"]/*' />
        [Description("Occurs when a cell in the grid is double-clicked.")]
        public event RaltaRix.Adapters.Targets.GridTargetEventHandler GridCellDoubleClicked
        {
            // Same one-remote-hook-per-event pattern as GridCellClicked, keyed by
            // GridCellDoubleClickedEvent.
            add
            {
                AddEventHandler(GridCellDoubleClickedEvent, value);
                if (!SubscribedEvents.Contains(GridCellDoubleClickedEvent))
                {
                    mVirtualGrid.GridCellDoubleClicked += GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Add(GridCellDoubleClickedEvent);
                }
            }

            // Unhooks the remote double-click event when the last local handler is removed.
            remove
            {
                RemoveEventHandler(GridCellDoubleClickedEvent, value);

                if (SubscribedEvents.Contains(GridCellDoubleClickedEvent) && Events[GridCellDoubleClickedEvent] == null)
                {
                    mVirtualGrid.GridCellDoubleClicked -= GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Remove(GridCellDoubleClickedEvent);
                }
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/events/GridCellSelectedEvent/add/member[@name="E:GridCellSelected"]/*' />
        [Description("Occurs when a cell in the grid is selected.")]
        public event RaltaRix.Adapters.Targets.GridTargetEventHandler GridCellSelected
        {
            // Same one-remote-hook-per-event pattern, keyed by GridCellSelectedEvent.
            add
            {
                AddEventHandler(GridCellSelectedEvent, value);
                if (!SubscribedEvents.Contains(GridCellSelectedEvent))
                {
                    mVirtualGrid.GridCellSelected += GridCellSelectedEventHandler;
                    SubscribedEvents.Add(GridCellSelectedEvent);
                }
            }

            // Unhooks the remote selection event when the last local handler is removed.
            remove
            {
                RemoveEventHandler(GridCellSelectedEvent, value);

                if (SubscribedEvents.Contains(GridCellSelectedEvent) && Events[GridCellSelectedEvent] == null)
                {
                    mVirtualGrid.GridCellSelected -= GridCellSelectedEventHandler;
                    SubscribedEvents.Remove(GridCellSelectedEvent);
                }
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/EventHandlerMembers/GridCellClickedEventHandler[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GridCellClickedEventHandler(System.Int32,System.Int32)"]/*' />
        protected virtual bool GridCellClickedEventHandler(int row, int column)
        {
            // Called through the proxy when the remote grid reports a click; wraps row and column
            // in GridEventArgs for local subscribers. The false return means no cancel is
            // requested.
            FireEvent(GridCellClickedEvent, new RaltaRix.Adapters.Targets.GridEventArgs(row, column));
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/EventHandlerMembers/GridCellDoubleClickedEventHandler[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GridCellDoubleClickedEventHandler(System.Int32,System.Int32)"]/*' />
        protected virtual bool GridCellDoubleClickedEventHandler(int row, int column)
        {
            // Remote double-click callback, relayed the same way as the click callback.
            FireEvent(GridCellDoubleClickedEvent, new RaltaRix.Adapters.Targets.GridEventArgs(row, column));
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/EventHandlerMembers/GridCellSelectedEventHandler[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.GridCellSelectedEventHandler(System.Int32,System.Int32)"]/*' />
        protected virtual bool GridCellSelectedEventHandler(int row, int column)
        {
            // Remote selection callback; returns false just as the other grid callbacks do.
            FireEvent(GridCellSelectedEvent, new RaltaRix.Adapters.Targets.GridEventArgs(row, column));
            return false;
        }
		
		/// <summary>
        /// Gets the name of the control that is assigned in its application.
        /// </summary>
        [Description("Gets the name of the control that is assigned in its application.")]
        [DisplayName("(NativeControlName)")]
        [ReadOnly(true)]
        public string NativeControlName
        {
            // The grid proxy is cast to IVirtualControl for the generic control calls, so it must
            // also implement that interface or the cast throws InvalidCastException.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return ((IVirtualControl)mVirtualGrid).GetName(ref mObjectId); }
        }

        /// <summary>
        /// Gets the ID of the control that is assigned in its application.
        /// </summary>
        [Description("Gets the ID of the control that is assigned in its application.")]
        [DisplayName("(ID)")]
        [ReadOnly(true)]
        public string ID
        {
            // Remote query through the same IVirtualControl cast; not cached.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return ((IVirtualControl)mVirtualGrid).GetId(ref mObjectId); }
        }

        /// <summary>
        /// Gets the virtual class name of the control.
        /// </summary>
        [Description("Gets the virtual class name of the control.")]
        [ReadOnly(true)]
        public string VirtualClassName
        {
            // Remote query; NativeTypeName below returns this value.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return ((IVirtualControl)mVirtualGrid).GetVirtualClassName(ref mObjectId); }
        }

        /// <summary>
        /// Gets the name of the target.
        /// </summary>
        [Browsable(true)]
        public override string Name
        {
            // The target's name is the name the control has in its own application, fetched
            // remotely on each read.
            get { return NativeControlName; }
        }

        /// <summary>
        /// Gets the native type name.
        /// </summary>
        public override string NativeTypeName
        {
            // Reports the remote virtual class name rather than a local .NET type name.
            get { return VirtualClassName; }
        }

        /// <summary>
        /// Gets the virutal object ID.
        /// </summary>
        public override string ObjectId
        {
            // Built from the Uri property on each read, so after Replace it reflects whatever that
            // property then returns.
            get { return Uri.ToString(); }
        }

        /// <summary>
        /// Attaches the target to the actual target application.
        /// </summary>
        /// <param name="control">The control to be attached.</param>
        public override void Attach(IControl control)
        {
            ((IVirtualControl)mVirtualGrid).Attach(ref mObjectId);
            // The remote control is attached first; if that call throws, base.Attach is never
            // reached and the target does not enter the attached state.
            base.Attach(control);
        }

        /// <summary>
        /// Detaches this target from the actual target application.
        /// </summary>
        public override void Detach()
        {
            // Detach never lets an exception escape: a failure is published to diagnostics and
            // swallowed.
            try
            {
                ((IVirtualControl)mVirtualGrid).Detach(ref mObjectId);

                // Skipped when the remote Detach throws, so the base detach happens only after the
                // remote side detached cleanly.
                base.Detach();
            }
            catch (Exception e)
            {
                // Logging replaces rethrowing, so callers cannot tell from the return whether
                // detach succeeded.
                Diagnostic.PublishException(e);
            }
        }

        /// <summary>
        /// Occus when the idle queue reaches processing time.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments of event.</param>
        protected void OnMatchRequest(object sender, EventArgs e)
        {
            // Handles an idle-time request to match this target against live controls while
            // holding SyncRoot.
            try
            {
                // at this level, we synchronize against all virtual operations
                lock (this.SyncRoot)
                {
                    // Matching is skipped for disposed, hidden or not-flagged targets; the finally
                    // block still runs in those cases.
                    if (IsDisposed == false && MatchOnIdle && Visible)
                    {
                        // Matching prefers the parent's child controls. If the parent is missing
                        // or detached, it uses the process's top-level controls; with neither
                        // attached, list stays null and nothing is matched.
                        ControlList list = null;
                        if (Parent != null && Parent.IsAttached)
                            list = Parent.Control.Controls;
                        else if (Process.IsAttached)
                            list = Process.Control.Controls;

                        // MatchingService decides whether a control in the list fits this target;
                        // any exception it throws propagates after the finally block runs.
                        if (list != null)
                            MatchingService.MatchTarget(this, list);
                    }
                }
            }
            finally
            {
                // The flag is cleared only once attached, so a target still unattached after this
                // request stays flagged and is tried again on the next idle request.
                if (IsAttached)
                {
                    // Clearing the flag prevents repeated matching of an attached target on later
                    // idle passes.
                    MatchOnIdle = false;
                }
            }

        }

        /// <summary>
        /// ConditionalAttribute removes calls to this method from builds without DEBUG defined; the
        /// arguments are not evaluated there either.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        protected void LogEvent(string eventName)
        {
        }

        /// <summary>
        /// Also DEBUG-only; calls disappear from other builds.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        protected void LogEvent(string eventName, object[] details)
        {
            // Empty when no control is attached; otherwise the name from Control.Site.
            string name = string.Empty;
            // Only Control is null-checked here; Site is dereferenced directly.
            if (Control != null)
                name = Control.Site.Name;

            // Stays empty for null or empty details, so no brackets are added in that case.
            string detailsText = string.Empty;
            // Builds a bracketed, comma-separated list from the details array.
            if (details != null && details.Length > 0)
            {
                // Trace for details {1, null, "x"}: " (" then " 1", then "," and " " for the null
                // entry, then "," and " x", and finally " )", giving " ( 1, , x )".
                detailsText = " (";
                // Every item after the first gets a comma, so there is no leading or trailing
                // comma.
                for (int index = 0; index < details.Length; ++index)
                {
                    // A comma goes before each item except the first.
                    if (index > 0)
                        detailsText += ",";
                    // Null entries print as empty text instead of throwing from ToString.
                    detailsText += " " + (details[index] == null ? string.Empty : details[index].ToString());
                }
                // Closes the list with a space before the bracket, matching the space placed
                // before each item.
                detailsText += " )";
            }

        }


        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/ClickEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.ClickEventHandler"]/*' />
        private bool ClickEventHandler()
        {
            // Raises the generic window click event for local subscribers; the false return
            // requests no cancel.
            FireEvent(Window.ClickEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/ClickingEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.ClickingEventHandler"]/*' />
        private bool ClickingEventHandler()
        {
            // Pre-action ("-ing") handlers give subscribers a CancelEventArgs; returning
            // args.Cancel reports whether any subscriber set it to true.
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(Window.ClickingEvent, args);
            return args.Cancel;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/RightClickEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.RightClickEventHandler"]/*' />
        private bool RightClickEventHandler()
        {
            // Relays a completed right click with empty arguments.
            FireEvent(Window.RightClickEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/RightClickingEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.RightClickingEventHandler"]/*' />
        private bool RightClickingEventHandler()
        {
            // Same cancellable pattern as ClickingEventHandler, for right clicks.
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(Window.RightClickingEvent, args);
            return args.Cancel;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/DoubleClickEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.DoubleClickEventHandler"]/*' />
        private bool DoubleClickEventHandler()
        {
            // Relays a completed double click with empty arguments.
            FireEvent(Window.DoubleClickEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/DoubleClickingEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.DoubleClickingEventHandler"]/*' />
        private bool DoubleClickingEventHandler()
        {
            // Cancellable double-click notice; the result is whatever Cancel holds after all
            // subscribers ran.
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(Window.DoubleClickingEvent, args);
            return args.Cancel;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/EnabledChangedEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.EnabledChangedEventHandler"]/*' />
        private bool EnabledChangedEventHandler()
        {
            // Relays an enabled-state change; carries no details, so subscribers must query state
            // themselves.
            FireEvent(Window.EnabledChangedEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/GotFocusEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.GotFocusEventHandler"]/*' />
        private bool GotFocusEventHandler()
        {
            // Relays focus gained.
            FireEvent(Window.GotFocusEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/LostFocusEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.LostFocusEventHandler"]/*' />
        private bool LostFocusEventHandler()
        {
            // Relays focus lost.
            FireEvent(Window.LostFocusEvent, EventArgs.Empty);
            return false;
        }


        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/TextChangedEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.TextChangedEventHandler"]/*' />
        private bool TextChangedEventHandler()
        {
            // Relays a text change without the new text.
            FireEvent(Window.TextChangedEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/VisibleChangedEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.VisibleChangedEventHandler"]/*' />
        private bool VisibleChangedEventHandler()
        {
            // Relays a visibility change.
            FireEvent(Window.VisibleChangedEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/HiddenEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.HiddenEventHandler"]/*' />
        private bool HiddenEventHandler()
        {
            // Relays the control being hidden.
            FireEvent(Window.HiddenEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/ShownEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.ShownEventHandler"]/*' />
        private bool ShownEventHandler()
        {
            // Relays the control being shown.
            FireEvent(Window.ShownEvent, EventArgs.Empty);
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/CutEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.CutEventHandler(System.String)"]/*' />
        private bool CutEventHandler(string text)
        {
            // Unlike the other window handlers, cut/copy/paste pass the affected text to
            // subscribers in CutCopyPasteEventArgs.
            FireEvent(Window.CutEvent, new CutCopyPasteEventArgs(text));
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/CopyEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.CopyEventHandler(System.String)"]/*' />
        private bool CopyEventHandler(string text)
        {
            // Passes the copied text to subscribers.
            FireEvent(Window.CopyEvent, new CutCopyPasteEventArgs(text));
            return false;
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/WindowTarget/EventHandlerMembers/PasteEventHandler[@name="M:RaltaRix.Adapters.Windows.IWindow.PasteEventHandler(System.String)"]/*' />
        private bool PasteEventHandler(string text)
        {
            // Passes the pasted text to subscribers.
            FireEvent(Window.PasteEvent, new CutCopyPasteEventArgs(text));
            return false;
        }

		/// <summary>
		/// Repoints the target at a new remote object: mUri and mObjectId are both reassigned so
		/// that later calls passing mObjectId address the new object.
		/// </summary>
		public virtual void Replace(Torrovio.Remoting.IpcUri newUri)
        {
            // The URI is set first because mObjectId is derived from it on the next line.
            mUri = newUri;
            // Derived the same way InitializeVirtual derives it, from the URI's ObjectId.
            mObjectId = new ObjectUri(newUri.ObjectId);
        }

		/// <summary>
        /// Gets a list of targets contained by this target.
        /// </summary>
        [Description("Gets a list of targets contained by this target.")]
        [ReadOnly(true)]
        public List<ITarget> Targets
        {
            // Exposes the backing list itself, so callers that add or remove items change this
            // target's list directly.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return mTargets; }
            // The setter replaces the whole list; a null assignment is stored as is.
            [System.Diagnostics.DebuggerStepThrough()]
            set { mTargets = value; }
        }

        /// <summary>
        /// Gets the parent target.
        /// </summary>
        public override ITarget ParentTarget
        {
            // Forwards to the base Parent, which OnMatchRequest also uses to choose the control
            // list.
            get { return Parent; }
        }

        /// <summary>
        /// Gets the list of events that are subscribed to.
        /// </summary>
        protected List<object> SubscribedEvents
        {
            get
            {
                // Event keys whose remote counterpart is currently hooked; the event accessors add
                // and remove keys so each remote event is hooked at most once.
                return mSubscribedEvents;
            }
        }

        /// <summary>
        /// Blocking calls on the UI thread could lock up the IPC channel, so virtual methods go through
        /// another object for synchronous virtual method calls / IPC callbacks.
        /// </summary>
        private IVirtualSynchronousGrid mVirtualVirtualSynchronousGrid;
        
        /// <summary>
        /// Stores the list of events that this target subscribed to.
        /// </summary>
        private readonly List<object> mSubscribedEvents = new List<object>();

        /// <summary>List of targets within this window.</summary>
        protected List<ITarget> mTargets = new List<ITarget>();

        #region Windows Events

        /// <summary>
        /// Identity-only keys into Events and SubscribedEvents; being static, every grid target
        /// uses the same key for a given event.
        /// </summary>
        protected static readonly object GridCellClickedEvent = new object();
        /// <summary>
        /// Key for the double-click event.
        /// </summary>
        protected static readonly object GridCellDoubleClickedEvent = new object();
        /// <summary>
        /// Key for the selection event.
        /// </summary>
        protected static readonly object GridCellSelectedEvent = new object();
 
        #endregion

        #region Object Member Functions

        /// <summary>
        /// Converts this target to a human readable string.
        /// </summary>
        /// <returns>Target Type and URI.</returns>
        public override string ToString()
        {
            // For example "SSDBGridTarget[" followed by mUri and "]"; GetType().Name gives the
            // subclass name when the class is derived.
            return String.Format("{0}[{1}]", GetType().Name, mUri);
        }

        #endregion

		#region Synchronous IVirtual... 
        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/ClickCellMembers/ClickCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.ClickCell(System.Int32,System.Int32)"]/*' />
        public void ClickCell(int row, int column, int timeout)
        {
            // Blocking variant. A named event with a fresh GUID name is created and the name is
            // sent to the remote side, which is expected to signal it. The wait result is not
            // checked, so the method returns either when the event is signalled or after timeout
            // milliseconds.
            EventWaitHandle ewh;
            // A new GUID per call keeps concurrent calls from sharing an event.
            string eventName = Guid.NewGuid().ToString();
            // GetEventWaitHandle returns false when an event with that name already existed, and
            // this call then throws instead of waiting.
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous ClickCell.");
            // The try begins only after creation succeeds; the finally then always closes the
            // handle, even if the remote call throws.
            try
            {
                // Goes through the synchronous proxy, not mVirtualGrid, passing the event name for
                // the remote side to signal.
                mVirtualVirtualSynchronousGrid.ClickCell(ref mObjectId, row, column, eventName); 
                // A timeout of Timeout.Infinite (-1) waits indefinitely; 0 returns at once after
                // the remote call.
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Closing releases this process's handle to the named event once the wait ends.
                ewh.Close();
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/DoubleClickCellMembers/DoubleClickCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.DoubleClickCell(System.Int32,System.Int32)"]/*' />
        public void DoubleClickCell(int row, int column, int timeout)
        {
            // Same named-event wait pattern as the blocking ClickCell.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous DoubleClickCell.");
            try
            {
                // Remote double click, with the event name to signal when finished.
                mVirtualVirtualSynchronousGrid.DoubleClickCell(ref mObjectId, row, column, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/EnsureVisibleMembers/EnsureVisible[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.EnsureVisible(System.Int32,System.Int32)"]/*' />
        public void EnsureVisible(int row, int column, int timeout)
        {
            // Same blocking pattern, used to wait until the cell has been scrolled into view or
            // the timeout ends.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous EnsureVisible.");
            try
            {
                // Sent through the synchronous proxy along with the event name.
                mVirtualVirtualSynchronousGrid.EnsureVisible(ref mObjectId, row, column, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }
		
		/// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectCellMembers/SelectCell[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectCell(System.Int32,System.Int32)"]/*' />
        public void SelectCell(int row, int column, int timeout)
        {
            // Same blocking pattern for SelectCell.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous SelectCell.");
            try
            {
                // The remote side is expected to signal eventName once the selection is done.
                mVirtualVirtualSynchronousGrid.SelectCell(ref mObjectId, row, column, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectColumnMembers/SelectColumn[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectColumn(System.Int32,System.Boolean)"]/*' />
        public void SelectColumn(int column, bool value, int timeout)
        {
            // Same blocking pattern for SelectColumn.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous SelectColumn.");
            try
            {
                // Column index, flag and event name are passed to the synchronous proxy.
                mVirtualVirtualSynchronousGrid.SelectColumn(ref mObjectId, column, value, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SelectRowMembers/SelectRow[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SelectRow(System.Int32,System.Boolean)"]/*' />
        public void SelectRow(int row, bool value, int timeout)
        {
            // Same blocking pattern for SelectRow.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous SelectRow.");
            try
            {
                // Row index, flag and event name are passed to the synchronous proxy.
                mVirtualVirtualSynchronousGrid.SelectRow(ref mObjectId, row, value, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }

        /// <include file='IntrinsicUI.xml' path='UI/Intrinsic/GridTarget/SetCellValueMembers/SetCellValue[@name="M:RaltaRix.Adapters.Targets.IGridTargetBase.SetCellValue(System.Int32,System.Int32,System.String)"]/*' />
        public void SetCellValue(int row, int column, string value, int timeout)
        {
            // Same blocking pattern for SetCellValue.
            EventWaitHandle ewh;
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out ewh))
                throw new BaseApplicationException("Unable to create event for synchronous SetCellValue.");
            try
            {
                // The value travels with the event name; the return gives no sign of whether the
                // write happened in time.
                mVirtualVirtualSynchronousGrid.SetCellValue(ref mObjectId, row, column, value, eventName); 
                ewh.WaitOne(timeout, false);
            }
            finally
            {
                // Released on every path after creation.
                ewh.Close();
            }
        }

        /// <summary>
        /// Creates a non-signalled, manual-reset named event whose access rule lets the world SID
        /// modify it, so another process can open and signal it by name.
        /// </summary>
        private static bool GetEventWaitHandle(string eventName, out EventWaitHandle handle)
        {
            bool outcome; // true when the named event was newly created
            // The security object starts empty; the one rule added below grants Modify to the
            // world SID.
            EventWaitHandleSecurity ewhs = new EventWaitHandleSecurity();
            ewhs.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
            handle = EventWaitHandleAcl.Create(false, EventResetMode.ManualReset, eventName, out outcome, ewhs); // create a named event that everyone may signal
            // Outcome is false when the name was already in use; callers treat that as failure and
            // throw.
            return outcome;
        }
        #endregion
    }

}
#endregion
