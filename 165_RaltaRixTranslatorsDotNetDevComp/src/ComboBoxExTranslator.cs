/*
 * Exposes a DevComponents ComboBoxEx control through the virtual combo box interface. The broker
 * resolves an ObjectUri to the live control, and the methods read Items, Count and SelectedIndex
 * or write SelectedIndex by reflection through Utilities. Supports matches the exact runtime type
 * name, and the type-name methods return empty strings for anything it rejects. SubscribeToEvents
 * forwards the control's SelectedIndexChanged event to ThrowEvent under the same name, and
 * UnSubscribeToEvents detaches it again.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using Translators.DotNet.Common;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class ComboBoxExTranslator : RaltaRix.Translators.DotNet.WindowsForms.BaseControlTranslator, RaltaRix.Virtual.Interfaces.IVirtualComboBox
    {
        private const string TRANSLATOR = "DevComponents ComboBoxExTranslator";
        private const string LOG_MESSAGE = "DevComponents ComboBoxExTranslator.{0}: Failed to get {1}";
        private const string COMBOBOXEX_TYPE = "DevComponents.DotNetBar.Controls.ComboBoxEx";

        #region Constructor
        public ComboBoxExTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }
        #endregion

        #region IVirtuParent
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "DevComponents ComboBoxExTranslator.Supports: o is null");
                return false;
            }

            // An exact full-name comparison, so a class derived from ComboBoxEx is not supported.
            if (o.GetType().ToString().Equals(COMBOBOXEX_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, string.Format ("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region IVirtualTypeInfo

        /// <summary>
        /// Supports runs first, so a null or foreign object yields an empty string.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualComboBox, RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBox, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region IVirtualComboBoxControl

        /// <summary>
        /// Reads Items from the control and then Count from that collection, two reflection steps.
        /// A failure at either step returns 0, which looks the same as an empty list.
        /// </summary>
        public int GetCount(ref ObjectUri o)
        {
            object obj = VerifyDevComponentsComboBoxEx(o, "GetCount");

            object coll;
            if (!Utilities.GetProperty(obj, null, "Items", out coll, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || coll == null)
            {
                // The warning names GetItems and Items even though it is raised from GetCount.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "Items");
                return default(int);
            }

            object cnt;
            if (!Utilities.GetProperty(coll, null, "Count", out cnt, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || cnt == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetCount", "Count");
                return default(int);
            }

            // This is an unboxing cast, so the Count value must really be an int.
            return (int)cnt;
        }

        /// <summary>
        /// Builds one display string per item with ToString, e.g. items {42, "Red"} give {"42",
        /// "Red"}; the array length comes from the collection's Count.
        /// </summary>
        public string[] GetItems(ref ObjectUri o)
        {
            object obj = VerifyDevComponentsComboBoxEx(o, "GetItems");

            object coll;
            if (!Utilities.GetProperty(obj, null, "Items", out coll, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || coll == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "Items");
            }

            // This cast assumes Items is a WinForms ComboBox.ObjectCollection, the collection type
            // ComboBox uses; other collection types throw InvalidCastException.
            ComboBox.ObjectCollection objectCollection = (ComboBox.ObjectCollection)coll;

            string[] items = new string[objectCollection.Count];

            for (int i = 0; i < objectCollection.Count; i++)
            {
                items[i] = objectCollection[i].ToString();
            }

            return items;
        }

        /// <summary>
        /// Returns the raw SelectedIndex value, and 0 when the read fails or yields null.
        /// </summary>
        public int GetSelectedIndex(ref ObjectUri o)
        {
            object obj = VerifyDevComponentsComboBoxEx(o, "GetSelectedIndex");

            object selIndex;
            if (!Utilities.GetProperty(obj, null, "SelectedIndex", out selIndex, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || selIndex == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedIndex", "SelectedIndex");
                return default(int);
            }

            return (int)selIndex;
        }

        /// <summary>
        /// The index is passed to Utilities.SetProperty without a range check, so the control's own
        /// SelectedIndex setter decides what to do with out-of-range values; a false result is only
        /// traced.
        /// </summary>
        public void SetSelectedIndex(ref ObjectUri o, int index)
        {
            object obj = VerifyDevComponentsComboBoxEx(o, "SetSelectedIndex");

            if (!Utilities.SetProperty(obj, index, null, "SelectedIndex"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetSelectedIndex", "SelectedIndex");
            }
        }

        #endregion

        #region IVirtualListControl events

        public event VirtualEventDelegate SelectedIndexChanged;

        /// <summary>
        /// The base class subscribes first; the ComboBoxEx handler is added only after the object
        /// passes the exact type-name test.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !(o.GetType().ToString().Equals(COMBOBOXEX_TYPE)))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "DevComponents ComboBoxExTranslator.SubscribeToEvents: Cannot add events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            AddSelectedIndexChangedHandler(o);
        }

        /// <summary>
        /// Mirrors SubscribeToEvents, removing the base handlers and then the SelectedIndexChanged
        /// handler.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !(o.GetType().ToString().Equals(COMBOBOXEX_TYPE)))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "DevComponents ComboBoxExTranslator.UnSubscribeToEvents: Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            RemoveSelectedIndexChangedHandler(o);
        }

        private void AddSelectedIndexChangedHandler(object o)
        {
            EventInfo eventInfo = o.GetType().GetEvent("SelectedIndexChanged");
            EventHandler handler = onSelectedIndexChanged;
            // The handler is rebound to the event's declared delegate type so that it can be
            // attached by reflection.
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            if (d == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(o, d);
        }

        private void RemoveSelectedIndexChangedHandler(object o)
        {
            EventInfo eventInfo = o.GetType().GetEvent("SelectedIndexChanged");
            EventHandler handler = onSelectedIndexChanged;
            // A newly built delegate with the same target and method equals the one added, so this
            // detaches the subscribed handler.
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            eventInfo.RemoveEventHandler(o, d);
        }

        /// <summary>
        /// Checks the sender's type again, then passes its broker id and the name
        /// "SelectedIndexChanged" to ThrowEvent; exceptions are traced and not rethrown into the
        /// control.
        /// </summary>
        private void onSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(COMBOBOXEX_TYPE))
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

        /// <summary>
        /// Resolves o.Id through the broker and throws ArgumentNullException when no object is
        /// found, so every accessor above fails before it uses reflection on a missing control.
        /// </summary>
        private object VerifyDevComponentsComboBoxEx(ObjectUri o, string methodName)
        {
            object obj = Broker.GetObjectFromId(o.Id);

            if (obj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, methodName, COMBOBOXEX_TYPE);

                throw new ArgumentNullException("o");
            }

            return obj;
        }
    }
}
