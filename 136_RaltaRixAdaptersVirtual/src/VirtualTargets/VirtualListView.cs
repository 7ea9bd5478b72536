using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
#region IVirtualListViewTarget

    [ToolboxBitmap(typeof(ListView))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualListViewDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualListView : VirtualControl, RaltaRix.Adapters.Targets.IListViewTarget
    {
        #region Private Data
        private static readonly object ItemClickedEvent = new object();
        private static readonly object ItemDoubleClickedEvent = new object();
        private static readonly object ItemSelectedEvent = new object();
        private static readonly object ItemsActivatedEvent = new object();
        private static readonly object ListContentsChangedEvent = new object();
        private static readonly object UpdatedEvent = new object();

        private IVirtualListView mVirtualListView;

        private VirtualListViewColumn[] mColumns;
        private bool mIsDirty = true;
        private Guid mLastUpdate = Guid.Empty;
        private VirtualListViewItem[] mItems;
        private bool mRaiseUpdatedOnIdle = false;
        #endregion

        #region IVirtualTarget Implementation

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualListView = (IVirtualListView)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        #endregion IVirtualTarget Implementation

        #region IControlTarget Implementation

        public override void Attach(IControl control)
        {
            base.Attach(control);

            lock (SyncRoot)
            {
                mIsDirty = true;
                mLastUpdate = Guid.NewGuid();
            }
        }


        public override string Value
        {
            get
            {
                string textValue = "";
                IListViewTargetItem[] selectedItems = SelectedItems; 
                
                for (int i = 0; i < selectedItems.Length; i++)
                {
                    if (i > 0) textValue += ",";
                    textValue += selectedItems[i].Text;
                }
                
                return textValue;
            }
        }

        #endregion IControlTarget Implementation

        #region IListViewTarget Implementation
        protected internal Guid LastUpdate
        {
            get
            {
                return mLastUpdate;
            }
        }

        public IListViewTargetColumn[] Columns
        {
            get
            {
                if (mIsDirty)
                {
                    Refresh();
                }

                return (IListViewTargetColumn[])mColumns;
            }
        }

        public RaltaRix.Adapters.Targets.IListViewTargetItem[] Items
        {
            get
            {
                if (mIsDirty)
                {
                    Refresh();
                }

                return (IListViewTargetItem[])mItems;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return mVirtualListView.IsMultiSelect(ref mObjectId);
            }
        }

        public virtual IListViewTargetItem[] SelectedItems
        {
            get
            {
                if (mIsDirty)
                {
                    Refresh();
                }

                ArrayList selectedItems = new ArrayList();

                for (int i = 0; i < mItems.Length; i++)
                {
                    VirtualListViewItem listViewItem = mItems[i];
                
                    if (mVirtualListView.IsItemSelected(ref mObjectId, i))
                    {
                        selectedItems.Add(listViewItem);
                    }
                }

                return (IListViewTargetItem[])selectedItems.ToArray(typeof(IListViewTargetItem));
            }
        }


        public System.Windows.Forms.View View
        {
            get
            {
                switch (mVirtualListView.GetView(ref mObjectId))
                {
                    case ListViewView.Details:
                    {
                        return View.Details;
                    }
                    case ListViewView.LargeIcon:
                    {
                        return View.LargeIcon;
                    }
                    case ListViewView.List:
                    {
                        return View.List;
                    }
                    case ListViewView.SmallIcon:
                    {
                        return View.SmallIcon;
                    }
                    case ListViewView.Tile:
                    {
                        return View.Tile;
                    }
                }
                throw new ArgumentOutOfRangeException();
            }
            set
            {
                ListViewView lvv;
                switch (value)
                {
                    case System.Windows.Forms.View.LargeIcon:
                    {
                        lvv = ListViewView.LargeIcon;
                        break;
                    }
                    case System.Windows.Forms.View.Details:
                    {
                        lvv = ListViewView.Details;
                        break;
                    }
                    case System.Windows.Forms.View.SmallIcon:
                    {
                        lvv = ListViewView.SmallIcon;
                        break;
                    }
                    case System.Windows.Forms.View.List:
                    {
                        lvv = ListViewView.List;
                        break;
                    }
                    case System.Windows.Forms.View.Tile:
                    {
                        lvv = ListViewView.Tile;
                        break;
                    }
                    default:
                    {
                        throw new ArgumentOutOfRangeException("value");
                    }
                }
                mVirtualListView.SetView(ref mObjectId, lvv);
            }
        }

        public bool ActivateSelectedItems()
        {
            return mVirtualListView.ActivateSelectedItems(ref mObjectId);
        }

        public ICollection GetFullTextList()
        {
            ArrayList retValue = new ArrayList();
            IList items = Items;
            foreach (VirtualListViewItem item in items)
            {
                retValue.Add(item.FullText);
            }

            return retValue;
        }

        public ICollection GetTextList()
        {
            ArrayList retValue = new ArrayList();
            IList items = Items;
            foreach (VirtualListViewItem item in items)
            {
                retValue.Add(item.Text);
            }

            return retValue;
        }

        public event ListViewTargetEventHandler ItemClicked
        {
            add
            {
                AddEventHandler(ItemClickedEvent, value);
                if (!SubscribedEvents.Contains(ItemClickedEvent))
                {
                    mVirtualListView.ItemClicked += ItemClickedEventHandler;
                    SubscribedEvents.Add(ItemClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ItemClickedEvent, value);
                if (!IsEventHandlerRegister(ItemClickedEvent) && SubscribedEvents.Contains(ItemClickedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListView.ItemClicked -= ItemClickedEventHandler;
                    }
                    SubscribedEvents.Remove(ItemClickedEvent);
                }
            }
        }

        public event ListViewTargetEventHandler ItemDoubleClicked
        {
            add
            {
                AddEventHandler(ItemDoubleClickedEvent, value);
                if (!SubscribedEvents.Contains(ItemDoubleClickedEvent))
                {
                    mVirtualListView.ItemDoubleClicked += ItemDoubleClickedEventHandler;
                    SubscribedEvents.Add(ItemDoubleClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ItemDoubleClickedEvent, value);
                if (!IsEventHandlerRegister(ItemDoubleClickedEvent) && SubscribedEvents.Contains(ItemDoubleClickedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListView.ItemDoubleClicked -= ItemDoubleClickedEventHandler;
                    }
                    SubscribedEvents.Remove(ItemDoubleClickedEvent);
                }
            }
        }

        public event EventHandler ItemsActivated
        {
            add
            {
                AddEventHandler(ItemsActivatedEvent, value);
                if (!SubscribedEvents.Contains(ItemsActivatedEvent))
                {
                    mVirtualListView.ItemsActivated += ItemsActivatedEventHandler; 
                    SubscribedEvents.Add(ItemsActivatedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ItemsActivatedEvent, value);
                if (!IsEventHandlerRegister(ItemsActivatedEvent) && SubscribedEvents.Contains(ItemsActivatedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListView.ItemsActivated -= ItemsActivatedEventHandler; 
                    }
                    SubscribedEvents.Remove(ItemsActivatedEvent);
                }
            }
        }

        private event EventHandler ListContentChanged
        {
            add
            {
                AddEventHandler(ListContentsChangedEvent, value);
                if (!SubscribedEvents.Contains(ListContentsChangedEvent))
                {
                    mVirtualListView.ListContentsChanged += ListContentChangedEventHandler;
                    SubscribedEvents.Add(ListContentsChangedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ListContentsChangedEvent, value);
                if (!IsEventHandlerRegister(ListContentsChangedEvent) && SubscribedEvents.Contains(ListContentsChangedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListView.ListContentsChanged -= ListContentChangedEventHandler;
                    }
                    SubscribedEvents.Remove(ListContentsChangedEvent);
                }
            }
        }

        public virtual event EventHandler Updated
        {
            add
            {
                AddEventHandler(UpdatedEvent, value);
            }

            remove
            {
                RemoveEventHandler(UpdatedEvent, value);
            }
        }

        public event ListViewTargetEventHandler ItemSelected
        {
            add
            {
                AddEventHandler(ItemSelectedEvent, value);
                if (!SubscribedEvents.Contains(ItemSelectedEvent))
                {
                    mVirtualListView.ItemSelected += ItemSelectedEventHandler;
                    SubscribedEvents.Add(ItemSelectedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ItemSelectedEvent, value);
                if (!IsEventHandlerRegister(ItemSelectedEvent) && SubscribedEvents.Contains(ItemSelectedEvent))
                {
                    //if we are being destroyed, the event handler may already have been released
                    if (mVirtualControlContainer.IsDestroying == false)
                    {
                        mVirtualListView.ItemSelected -= ItemSelectedEventHandler;
                    }
                    SubscribedEvents.Remove(ItemSelectedEvent);
                }
            }
        }
        #endregion IListViewTarget Implementation

        #region IControlEx Implementation

        public override void AddControlMetadata(Torrovio.RaltaRix.Models.Application.ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException("controlModel");

            base.AddControlMetadata(controlModel);

            var items = GetTextList().Cast<string>().ToArray();
            var columns = Columns.Select(c => c.Text).ToArray();

            controlModel.Metadata["Count"] = items.Length;
            controlModel.Metadata["Items"] = items;
            controlModel.Metadata["MultiSelect"] = MultiSelect;
            controlModel.Metadata["Columns"] = columns;
            controlModel.Metadata["View"] = View.ToString();
        }

        #endregion IControlEx Implementation

        #region protected/private Methods
        protected void Refresh()
        {
            lock (SyncRoot)
            {
                VirtualListViewColumn[] columns = RefreshColumns();
                RefreshItems(columns);
                mIsDirty = false;
            }
        }

        protected virtual VirtualListViewItem[] RefreshItems(VirtualListViewColumn[] columns)
        {
            ArrayList items = new ArrayList();

            int count = mVirtualListView.GetItemCount(ref mObjectId);
            for (int i = 0; i < count; i++)
            {
                string text = mVirtualListView.GetItemText(ref mObjectId, i);
                string[] subItems = mVirtualListView.GetSubItemText(ref mObjectId, i);
                VirtualListViewItem item = new VirtualListViewItem(this, mVirtualListView, mObjectId, i, text, subItems, mLastUpdate);
                items.Add(item);
            }
            mItems = (VirtualListViewItem[])items.ToArray(typeof(VirtualListViewItem));
            return mItems;
        }

        protected virtual VirtualListViewColumn[] RefreshColumns()
        {
            ArrayList columns = new ArrayList();
            string[] columnText = mVirtualListView.GetColumns(ref mObjectId);

            int j = -1;
            foreach (string text in columnText)
            {
                j++;
                columns.Add(new VirtualListViewColumn(this, j, text, mLastUpdate));
            }

            mColumns = (VirtualListViewColumn[])columns.ToArray(typeof(VirtualListViewColumn));
            return mColumns;
        }

        private bool ItemClickedEventHandler(int itemIndex)
        {
            FireEvent(ItemClickedEvent, new ListViewTargetEventArgs(GetItem(itemIndex)));
            return false;
        }

        private bool ItemDoubleClickedEventHandler(int itemIndex)
        {
            FireEvent(ItemDoubleClickedEvent, new ListViewTargetEventArgs(GetItem(itemIndex)));
            return false;
        }

        private bool ItemSelectedEventHandler(int itemIndex)
        {
            FireEvent(ItemSelectedEvent, new ListViewTargetEventArgs(GetItem(itemIndex)));
            return false;
        }

        private bool ItemsActivatedEventHandler()
        {
            FireEvent(ItemsActivatedEvent, EventArgs.Empty);
            return false;
        }

        private IListViewTargetItem GetItem(int index)
        {
            if (mIsDirty)
            {
                Refresh();
            }

            if (index < 0 || index >= mItems.Length)
            {
                return null;
            }
            return (IListViewTargetItem)mItems[index];
        }

        protected bool ListContentChangedEventHandler()
        {
            mLastUpdate = Guid.NewGuid();
            mIsDirty = true;
            RaiseUpdatedOnIdle();
            return false;
        }

        protected virtual void RaiseUpdated(Object sender, EventArgs args)
        {
            Process.Idle -= RaiseUpdated;
            mRaiseUpdatedOnIdle = false;
            OnUpdated(EventArgs.Empty);
        }
        protected virtual void RaiseUpdatedOnIdle()
        {
            if (mRaiseUpdatedOnIdle == false)
            {
                Process.Idle += RaiseUpdated;
                mRaiseUpdatedOnIdle = true;
            }
        }
        protected virtual void OnUpdated(EventArgs args)
        {
            FireEvent(UpdatedEvent, args);
        }
        #endregion protected/private Methods
    }
#endregion VirtualListViewTarget
#region VirtualListViewItem
    public class VirtualListViewItem : RaltaRix.Adapters.Targets.IListViewTargetItem
    {
        private readonly VirtualListView mParent;
        private ObjectUri mParentId;
        private readonly IVirtualListView mListView;
        private readonly int mIndex;
        private readonly string mText;
        private readonly string[] mSubItems;
        private readonly Guid mLastUpdate;

        public VirtualListViewItem(VirtualListView parent, IVirtualListView mListView, ObjectUri parentId, int index, string text, string[] subItems, Guid lastUpdate)
        {
            mParent = parent;
            this.mListView = mListView;
            mParentId = parentId;
            mIndex = index;
            mText = text;
            mSubItems = subItems;
            mLastUpdate = lastUpdate;
        }

        public bool IsSelected
        {
            get
            {
                return Selected;
            }
        }

        public int Index
        {
            get
            {
                return mIndex;
            }
        }
    
        public IListViewTarget ListView
        {
            get
            {
                return mParent;
            }
        }

        public string Text
        {
            get
            {
                return mText;
            }
        }

        public string[] SubItems
        {
            get
            {
                if (mParent.LastUpdate != mLastUpdate)
                {
                    throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");
                }

                return mSubItems;
            }
        }

        public bool Selected
        {
            get
            {
                if (mParent.LastUpdate != mLastUpdate)
                {
                    throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");
                }

                bool retValue = mListView.IsItemSelected(ref mParentId, Index);

                return retValue;
            }
        }

        public void Deselect()
        {
            mListView.SetSelected(ref mParentId, Index, false);
        }
        
        public void EnsureVisible()
        {
            mListView.EnsureVisible(ref mParentId, Index);
        }

        public void PerformClick()
        {
            mListView.ClickItem(ref mParentId, Index);
        }
        
        public void PerformDoubleClick()
        {
            mListView.DoubleClickItem(ref mParentId, Index);
        }
    
        public void PerformSubItemClick(int index)
        {
            mListView.ClickSubItem(ref mParentId, Index, index);
        }
        
        public void PerformSubItemDoubleClick(int index)
        {
            throw new NotSupportedException();
        }
        
        public void Select()
        {
            mListView.SetSelected(ref mParentId, Index, true);
        }

        public void ShowContextMenu()
        {
            mListView.ShowItemContextMenu(ref mParentId, Index);
        }
        
        public void PerformRightClick()
        {
            mListView.RightClickItem(ref mParentId, Index);
        }
        
        public string FullText
        {
            get
            {
                if (mParent.LastUpdate != mLastUpdate)
                {
                    throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");
                }

                return string.Join(",", mSubItems);
            }
        }

    }
#endregion VirtualListViewItem
#region VirtualListViewColumn
    public class VirtualListViewColumn :  RaltaRix.Adapters.Targets.IListViewTargetColumn
    {
        private readonly VirtualListView mListView;
        private readonly string mText;
        private readonly int mIndex;
        private readonly Guid mLastUpdate;
        public VirtualListViewColumn(VirtualListView listView, int index, string text, Guid lastUpdate)
        {
            mListView = listView;
            mIndex = index;
            mText = text;
            mLastUpdate = lastUpdate;
        }

        public int Index
        {
            get
            {
                if (mListView.LastUpdate != mLastUpdate)
                {
                    throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");
                }

                return mIndex;
            }
        }

        public string Text
        {
            get
            {
                if (mListView.LastUpdate != mLastUpdate)
                {
                    throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");
                }

                return mText;
            }
        }
    }
#endregion VirtualListViewColumn
}
