/*
 * Exposes a DevComponents TabStrip, recognised by its exact type name, as a virtual tab strip
 * whose tab texts and selected index are read and written through reflection. Each interface call
 * first resolves its ObjectUri to the live control with VerifyTabStrip, which throws on an unknown
 * id. It then reads or sets properties through the Common utilities and traces any failure instead
 * of throwing. Subscribing hooks the control's SelectedTabChanged event to OnSelectedIndexChanged,
 * which forwards a SelectedIndexChanged event through the broker. UnSubscribeToEvents must be
 * given the same object to remove that hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Common = Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using Common = global::Translators.DotNet.Common;
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class TabStripTranslator : BaseControlTranslator, IVirtualTabStrip
    {
        #region Constants

        const string TRANSLATOR = "TabStripTranslator";
        /// <summary>
        /// Format string for traces: {0} is the calling method and {1} names what could not be
        /// read.
        /// </summary>
        const string LOG_MESSAGE = "TabStripTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Compared exactly with Type.ToString(), so only this namespace-qualified type matches and
        /// derived tab strip types are rejected.
        /// </summary>
        const string TABSTRIP_TYPE = "DevComponents.DotNetBar.TabStrip";
        const TraceSource TRACE_SOURCE = unchecked((TraceSource)int.MinValue);
        const TraceLevel LOG_LEVEL_ERROR = (TraceLevel)10;
        const TraceLevel LOG_LEVEL_WARNING = (TraceLevel)20;
        const TraceLevel LOG_LEVEL_INFO = (TraceLevel)30;

        #endregion

        #region Constructor

        public TabStripTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        #endregion

        #region Translator

        public override bool Supports(object o)
        {
            // A null object is rejected with a trace instead of an exception, so callers can probe
            // any object.
            if (o == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_INFO, "TabStripTranslator.Supports: o is null");
                return false;
            }

            if (o.GetType().ToString().Equals(TABSTRIP_TYPE))
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_INFO, String.Format("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // The name is returned only for supported objects; any other object yields an empty
            // string.
            return this.Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces" : String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return this.Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual" : String.Empty;
        }

        #endregion Translator

        #region Interface Overrides

        /// <summary>
        /// Returns the text of each tab of the specified TabStrip.
        /// </summary>
        public string[] GetTabs(ref ObjectUri o)
        {
            object tabStrip = this.VerifyTabStrip(o, "GetTabs");
            IList tabStripTabs;
            // An unreadable, null or non-list Tabs property yields an empty array rather than an
            // exception.
            if (!GetTabStripTabs(tabStrip, out tabStripTabs))
                return new string[] { };
            
            ArrayList titles = new ArrayList();
            foreach (var child in tabStripTabs)
            {
                object titleObj;
                // A tab whose Text cannot be read is skipped, so the array can be shorter than the
                // tab count and later positions shift: tabs "A", unreadable, "C" give ["A","C"]. A
                // null Text is kept as an empty string, so "A", null, "C" gives ["A","","C"].
                if (!Common.Utilities.GetProperty(child, null, "Text", out titleObj))
                    ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "GetTabs", "'Text'");
                else if (titleObj == null)
                    titles.Add(String.Empty);
                else
                    titles.Add((String)titleObj);
            }

            String[] s = new String[titles.Count];
            titles.CopyTo(s);
            return s;
        }

        public int GetSelectedIndex(ref ObjectUri o)
        {
            object tabStrip = this.VerifyTabStrip(o, "GetSelectedIndex");
            object result;
            // Returns -1 when the property cannot be read or is null. Otherwise the value is
            // unboxed, which requires it to be a boxed int.
            if (!Common.Utilities.GetProperty(tabStrip, null, "SelectedTabIndex", out result) || result == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "GetSelectedIndex", "'SelectedTabIndex'");
                return -1;
            }
            return (int)result;
        }

        public void SetSelectedIndex(ref ObjectUri o, int value)
        {
            object tabStrip = this.VerifyTabStrip(o, "SetSelectedIndex");
            // The index is passed through without a range check. A failed set is only traced, so
            // the caller sees no error.
            if (!Common.Utilities.SetProperty(tabStrip, value, null, "SelectedTabIndex"))
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "SetSelectedIndex", "'SelectedTabIndex'");
        }

        #endregion Interface Overrides

        #region Events

        public event VirtualEventDelegate SelectedIndexChanged;

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            if (o != null && o.GetType().ToString().Equals(TABSTRIP_TYPE))
            {
                // The event is looked up by name through reflection because the control's type is
                // known only at run time.
                EventInfo eventInfo = o.GetType().GetEvent("SelectedTabChanged");
                if (eventInfo == null)
                    ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "SubscribeToEvents", "'SelectedTabChanged', event will not fire");
                else
                {
                    Action<object, EventArgs> a = OnSelectedIndexChanged;
                    // The handler has the (object, EventArgs) shape. CreateDelegate binds the same
                    // target and method to the control's own handler type, so AddEventHandler
                    // accepts it.
                    Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, a.Target, a.Method);
                    if (d == null)
                        ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                    else
                        eventInfo.AddEventHandler(o, d);
                }
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o != null && o.GetType().ToString().Equals(TABSTRIP_TYPE))
            {
                EventInfo eventInfo = o.GetType().GetEvent("SelectedTabChanged");
                if (eventInfo != null)
                {
                    Action<object, EventArgs> a = OnSelectedIndexChanged;
                    // A new delegate with the same target and method compares equal to the one
                    // added in SubscribeToEvents, which is what lets RemoveEventHandler detach it.
                    Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, a.Target, a.Method);
                    if (d != null)
                        eventInfo.RemoveEventHandler(o, d);
                }
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The event is forwarded only when SelectedTab reads as non-null, so a change that
                // leaves no tab selected raises nothing.
                if (sender != null && sender.GetType().ToString().Equals(TABSTRIP_TYPE))
                {
                    object selectedTab;
                    if (!Common.Utilities.GetProperty(sender, null, "SelectedTab", out selectedTab))
                    {
                        ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "OnSelectedIndexChanged", "'SelectedTab'");
                        return;
                    }
                    if (selectedTab != null)
                        this.ThrowEvent(Broker.GetObjectId(sender), "SelectedIndexChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TRACE_SOURCE, ex);
            }
        }
        #endregion Events

        #region Helper Methods

        private object VerifyTabStrip(ObjectUri o, string methodName)
        {
            // Resolves the broker id to the live control. An unknown id is traced and thrown, so
            // callers never receive null.
            object tabStrip = Broker.GetObjectFromId(o.Id);
            if (tabStrip == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_ERROR, LOG_MESSAGE, methodName, TABSTRIP_TYPE);
                throw new ArgumentNullException("o");
            }

            return tabStrip;
        }

        private bool GetTabStripTabs(object tabStrip, out IList items)
        {
            object dreIList;
            // Returns true only with a non-null IList. On false, items is always null, whether
            // Tabs was unreadable, null or not an IList.
            if (!Common.Utilities.GetProperty(tabStrip, null, "Tabs", out dreIList) || dreIList == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "GetTabStripTabs", "'Tabs'");
                items = null;
                return false;
            }

            items = dreIList as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE, "GetTabStripTabs", "Items as IList");
                return false;
            }

            return true;
        }

        #endregion
    }
}
