/*
 * Combo-box target that reads and drives a remote combo box through an IVirtualComboBox proxy.
 * InitializeVirtual must run first, because Count, SelectedIndex, GetItems and the
 * SelectedIndexChanged add accessor all use the proxy and the object id it sets up.
 * SelectedIndexChanged subscribes to the proxy only once, and SubscribedEvents records which proxy
 * events are hooked. When the proxy raises the event, the handler re-raises it locally through
 * FireEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Facets.Targets
{
    [Designer("RaltaRix.Adapters.Windows.Design.ComboBoxDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class TabularComboTarget : VirtualControlContainer, IComboBoxTarget
    {
        private readonly List<object> mSubscribedEvents = new List<object>();
        protected ObjectUri mObjectId;
        private IVirtualComboBox mVirtualComboBox;
        protected List<ITarget> mTargets = new List<ITarget>();

        [MemberVisibility(MemberVisibilityLevel.FacetsSystem)]
        public void InitializeVirtual()
        {
            // The object id is built from the URI and passed by ref to every proxy call.
            mObjectId = new ObjectUri(mUri.ObjectId);
            // The last argument is true only when child controls support no generic events.
            mVirtualComboBox = RaltaRixIPCProxy.CreateProxy<IVirtualComboBox>(mUri, mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);
            // A null proxy means the broker lacks the interface, so initialization fails with an
            // exception rather than leaving a null field.
            if (mVirtualComboBox == null)
            {
                throw new Exception("Virtual ComboBox interface not implemented by broker");
            }
        }

        /// <summary>
        /// Compiled only in DEBUG builds. For details {1, 2} the loop builds " ( 1, 2 )", and with
        /// no details the text stays empty.
        /// </summary>
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName, params object[] details)
        {
            var componentName = string.Empty;
            if (Control != null)
            {
                componentName = Control.Site.Name;
            }

            var text = string.Empty;
            if ((details != null) && (details.Length > 0))
            {
                text = " (";
                for (var i = 0; i < details.Length; i++)
                {
                    if (i > 0)
                    {
                        text += ",";
                    }

                    text = text + " " + details[i];
                }

                text += " )";
            }
        }

        protected static readonly object SelectedIndexChangedEvent = new object();

        [Description("Occurs when the SelectedIndex property is changed.")]
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                AddEventHandler(SelectedIndexChangedEvent, value);
                // SubscribedEvents guards against hooking the proxy more than once, however many
                // local handlers are added.
                if (!(SubscribedEvents.Contains(SelectedIndexChangedEvent)))
                {
                    mVirtualComboBox.SelectedIndexChanged += SelectedIndexChangedEventHandler;
                    SubscribedEvents.Add(SelectedIndexChangedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(SelectedIndexChangedEvent, value);
                // The proxy is unhooked only after the last local handler is removed, that is,
                // when Events no longer holds a delegate for the key.
                if (SubscribedEvents.Contains(SelectedIndexChangedEvent) && Events[SelectedIndexChangedEvent] == null)
                {
                    mVirtualComboBox.SelectedIndexChanged -= SelectedIndexChangedEventHandler;
                    SubscribedEvents.Remove(SelectedIndexChangedEvent);
                }
            }
        }

        protected static readonly object UpdatedEvent = new object();

        public event EventHandler Updated
        {
            add { Events.AddHandler(UpdatedEvent, value); }
            remove { Events.RemoveHandler(UpdatedEvent, value); }
        }

        /// <summary>
        /// Callback invoked by the proxy; it re-raises SelectedIndexChanged with empty args and
        /// returns false.
        /// </summary>
        private bool SelectedIndexChangedEventHandler()
        {
            FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);
            return false;
        }

        protected List<object> SubscribedEvents
        {
            get
            {
                return mSubscribedEvents;
            }
        }

        public int Count
        {
            get { return mVirtualComboBox.GetCount(ref mObjectId); }
        }

        public int SelectedIndex
        {
            // Each read is a proxy call, so the value is not cached.
            get { return mVirtualComboBox.GetSelectedIndex(ref mObjectId); }
            set { mVirtualComboBox.SetSelectedIndex(ref mObjectId, value); }
        }

        /// <summary>
        /// The items come from the proxy using only the object id.
        /// </summary>
        public string[] GetItems(bool gdi)
        {
            return mVirtualComboBox.GetItems(ref mObjectId);
        }
    }
}
