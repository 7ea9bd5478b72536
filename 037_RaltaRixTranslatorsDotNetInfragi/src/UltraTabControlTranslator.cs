using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Translates the Infragistics UltraTabControl (reached by reflection) as a virtual tab strip: its Tabs give the
    /// tab texts, its SelectedTab the selected index.
    /// </summary>
    public class UltraTabControlTranslator : BaseControlTranslator, IVirtualTabStrip
    {
        #region Constructors

        public UltraTabControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region Fields

        private const string LOG_MESSAGE = "UltraTabControlTranslator.{0}: Failed to get {1}";
        private const string ULTRA_TAB_CONTROL_TYPE = "Infragistics.Win.UltraWinTabControl.UltraTabControl";

        #endregion

        #region Overridden Properties

        public override bool Supports(object o)
        {
            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TAB_CONTROL_TYPE))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTabControlTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);

            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualTabStrip Implementation

        public string[] GetTabs(ref ObjectUri o)
        {
            List<string> titles = new List<string>();
            foreach (object tab in GetTabs(VerifyUltraTabControl(o, "GetTabs")))
            {
                object textObj;
                if (!Utilities.GetProperty(tab, null, "Text", out textObj))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetTabs", "'Text'");
                    continue;
                }
                titles.Add(textObj == null ? string.Empty : textObj.ToString());
            }
            return titles.ToArray();
        }

        public int GetSelectedIndex(ref ObjectUri o)
        {
            object tabControl = VerifyUltraTabControl(o, "GetSelectedIndex");

            object selectedTab;
            if (!Utilities.GetProperty(tabControl, null, "SelectedTab", out selectedTab) || selectedTab == null)
            {
                return -1;
            }

            int index = 0;
            foreach (object tab in GetTabs(tabControl))
            {
                if (ReferenceEquals(tab, selectedTab))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public void SetSelectedIndex(ref ObjectUri o, int value)
        {
            object tabControl = VerifyUltraTabControl(o, "SetSelectedIndex");

            List<object> tabs = GetTabs(tabControl);
            if (value < 0 || value >= tabs.Count)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            if (!Utilities.SetProperty(tabControl, tabs[value], null, "SelectedTab"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTabControlTranslator.SetSelectedIndex: Failed to set 'SelectedTab'");
            }
        }

        #endregion

        #region Events

        public event VirtualEventDelegate SelectedIndexChanged;

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (!Supports(o))
            {
                return;
            }

            EventInfo eventInfo = o.GetType().GetEvent("SelectedTabChanged");
            if (eventInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "'SelectedTabChanged', event will not fire");
                return;
            }

            Action<object, EventArgs> hook = OnSelectedTabChanged;
            eventInfo.AddEventHandler(o, Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method));
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (!Supports(o))
            {
                return;
            }

            EventInfo eventInfo = o.GetType().GetEvent("SelectedTabChanged");
            if (eventInfo != null)
            {
                Action<object, EventArgs> hook = OnSelectedTabChanged;
                eventInfo.RemoveEventHandler(o, Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method));
            }
        }

        void OnSelectedTabChanged(object sender, EventArgs e)
        {
            try
            {
                if (Supports(sender))
                {
                    ThrowEvent(Broker.GetObjectId(sender), "SelectedIndexChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #endregion

        #region Private Methods

        object VerifyUltraTabControl(ObjectUri o, string methodName)
        {
            var resolvedObject = Broker.GetObjectFromId(o.Id);
            if (resolvedObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraTabControl");
                throw new ArgumentNullException("o");
            }

            return resolvedObject;
        }

        List<object> GetTabs(object tabControl)
        {
            List<object> tabs = new List<object>();
            object tabsObj;
            if (!Utilities.GetProperty(tabControl, null, "Tabs", out tabsObj) || !(tabsObj is IEnumerable))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetTabs", "'Tabs'");
                return tabs;
            }

            foreach (object tab in (IEnumerable)tabsObj)
            {
                tabs.Add(tab);
            }
            return tabs;
        }

        #endregion
    }
}
