using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    [ToolboxBitmap(typeof(ListBox))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualListControlDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualListControl : VirtualControl, IListControlTarget
    {
        #region Private Data

        protected static readonly object SelectedIndexChangedEvent = new object();
        protected static readonly object UpdatedEvent = new object();

        private IVirtualListControl mVirtualListControl;
        private const int ITEM_TRANSFER_LIMIT = 100;

        #endregion Private Data

        #region IVirtualTarget Implementation

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualListControl = (IVirtualListControl)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        #endregion IVirtualTarget Implementation

        #region IListControlTarget Implementation

        [Description("Gets the list of items contained in this control.")]
        public virtual string[] Items
        {
            get
            {
                return mVirtualListControl.GetItems(ref mObjectId);
            }
        }

        public string[] GetItems(bool gdi)
        {
            return Items;
        }

        [Description("Gets or sets the index of the item selected in this control.")]
        public virtual int SelectedIndex
        {
            get
            {
                return mVirtualListControl.GetSelectedIndex(ref mObjectId);
            }
            set
            {
                SetDirectIndex(value);
            }
        }

        [Description("Occurs when the SelectedIndex property is changed.")]
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                AddEventHandler(SelectedIndexChangedEvent, value);
                if (!SubscribedEvents.Contains(SelectedIndexChangedEvent))
                {
                    mVirtualListControl.SelectedIndexChanged += SelectedIndexChangedEventHandler;
                    SubscribedEvents.Add(SelectedIndexChangedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(SelectedIndexChangedEvent, value);
                if (!IsEventHandlerRegister(SelectedIndexChangedEvent) && SubscribedEvents.Contains(SelectedIndexChangedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListControl.SelectedIndexChanged -= SelectedIndexChangedEventHandler;
                    }
                    SubscribedEvents.Remove(SelectedIndexChangedEvent);
                }
            }
        }

        public event EventHandler Updated
        {
            add
            {
                Events.AddHandler(UpdatedEvent, value);
            }

            remove
            {
                Events.RemoveHandler(UpdatedEvent, value);
            }
        }

        #endregion IListControlTarget Implementation

        #region Methods

        protected int CountEx(IVirtualListControlEx virtualListControlEx)
        {
            return virtualListControlEx.GetCountEx(ref mObjectId);
        }

        protected string[] ItemsEx(IVirtualListControlEx virtualListControlEx)
        {
            int count = CountEx(virtualListControlEx);
            int index = 0;
            List<string> items = new List<string>(count);
            // Loop to retrieve a maximum of ITEM_TRANSFER_LIMIT per call.
            while (index < count)
            {
                int itemsToGet = Math.Min(ITEM_TRANSFER_LIMIT, count - index);
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, string.Format("VirtualListControl.ItemsEx: Retrieve a batch of {0} items starting at index {1}", itemsToGet, index));
                items.AddRange(virtualListControlEx.GetItemsEx(ref mObjectId, index, itemsToGet));
                index += ITEM_TRANSFER_LIMIT;
            }

            return items.ToArray();
        }

        protected string GetSelectedItemEx(IVirtualListControlEx virtualListControlEx)
        {
            return virtualListControlEx.GetSelectedItemEx(ref mObjectId);
        }

        protected void SetSelectedItemEx(IVirtualListControlEx virtualListControlEx, string value)
        {
            virtualListControlEx.SetSelectedItemEx(ref mObjectId, value);
        }

        protected void SetDirectIndex(int index)
        {
            mVirtualListControl.SetSelectedIndex(ref mObjectId, index);
        }

        private bool SelectedIndexChangedEventHandler()
        {
            FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);
            return false;
        }
        #endregion Methods
    }
}
