/*
 * A WinForms user control for exploring a virtual control: its object tree, its methods and its
 * events. SetObject attaches a VirtualControl or VirtualControlContainer, shows it in the property
 * grid and hooks DynamicEventFired. Selecting a grid node fills the method and event lists, and
 * selecting a method decides whether the test panel or an info label is shown. Checking an event
 * in the event list creates a remote subscription, recorded in a locked list so it can be undone
 * when the object or node changes. Fired events are marshalled to the UI thread and inserted at
 * the top of a log list, and the selected log entry drives a second grid that shows its event
 * args.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.ExpressTranslators.Design;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Windows;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;


namespace RaltaRix.ExpressTranslators.Design
{
    public class NativeControlExplorer : UserControl
    {
        /// <summary>
        /// Messages that CanTest writes into lblMethodInfo when the test panel is hidden.
        /// </summary>
        private const String METHOD_COMPLEX_MSG = "Method contains complex types and cannot be tested.";
        private const String METHOD_NONE_SELECTED = "No method selected";
        private const String METHOD_OBJECT_NULL_MSG = "Selected object is null";

        /// <summary>
        /// Only grid-node and method-selection handlers are attached here; the event-list check,
        /// log selection and Clear menu handlers are attached in InitializeComponent.
        /// </summary>
        public NativeControlExplorer()
        {
            this.InitializeComponent();

            this.propertyGrid.SelectedNodeChanged += this.PropertyGridSelectedNodeChanged;
            this.mlMethods.SelectionChanged += this.mlMethods_SelectionChanged;
        }

        /// <summary>
        /// Remote subscriptions are dropped before mVirtualControl is nulled, because
        /// UnsubscribeFromEvent returns without doing anything once there is no control.
        /// </summary>
        public void ClearObject()
        {
            this.UnsubscribeFromEvents();

            this.mVirtualControl = null;
            this.propertyGrid.ClearObject();
            this.mlMethods.Nodes.Clear();
            this.mlEvents.Nodes.Clear();
            this.ClearEvents();
        }

        /// <summary>
        /// A null argument is treated as a request to clear everything.
        /// </summary>
        public void SetObject(VirtualControl virtualControl)
        {
            if (virtualControl == null)
            {
                this.ClearObject();
                return;
            }

            this.ClearEvents();

            // testMethodControl is initialized only once, so it keeps the Site of the first
            // control ever set; later calls reach the current control through the
            // GetVirtualControl callback instead.
            if (!this.mInitialized)
            {
                this.testMethodControl.Initialize(
                    virtualControl.Adapter.Site,
                    this.GetVirtualControl,
                    this.InvokeTestMethod);

                this.mInitialized = true;
            }

            // This must run while mVirtualControl still refers to the old control, since each
            // subscription is removed by calling the control that created it.
            this.UnsubscribeFromEvents();
            if (this.mVirtualControl != null)
            {
                this.mVirtualControl.DynamicEventFired -= this.OnControlEventFired;
            }

            this.mVirtualControl = virtualControl;

            this.propertyGrid.SetObject(virtualControl.Name, virtualControl);

            // This will allow all of the properties to be queried from the client
            virtualControl.SubscribeToUicEvents();

            // Subscribe to events
            this.mVirtualControl.DynamicEventFired += this.OnControlEventFired;
        }

        /// <summary>
        /// Same steps as the VirtualControl overload, except SubscribeToUicEvents is not called for
        /// a container.
        /// </summary>
        public void SetObject(VirtualControlContainer virtualControl)
        {
            if (virtualControl == null)
            {
                this.ClearObject();
                return;
            }

            this.ClearEvents();

            if (!this.mInitialized)
            {
                this.testMethodControl.Initialize(
                    virtualControl.Adapter.Site,
                    this.GetVirtualControl,
                    this.InvokeTestMethod);

                this.mInitialized = true;
            }

            this.UnsubscribeFromEvents();
            if (this.mVirtualControl != null)
            {
                this.mVirtualControl.DynamicEventFired -= this.OnControlEventFired;
            }

            this.mVirtualControl = virtualControl;

            this.propertyGrid.SetObject(virtualControl.Name, virtualControl);

            // Subscribe to events
            this.mVirtualControl.DynamicEventFired += this.OnControlEventFired;
        }

        /// <summary>
        /// Returns seven of this control's own child lists, grids and labels; the capacity of 10 is
        /// only an initial size.
        /// </summary>
        public IList<Control> GetExcludedControls()
        {
            IList<Control> excludedControls = new List<Control>(10);

            excludedControls.Add(this.mlMethods);
            excludedControls.Add(this.mlEvents);
            excludedControls.Add(this.propertyGrid);
            excludedControls.Add(this.pgEventArgs);
            excludedControls.Add(this.lbEvents);
            excludedControls.Add(this.lblMethodInfo);
            excludedControls.Add(this.lblNoEventSelected);

            return excludedControls;
        }

        /// <summary>
        /// Handed to testMethodControl as a callback so it always reads the current target rather
        /// than the one present at initialization.
        /// </summary>
        private IExpressVirtualControl GetVirtualControl()
        {
            return this.mVirtualControl;
        }

        private void mlMethods_SelectionChanged(object sender, EventArgs e)
        {
            this.RefreshMethodTester();
        }

        /// <summary>
        /// A new node makes the existing subscriptions and log entries stale, so both are cleared
        /// before the lists are refilled; a null node empties both member lists.
        /// </summary>
        private void PropertyGridSelectedNodeChanged(object sender, TranslatorObjectNodeEventArgs e)
        {
            this.UnsubscribeFromEvents();
            this.ClearEvents();

            if (e.Node != null)
            {
                this.mlMethods.SetMembers(e.Node.Methods);
                this.mlEvents.SetMembers(e.Node.Events);
            }
            else
            {
                this.mlMethods.SetMembers(null);
                this.mlEvents.SetMembers(null);
            }

            this.RefreshMethodTester();
        }

        /// <summary>
        /// CanTest also sets lblMethodInfo's text, and the label and the test control are always
        /// shown one at a time.
        /// </summary>
        private void RefreshMethodTester()
        {
            this.testMethodControl.CanTest = this.CanTest(this.mlMethods.SelectedPrototype as MethodPrototypeSlim);
            this.testMethodControl.Visible = this.testMethodControl.CanTest;
            this.lblMethodInfo.Visible = !this.testMethodControl.Visible;

            if (this.testMethodControl.CanTest)
            {
                this.testMethodControl.MemberPrototype = this.mlMethods.SelectedPrototype;
            }
            else
            {
                this.testMethodControl.MemberPrototype = null;
            }
        }

        /// <summary>
        /// Checks run in order: no prototype, then a selected node that exists but holds a null
        /// object, then the parameters. A method with no parameters, or only simple ones such as
        /// (int, string), passes. A single non-simple parameter fails with the complex-types
        /// message, which is set before the loop for that reason. A null SelectedNode does not fail
        /// the second check.
        /// </summary>
        private bool CanTest(MethodPrototypeSlim prototype)
        {
            // first check if the Prototype is null, stop here if it is
            if (prototype == null)
            {
                this.lblMethodInfo.Text = NativeControlExplorer.METHOD_NONE_SELECTED;
                return false;
            }

            // now check if the selected object is null
            if (this.propertyGrid.SelectedNode != null && this.propertyGrid.SelectedNode.IsNull)
            {
                this.lblMethodInfo.Text = NativeControlExplorer.METHOD_OBJECT_NULL_MSG;
                return false;
            }

            // Set the default in case method is not testable
            this.lblMethodInfo.Text = NativeControlExplorer.METHOD_COMPLEX_MSG;

            // if any param is not simple, then cannot test
            foreach (ParamPrototypeSlim pp in prototype.Parameters)
            {
                if (!pp.IsSimple)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the method chosen in testMethodControl against the grid's selected node. A
        /// reference node is invoked remotely through its RemoteHandle. A value node has its method
        /// found by reflection on the resolved type and invoked locally on the node's Value.
        /// </summary>
        private object InvokeTestMethod(MethodPrototypeSlim methodPrototype, Object[] parameters)
        {
            if (methodPrototype == null)
            {
                throw new ArgumentNullException("methodPrototype");
            }

            if (this.mVirtualControl == null)
            {
                throw new ApplicationException("VirtualControl is null");
            }

            // Invoke blocks and returns the marshalled call's result, so the checks above run on
            // the caller's thread and everything below runs on the grid's UI thread.
            if (this.propertyGrid.InvokeRequired)
            {
                return this.propertyGrid.Invoke(new InvokeTestMethodDelegate(this.InvokeTestMethod), new object[] { methodPrototype, parameters });
            }

            if (this.propertyGrid.SelectedNode == null)
            {
                throw new ApplicationException("No object is selected in the property grid.");
            }

            object result;

            if (this.propertyGrid.SelectedNode.IsReference)
            {
                if (this.propertyGrid.SelectedNode.Value == null)
                {
                    throw new ApplicationException("Selected Reference type is null");
                }

                // Each argument is converted to an ObjectInfo, and the first one that turns out to
                // be a reference aborts the test before anything is sent.
                List<ObjectInfo> methodParameters = new List<ObjectInfo>();
                foreach (object param in parameters)
                {
                    ObjectInfo objInfo = ObjectInfoHelper.CreateObjectInfo(param);

                    if (objInfo.IsReference)
                    {
                        throw new ApplicationException("Testing methods with complex parameter types is not supported.  Type: " + objInfo.TypeName);
                    }

                    methodParameters.Add(objInfo);
                }

                ReturnInfo retVal = this.mVirtualControl.InvokeMethod(this.propertyGrid.SelectedNode.RemoteHandle, methodPrototype.Name, methodParameters);

                // The return is validated before its ObjectInfo is read; reference results are
                // handed back as the ObjectInfo itself, and only non-reference ones are converted
                // to real objects.
                ReturnInfo.Validate(retVal);

                if (retVal.ObjectInfo.IsReference)
                {
                    result = retVal.ObjectInfo;
                }
                else
                {
                    result = ObjectInfoHelper.ConvertToActualObject(retVal.ObjectInfo);
                }
            }
            else
            {
                if (this.propertyGrid.SelectedNode.Value == null)
                {
                    throw new ApplicationException("Selected Value type is null");
                }

                // Type.GetType resolves assembly-qualified names or types in the calling assembly
                // and mscorlib; other names fall back to BuiltinTypeHelper, and an exception is
                // thrown if neither resolves.
                Type type = Type.GetType(this.propertyGrid.SelectedNode.TypeName);
                if (type == null)
                {
                    type = BuiltinTypeHelper.GetBuiltinType(this.propertyGrid.SelectedNode.TypeName);
                }

                if (type == null)
                {
                    throw new ApplicationException("Unable to resolve Type: " + this.propertyGrid.SelectedNode.TypeName);
                }

                // GetMatchingMember picks the member matching the prototype on the resolved type;
                // anything that is not a MethodInfo is treated as not found.
                MethodInfo methodInfo = methodPrototype.GetMatchingMember(type) as MethodInfo;
                if (methodInfo == null)
                {
                    throw new ApplicationException(string.Format("Unable to find method on Type: '{0}' that matches - '{1}'", type.FullName, methodPrototype.Name + methodPrototype.GetDescription()));
                }

                result = methodInfo.Invoke(this.propertyGrid.SelectedNode.Value, parameters);
            }

            return result;
        }

        /// <summary>
        /// DynamicEventFired can arrive on a non-UI thread, so logging goes through LogEvent's
        /// thread check.
        /// </summary>
        private void OnControlEventFired(object sender, ExpressEventArgs e)
        {
            this.LogEvent(e);
        }

        private delegate void LogEventDelegate(ExpressEventArgs e);
        /// <summary>
        /// Re-invokes itself on the list box's thread when needed; inserting at index 0 keeps the
        /// newest event at the top.
        /// </summary>
        private void LogEvent(ExpressEventArgs e)
        {
            if (this.lbEvents.InvokeRequired)
            {
                this.lbEvents.Invoke(new LogEventDelegate(this.LogEvent), new object[] { e });
                return;
            }

            this.lbEvents.Items.Insert(0, new EventInstanceInfo(e.EventName, e.ObjectInfo));
        }

        /// <summary>
        /// Unsubscribes from all subscribed events
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // Iterates backwards because each successful UnsubscribeFromEvent removes its entry
            // from this list. The nested lock in that method is taken by the same thread, which
            // Monitor allows. Entries whose unsubscribe fails stay in the list.
            lock (this.mEventSubscriptions)
            {
                for (int i = this.mEventSubscriptions.Count - 1; i >= 0; i--)
                {
                    this.UnsubscribeFromEvent(this.mEventSubscriptions[i]);
                }
            }
        }

        /// <summary>
        /// Subscribes to a particular event using the current Virtual Control.
        /// </summary>
        /// <param name="remoteHandle">The RemoteHandle whose event will be subscribed to.</param>
        /// <param name="eventName">The name of the event that will be subscribed to.</param>
        /// <param name="subscription">On success, the EventSubscription</param>
        /// <returns>True if the subscription completed successfully, false otherwise.</returns>
        private bool SubscribeToEvent(UInt64 remoteHandle, String eventName, out EventSubscription subscription)
        {
            if (String.IsNullOrEmpty(eventName))
            {
                throw new ArgumentNullException("eventName");
            }

            if (this.mVirtualControl == null)
            {
                throw new ApplicationException("VirtualControl cannot be null");
            }

            // Built before the remote call so the out parameter is assigned on every path; the
            // entry is added to the list only after the remote subscribe returns without throwing.
            subscription = new EventSubscription { RemoteHandle = remoteHandle, EventName = eventName };

            try
            {
                this.mVirtualControl.SubscribeToEvent(remoteHandle, eventName);

                lock (this.mEventSubscriptions)
                {
                    this.mEventSubscriptions.Add(subscription);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and published rather than rethrown, and the method then
                // returns false.
                ex = ex.GetRealException();

                string message = nameof(NativeControlExplorer) + "." + nameof(SubscribeToEvent)
                    + String.Format("() - Error subscribing to event.  RemoteHandle: {0}, EventName: {1}", remoteHandle, eventName);
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, message);
                Diagnostic.PublishException(ex);
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes from an existing subscription
        /// </summary>
        /// <param name="subscription">The EventSubscription defining the current subscription.</param>
        private void UnsubscribeFromEvent(EventSubscription subscription)
        {
            // With no control there is nothing to call, and the entry stays in the list.
            if (this.mVirtualControl == null)
            {
                return;
            }

            try
            {
                this.mVirtualControl.UnsubscribeFromEvent(subscription.RemoteHandle, subscription.EventName);

                lock (this.mEventSubscriptions)
                {
                    // Remove uses the struct's field-by-field equality, so a copy taken from a
                    // node's Tag removes the matching entry; only the first of any duplicates is
                    // removed.
                    this.mEventSubscriptions.Remove(subscription);
                }
            }
            catch (Exception ex)
            {
                ex = ex.GetRealException();

                string message = nameof(NativeControlExplorer) + "." + nameof(UnsubscribeFromEvent)
                    + String.Format("() - Error unsubscribing from event.  RemoteHandle: {0}, EventName: {1}",
                        subscription.RemoteHandle, subscription.EventName);
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, message);
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// A subscription is identified by handle plus event name; it is kept boxed in a tree
        /// node's Tag and by value in mEventSubscriptions.
        /// </summary>
        private struct EventSubscription
        {
            public String EventName { get; set; }
            public UInt64 RemoteHandle { get; set; }
        }

        /// <summary>
        /// One row of the event log; TimeStamp is taken when the entry is created on the UI thread,
        /// not when the event fired remotely.
        /// </summary>
        private class EventInstanceInfo
        {
            public EventInstanceInfo(String name, ObjectInfo argObjectInfo)
            {
                this.Name = name;
                this.ArgObjectInfo = argObjectInfo;
                this.TimeStamp = DateTime.Now;
            }

            public String Name { get; private set; }
            public ObjectInfo ArgObjectInfo { get; private set; }
            public DateTime TimeStamp { get; private set; }

            public override string ToString()
            {
                // "hh" is a 12-hour clock with no AM/PM marker, so an event at 14:05:09.123 shows
                // as "02:05:09.123 - Click".
                string ts = this.TimeStamp.ToString("hh:mm:ss.fff");
                return ts + " - " + this.Name;
            }
        }

        private delegate Object InvokeTestMethodDelegate(MethodPrototypeSlim methodPrototype, Object[] parameters);

        /// <summary>
        /// Checking a node subscribes to that event on the currently selected grid node, and Tag is
        /// set only on success. Unchecking unsubscribes only when a Tag was stored, using that
        /// stored handle and name.
        /// </summary>
        private void mlEvents_AfterCheck(object sender, TreeViewEventArgs e)
            {
            if (this.propertyGrid.SelectedNode == null)
            {
                return;
            }

            MemberList.MemberNode memberNode = e.Node as MemberList.MemberNode;

            if (memberNode == null)
            {
               return;
            }

            if (memberNode.Checked)
            {
                // We're subscribing to an event
                EventSubscription subscription;
                if (this.SubscribeToEvent(this.propertyGrid.SelectedNode.RemoteHandle, memberNode.Prototype.Name, out subscription))
                {
                    // Store the EventSubscription in the Tag property
                    memberNode.Tag = subscription;
                }
            }
            else if (memberNode.Tag != null)
            {
                // We're unsubscibing from an event
                this.UnsubscribeFromEvent((EventSubscription)memberNode.Tag);
            }
        }

        private void miClearEvents_Click(object sender, EventArgs e)
        {
            this.ClearEvents();
        }

        /// <summary>
        /// Clearing the log removes the selection, so UpdateEventControls then shows the "no event"
        /// panel.
        /// </summary>
        private void ClearEvents()
        {
            this.lbEvents.Items.Clear();
            this.UpdateEventControls();
        }

        /// <summary>
        /// Both panels fill the same area, and BringToFront decides which one is visible.
        /// pgEventArgs needs the concrete control type, so an mVirtualControl of neither type
        /// leaves the grid as it was.
        /// </summary>
        private void UpdateEventControls()
        {
            // First check the SelectedItem
            EventInstanceInfo selectedEventInstance = this.lbEvents.SelectedItem as EventInstanceInfo;
            if (selectedEventInstance == null)
            {
                this.pgEventArgs.ClearObject();
                this.pnlNoEventArgSelected.BringToFront();
                return;
            }

            if (this.mVirtualControl is VirtualControl)
            {
                this.pgEventArgs.SetObject("EventArgs", this.mVirtualControl as VirtualControl, selectedEventInstance.ArgObjectInfo);
            }
            else if (this.mVirtualControl is VirtualControlContainer)
            {
                this.pgEventArgs.SetObject("EventArgs", this.mVirtualControl as VirtualControlContainer, selectedEventInstance.ArgObjectInfo);
            }

            this.pnlEventArgProperties.BringToFront();
        }

        private void lbEvents_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateEventControls();
        }

        /// <summary>
        /// Disposes the designer components container, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the event-list, log-selection and Clear menu handlers are attached here
        /// rather than in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.propertyGrid = new RaltaRix.ExpressTranslators.Design.TranslatorObjectPropertyGrid();
            this.tcMembers = new System.Windows.Forms.TabControl();
            this.tpMethods = new System.Windows.Forms.TabPage();
            this.scMethods = new System.Windows.Forms.SplitContainer();
            this.mlMethods = new RaltaRix.ExpressTranslators.Design.MemberList();
            this.lblMethodInfo = new System.Windows.Forms.Label();
            this.testMethodControl = new RaltaRix.ExpressTranslators.Design.TestMemberControl();
            this.tpEvents = new System.Windows.Forms.TabPage();
            this.scEvents = new System.Windows.Forms.SplitContainer();
            this.mlEvents = new RaltaRix.ExpressTranslators.Design.MemberList();
            this.scEventDetails = new System.Windows.Forms.SplitContainer();
            this.lbEvents = new System.Windows.Forms.ListBox();
            this.menuEvents = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miClear = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlNoEventArgSelected = new System.Windows.Forms.Panel();
            this.lblNoEventSelected = new System.Windows.Forms.Label();
            this.pnlEventArgProperties = new System.Windows.Forms.Panel();
            this.pgEventArgs = new RaltaRix.ExpressTranslators.Design.TranslatorObjectPropertyGrid();
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).BeginInit();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            this.tcMembers.SuspendLayout();
            this.tpMethods.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scMethods)).BeginInit();
            this.scMethods.Panel1.SuspendLayout();
            this.scMethods.Panel2.SuspendLayout();
            this.scMethods.SuspendLayout();
            this.tpEvents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scEvents)).BeginInit();
            this.scEvents.Panel1.SuspendLayout();
            this.scEvents.Panel2.SuspendLayout();
            this.scEvents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scEventDetails)).BeginInit();
            this.scEventDetails.Panel1.SuspendLayout();
            this.scEventDetails.Panel2.SuspendLayout();
            this.scEventDetails.SuspendLayout();
            this.menuEvents.SuspendLayout();
            this.pnlNoEventArgSelected.SuspendLayout();
            this.pnlEventArgProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // scMain
            // 
            this.scMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMain.Location = new System.Drawing.Point(0, 0);
            this.scMain.Name = "scMain";
            this.scMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.Controls.Add(this.propertyGrid);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.Controls.Add(this.tcMembers);
            this.scMain.Size = new System.Drawing.Size(997, 528);
            this.scMain.SplitterDistance = 346;
            this.scMain.TabIndex = 2;
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.ShowDetails = true;
            this.propertyGrid.Size = new System.Drawing.Size(997, 346);
            this.propertyGrid.TabIndex = 0;
            // 
            // tcMembers
            // 
            this.tcMembers.Controls.Add(this.tpMethods);
            this.tcMembers.Controls.Add(this.tpEvents);
            this.tcMembers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMembers.Location = new System.Drawing.Point(0, 0);
            this.tcMembers.Margin = new System.Windows.Forms.Padding(0);
            this.tcMembers.Name = "tcMembers";
            this.tcMembers.SelectedIndex = 0;
            this.tcMembers.Size = new System.Drawing.Size(997, 178);
            this.tcMembers.TabIndex = 0;
            // 
            // tpMethods
            // 
            this.tpMethods.Controls.Add(this.scMethods);
            this.tpMethods.Location = new System.Drawing.Point(4, 22);
            this.tpMethods.Margin = new System.Windows.Forms.Padding(0);
            this.tpMethods.Name = "tpMethods";
            this.tpMethods.Size = new System.Drawing.Size(989, 152);
            this.tpMethods.TabIndex = 0;
            this.tpMethods.Text = "Methods";
            this.tpMethods.UseVisualStyleBackColor = true;
            // 
            // scMethods
            // 
            this.scMethods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMethods.Location = new System.Drawing.Point(0, 0);
            this.scMethods.Margin = new System.Windows.Forms.Padding(0);
            this.scMethods.Name = "scMethods";
            // 
            // scMethods.Panel1
            // 
            this.scMethods.Panel1.Controls.Add(this.mlMethods);
            // 
            // scMethods.Panel2
            // 
            this.scMethods.Panel2.AutoScroll = true;
            this.scMethods.Panel2.Controls.Add(this.lblMethodInfo);
            this.scMethods.Panel2.Controls.Add(this.testMethodControl);
            this.scMethods.Size = new System.Drawing.Size(989, 152);
            this.scMethods.SplitterDistance = 267;
            this.scMethods.SplitterWidth = 2;
            this.scMethods.TabIndex = 0;
            // 
            // mlMethods
            // 
            this.mlMethods.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mlMethods.DetailTextColor = System.Drawing.Color.Empty;
            this.mlMethods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mlMethods.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.mlMethods.HideSelection = false;
            this.mlMethods.Indent = 0;
            this.mlMethods.Location = new System.Drawing.Point(0, 0);
            this.mlMethods.Name = "mlMethods";
            this.mlMethods.ShowLines = false;
            this.mlMethods.ShowNodeToolTips = true;
            this.mlMethods.ShowPlusMinus = false;
            this.mlMethods.ShowRootLines = false;
            this.mlMethods.Size = new System.Drawing.Size(267, 152);
            this.mlMethods.Sorted = true;
            this.mlMethods.TabIndex = 0;
            // 
            // lblMethodInfo
            // 
            this.lblMethodInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMethodInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMethodInfo.Location = new System.Drawing.Point(0, 0);
            this.lblMethodInfo.Margin = new System.Windows.Forms.Padding(0);
            this.lblMethodInfo.Name = "lblMethodInfo";
            this.lblMethodInfo.Size = new System.Drawing.Size(720, 152);
            this.lblMethodInfo.TabIndex = 1;
            this.lblMethodInfo.Text = METHOD_COMPLEX_MSG;
            this.lblMethodInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // testMethodControl
            // 
            this.testMethodControl.CanTest = false;
            this.testMethodControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.testMethodControl.Location = new System.Drawing.Point(0, 0);
            this.testMethodControl.MemberPrototype = null;
            this.testMethodControl.Name = "testMethodControl";
            this.testMethodControl.Size = new System.Drawing.Size(720, 152);
            this.testMethodControl.TabIndex = 0;
            this.testMethodControl.Visible = false;
            // 
            // tpEvents
            // 
            this.tpEvents.Controls.Add(this.scEvents);
            this.tpEvents.Location = new System.Drawing.Point(4, 22);
            this.tpEvents.Margin = new System.Windows.Forms.Padding(0);
            this.tpEvents.Name = "tpEvents";
            this.tpEvents.Size = new System.Drawing.Size(989, 152);
            this.tpEvents.TabIndex = 1;
            this.tpEvents.Text = "Events";
            this.tpEvents.UseVisualStyleBackColor = true;
            // 
            // scEvents
            // 
            this.scEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scEvents.Location = new System.Drawing.Point(0, 0);
            this.scEvents.Margin = new System.Windows.Forms.Padding(0);
            this.scEvents.Name = "scEvents";
            // 
            // scEvents.Panel1
            // 
            this.scEvents.Panel1.Controls.Add(this.mlEvents);
            // 
            // scEvents.Panel2
            // 
            this.scEvents.Panel2.Controls.Add(this.scEventDetails);
            this.scEvents.Size = new System.Drawing.Size(989, 152);
            this.scEvents.SplitterDistance = 328;
            this.scEvents.SplitterWidth = 2;
            this.scEvents.TabIndex = 0;
            // 
            // mlEvents
            // 
            this.mlEvents.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mlEvents.CheckBoxes = true;
            this.mlEvents.DetailTextColor = System.Drawing.Color.Empty;
            this.mlEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mlEvents.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.mlEvents.HideSelection = false;
            this.mlEvents.Indent = 0;
            this.mlEvents.Location = new System.Drawing.Point(0, 0);
            this.mlEvents.Name = "mlEvents";
            this.mlEvents.ShowLines = false;
            this.mlEvents.ShowNodeToolTips = true;
            this.mlEvents.ShowPlusMinus = false;
            this.mlEvents.ShowRootLines = false;
            this.mlEvents.Size = new System.Drawing.Size(328, 152);
            this.mlEvents.Sorted = true;
            this.mlEvents.TabIndex = 1;
            this.mlEvents.AfterCheck += this.mlEvents_AfterCheck;
            // 
            // scEventDetails
            // 
            this.scEventDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scEventDetails.Location = new System.Drawing.Point(0, 0);
            this.scEventDetails.Margin = new System.Windows.Forms.Padding(0);
            this.scEventDetails.Name = "scEventDetails";
            // 
            // scEventDetails.Panel1
            // 
            this.scEventDetails.Panel1.Controls.Add(this.lbEvents);
            // 
            // scEventDetails.Panel2
            // 
            this.scEventDetails.Panel2.Controls.Add(this.pnlNoEventArgSelected);
            this.scEventDetails.Panel2.Controls.Add(this.pnlEventArgProperties);
            this.scEventDetails.Size = new System.Drawing.Size(659, 152);
            this.scEventDetails.SplitterDistance = 302;
            this.scEventDetails.SplitterWidth = 2;
            this.scEventDetails.TabIndex = 0;
            // 
            // lbEvents
            // 
            this.lbEvents.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lbEvents.ContextMenuStrip = this.menuEvents;
            this.lbEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbEvents.FormattingEnabled = true;
            this.lbEvents.IntegralHeight = false;
            this.lbEvents.Location = new System.Drawing.Point(0, 0);
            this.lbEvents.Margin = new System.Windows.Forms.Padding(0);
            this.lbEvents.Name = "lbEvents";
            this.lbEvents.Size = new System.Drawing.Size(302, 152);
            this.lbEvents.TabIndex = 0;
            this.lbEvents.SelectedIndexChanged += this.lbEvents_SelectedIndexChanged;
            // 
            // menuEvents
            // 
            this.menuEvents.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.menuEvents.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miClear});
            this.menuEvents.Name = "contextMenuStrip1";
            this.menuEvents.Size = new System.Drawing.Size(110, 28);
            // 
            // miClear
            // 
            this.miClear.Name = "miClear";
            this.miClear.Size = new System.Drawing.Size(109, 24);
            this.miClear.Text = "Clear";
            this.miClear.Click += this.miClearEvents_Click;
            // 
            // pnlNoEventArgSelected
            // 
            this.pnlNoEventArgSelected.Controls.Add(this.lblNoEventSelected);
            this.pnlNoEventArgSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlNoEventArgSelected.Location = new System.Drawing.Point(0, 0);
            this.pnlNoEventArgSelected.Margin = new System.Windows.Forms.Padding(0);
            this.pnlNoEventArgSelected.Name = "pnlNoEventArgSelected";
            this.pnlNoEventArgSelected.Size = new System.Drawing.Size(355, 152);
            this.pnlNoEventArgSelected.TabIndex = 1;
            // 
            // lblNoEventSelected
            // 
            this.lblNoEventSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoEventSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoEventSelected.Location = new System.Drawing.Point(0, 0);
            this.lblNoEventSelected.Margin = new System.Windows.Forms.Padding(0);
            this.lblNoEventSelected.Name = "lblNoEventSelected";
            this.lblNoEventSelected.Size = new System.Drawing.Size(355, 152);
            this.lblNoEventSelected.TabIndex = 2;
            this.lblNoEventSelected.Text = "No Event Selected";
            this.lblNoEventSelected.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlEventArgProperties
            // 
            this.pnlEventArgProperties.Controls.Add(this.pgEventArgs);
            this.pnlEventArgProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlEventArgProperties.Location = new System.Drawing.Point(0, 0);
            this.pnlEventArgProperties.Name = "pnlEventArgProperties";
            this.pnlEventArgProperties.Size = new System.Drawing.Size(355, 152);
            this.pnlEventArgProperties.TabIndex = 0;
            // 
            // pgEventArgs
            // 
            this.pgEventArgs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgEventArgs.Location = new System.Drawing.Point(0, 0);
            this.pgEventArgs.Name = "pgEventArgs";
            this.pgEventArgs.ShowDetails = false;
            this.pgEventArgs.Size = new System.Drawing.Size(355, 152);
            this.pgEventArgs.TabIndex = 1;
            // 
            // NativeControlExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scMain);
            this.Name = "NativeControlExplorer";
            this.Size = new System.Drawing.Size(997, 528);
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).EndInit();
            this.scMain.ResumeLayout(false);
            this.tcMembers.ResumeLayout(false);
            this.tpMethods.ResumeLayout(false);
            this.scMethods.Panel1.ResumeLayout(false);
            this.scMethods.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMethods)).EndInit();
            this.scMethods.ResumeLayout(false);
            this.tpEvents.ResumeLayout(false);
            this.scEvents.Panel1.ResumeLayout(false);
            this.scEvents.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scEvents)).EndInit();
            this.scEvents.ResumeLayout(false);
            this.scEventDetails.Panel1.ResumeLayout(false);
            this.scEventDetails.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scEventDetails)).EndInit();
            this.scEventDetails.ResumeLayout(false);
            this.menuEvents.ResumeLayout(false);
            this.pnlNoEventArgSelected.ResumeLayout(false);
            this.pnlEventArgProperties.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Locked on every add, remove and iteration; it holds only subscriptions whose remote
        /// subscribe succeeded and whose unsubscribe has not yet succeeded.
        /// </summary>
        private readonly List<EventSubscription> mEventSubscriptions = new List<EventSubscription>();
        /// <summary>
        /// Set by the first non-null SetObject and never reset, including by ClearObject.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Holds either a VirtualControl or a VirtualControlContainer, and is null after
        /// ClearObject.
        /// </summary>
        private IExpressVirtualControlTarget mVirtualControl;
        private IContainer components;
        private SplitContainer scMain;
        private TranslatorObjectPropertyGrid propertyGrid;
        private TabControl tcMembers;
        private TabPage tpMethods;
        private SplitContainer scMethods;
        private TabPage tpEvents;
        private TestMemberControl testMethodControl;
        private Label lblMethodInfo;
        private SplitContainer scEvents;
        private MemberList mlEvents;
        private SplitContainer scEventDetails;
        private ContextMenuStrip menuEvents;
        private ToolStripMenuItem miClear;
        private ListBox lbEvents;
        private Panel pnlEventArgProperties;
        private TranslatorObjectPropertyGrid pgEventArgs;
        private Panel pnlNoEventArgSelected;
        private Label lblNoEventSelected;
        private MemberList mlMethods;
    }
}
