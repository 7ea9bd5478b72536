using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Remoting;

    public class XtraTabControlTranslator : BaseControlTranslator, IVirtualTabStrip
    {
        /// <summary>
        /// Compared against the exact runtime type name, so classes derived from the tab control do
        /// not match and are left to other translators.
        /// </summary>
        private const string XTRA_TAB_CONTROL = "DevExpress.XtraTab.XtraTabControl";

        private const string LOG_MESSAGE = "DevExpress.XtraTabControlTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Public Constructor.
        /// </summary>
        ///<param name="virtualBroker">Pointer to the Virtual Broker</param>
        ///<param name="invokeManagementService">
        /// Pointer to Remoting Object required by all translators.
        /// If the remoting object is not available pass in null and use IVirtualBroker GetObjectFromId 
        /// to retrive the object
        /// </param>
        ///<remarks>
        /// The Remoting Call negates the need for a Virtual Broker call
        /// to retrive the object after the translator has been devloved.
        /// </remarks>
        public XtraTabControlTranslator(CVirtualBroker virtualBroker,IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #region Static Creation Interface Implementation

        /// <summary>
        /// Returns whether or not this translator supports the specified object.
        /// If true, this translator will be used to attempt to devolve the object.
        /// </summary>
        /// <param name="o">The object to check for support.</param>
        /// <returns>True if this translator supports devolving the object; otherwise, false.</returns>
        public override bool Supports(object o)
        {
            // Throws NullReferenceException when o is null. Only an exact full-name match counts;
            // base types are not checked.
            if (o.GetType().FullName == XTRA_TAB_CONTROL)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,"DevExpress.XtraTabControlTranslator.Supports '{0}'", XTRA_TAB_CONTROL);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The CreationType indicates the virtual creation type for the supplied object.
        /// IE: IVirtualControl, IVirtualSystemEntry, etc...
        /// </summary>
        /// <param name="o">The object to check for support.</param>
        /// <returns>The Virtual interface type name.</returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // An assembly-qualified name, "Type,Assembly", resolved by name elsewhere. An empty
            // string means this translator offers no interface for o.
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces";
            return String.Empty;
        }

        /// <summary>
        /// The RaltaRixTargetTypeName is used to specify the Virtual Type which
        /// will be create to represent this object internally.
        /// </summary>
        /// <param name="o">The object to check for support.</param>
        /// <returns>The Virtual object type name.</returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual";
            return String.Empty;
        }
        #endregion

        #region IVirtualTabStrip Implementation
        /// <summary>
        /// Returns the set of tabs for a tab control object.
        /// </summary>
        /// <param name="o">The XtraTabControl</param>
        /// <returns>An array of tab names</returns>
        public virtual string[] GetTabs(ref ObjectUri o)
        {
            // Throws ArgumentNullException when the broker no longer maps the id to an object, so
            // the code below never sees a null control.
            object theTabCtrl = VerifyTabControl(o, "GetTabs");
            IList theTabs;
            // A failure to read TabPages gives an empty array, never null.
            if (!GetTabs(theTabCtrl, out theTabs))
                return new string[0];

            //
            // Construct a list of all the Tab names.
            //
            List<string> tabNames = new List<string>();
            // Names are added in TabPages order, so position i in the result is the page at
            // SelectedTabPageIndex i.
            foreach (object theTab in theTabs)
            {
                object o2;
                if (!Utilities.GetProperty(
                    theTab,
                    null, // indexObject
                    "Text",
                    out o2,
                    System.Reflection.BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,
                    null, // returnType
                    null) || // paramTypes
                    o2 == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetTabs", "'Text'");
                    // The placeholder keeps that alignment. A page whose caption can't be read
                    // still takes its slot, e.g. three pages with the middle caption unreadable
                    // give {"A", "", "C"}.
                    tabNames.Add(String.Empty);
                    continue;
                }
                // Throws InvalidCastException if Text is not a string. GetProperty returns true
                // for a null value, which is why null is tested separately above.
                tabNames.Add((string)o2);
            }
            return tabNames.ToArray();
        }

        /// <summary>
        /// Gets the index of the currently selected tab in the tab control object.
        /// </summary>
        /// <param name="o">The XtraTabControl</param>
        /// <returns>Index of the selected tab</returns>
        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            object theTabCtrl = VerifyTabControl(o, "GetSelectedIndex");
            object selectedTabIndex;
            if (!Utilities.GetProperty(
                theTabCtrl,
                null, // indexObject
                "SelectedTabPageIndex",
                out selectedTabIndex,
                System.Reflection.BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,
                null, // returnType
                null) || // paramTypes
                selectedTabIndex == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedIndex", "'SelectedTabPageIndex'");
                // Any read failure returns -1 instead of throwing.
                return -1;
            }
            // Unboxing succeeds only if the property value is exactly an Int32.
            return (int)selectedTabIndex;
        }

        /// <summary>
        /// Sets the index of the currently selected tab in the tab control object.
        /// </summary>
        /// <param name="o">The XtraTabControl</param>
        /// <param name="value">Index of the tab intended to be selected</param>
        public virtual void SetSelectedIndex(ref ObjectUri o, int value)
        {
            object theTabCtrl = VerifyTabControl(o, "SetSelectedIndex");
            // A failure is only traced, not thrown, so the caller gets no sign that the selection
            // did not change.
            if (!Utilities.SetProperty(
                theTabCtrl,
                value,
                null, // indexObject
                "SelectedTabPageIndex"))
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "SetSelectedIndex", "'SelectedTabPageIndex'");

        }

        /// <summary>
        /// SelectedIndexChanged; accept this event; bubble it into RaltaRix using ThrowEvent().
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            add { }
            remove { }
        }
        #endregion

        #region IVirtualControlEvents Implementation

        /// <summary>
        /// SubscribeToEvents is run once when the control is devolved.
        /// SubscribeToEvents should be used to bind to the SelectedPageChanged event.
        /// </summary>
        /// <param name="o"></param>
        public override void SubscribeToEvents(object o)
        {
            // Base subscriptions are made first, and the early returns below leave them in place.
            base.SubscribeToEvents(o);

            //
            // Subscribe to the native control events.
            //
            if (o != null)
            {
                Type objType = o.GetType();
                EventInfo evInfo = objType.GetEvent("SelectedPageChanged");
                if (evInfo == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SubscribeToEvents",
                        "'SelectedPageChanged', event will not fire");
                    return;
                }
                // The handler is bound through reflection because the event's delegate type is not
                // referenced at compile time. Binding a method that takes (object, EventArgs)
                // relies on parameter contravariance, so the event's argument type must derive
                // from EventArgs.
                Action<object, EventArgs> eventHandler = OnSelectionChanged;
                Delegate d = Delegate.CreateDelegate(
                    evInfo.EventHandlerType,
                    eventHandler.Target,
                    eventHandler.Method);
                if (d == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SubscribeToEvents",
                        "converted event handler, event will not fire");
                    return;
                }
                // Each call adds the handler again. Calling this twice for the same control makes
                // OnSelectionChanged run twice per change.
                evInfo.AddEventHandler(o, d);
            }
        }

        /// <summary>
        /// UnSubscribeToEvents is run once just before the this control is destroyed.
        /// </summary>
        /// <param name="o"></param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            //
            // UnSubscribe to the native control event.
            //
            if (o != null)
            {
                Type objType = o.GetType();
                EventInfo evInfo = objType.GetEvent("SelectedPageChanged");

                //
                // It is RaltaRix's responsibility to manage the event wire up
                //
                if (evInfo != null)
                {
                    Action<object, EventArgs> eventHandler = OnSelectionChanged;
                    // A new delegate with the same type, target and method compares equal to the
                    // one added at subscription. That is what lets RemoveEventHandler find it.
                    Delegate d = Delegate.CreateDelegate(
                        evInfo.EventHandlerType,
                        eventHandler.Target,
                        eventHandler.Method);
                    if (d != null)
                        evInfo.RemoveEventHandler(o, d);
                }
            }
        }

        /// <summary>
        /// User OnSelectionChanged to received notifications of when the user has selected another tab in the control.
        /// Call ThrowEvent to initiate an event callback in RaltaRix Core; observed by RaltaRix Studio and consumer advisors. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // This runs inside the control's own raising of the event. An exception escaping here
            // would propagate into the control's code, so every exception is traced instead.
            try
            {
                if (sender == null)
                    return;
                // The name must match the virtual event SelectedIndexChanged declared on this
                // class.
                ThrowEvent(Broker.GetObjectId(sender), "SelectedIndexChanged");
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Translators should always verify the TabControl object to ensure it exists and has not been destroyed.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private object VerifyTabControl(ObjectUri o, string methodName)
        {
            // The control is looked up by id on every call, so a control that has been destroyed
            // shows up as null here.
            object theTabCtrl = Broker.GetObjectFromId(o.Id);
            if (theTabCtrl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "TabControl");
                throw new ArgumentNullException("o");
            }
            return theTabCtrl;
        }

        /// <summary>
        /// Retrieves the set of tab pages from a XtraTabControl.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="tabs"></param>
        /// <returns></returns>
        private bool GetTabs(object control, out IList tabs)
        {
            //
            // Gets a collection of tab pages from a XtraTabControl
            //
            object o;
            if (!Utilities.GetProperty(
                control,
                null, // indexObject
                "TabPages",
                out o,
                System.Reflection.BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,
                null, // returnType
                null) || // paramTypes
                o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetTabs", "'TabPages'");
                tabs = null;
                return false;
            }

            // TabPages must implement IList; any other collection type counts as a failure. tabs
            // is null whenever this method returns false.
            tabs = o as IList;
            if (tabs == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetTabs", "Tabs as IList");
                return false;
            }
            return true;
        }
        #endregion
    }
}
