using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    [ToolboxBitmap(typeof(ListBox))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualListBoxDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualListBox : VirtualListControl, IListBoxTarget
    {
        private IVirtualListBox mVirtualListBox;

        #region IVirtualTarget Implementation

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualListBox = (IVirtualListBox)GetIVirtualControl(virtualControls); ;
            base.Initialize(uri, virtualControls, container);
        }

        #endregion IVirtualTarget Implementation

        #region ILabelLookupTarget Implementation

        public override string Value
        {
            get
            {
                string retValue;
                int[] indexes;

                indexes = SelectedIndices;

                if (indexes.Length == 0)
                {
                    return string.Empty;
                }
                retValue = string.Empty;

                string[] items = GetItems(false);

                for (int i = 0; i < indexes.Length; i++)
                {
                    if (i > 0)
                    {
                        retValue += ",";
                    }
                    
                    retValue += items[indexes[i]];
                }
                
                return retValue;
            }
        }

        #endregion ILabelLookupTarget Implementation

        #region IListBoxTarget Implementation
        
        public void SetSelected(int index, bool value)
        {
            mVirtualListBox.SetSelected(ref mObjectId, index, value);
        }
        
        public void PerformClick(int index)
        {
            mVirtualListBox.PerformClick(ref mObjectId, index);
        }
        
        public void PerformDoubleClick(int index)
        {
            mVirtualListBox.PerformDoubleClick(ref mObjectId, index);
        }
        
        public void EnsureVisible(int index)
        {
            mVirtualListBox.EnsureVisible(ref mObjectId, index);
        }
        
        #endregion

        #region Properties
        
        public virtual bool MultiSelect
        {
            get
            {
                return mVirtualListBox.GetMultiSelect(ref mObjectId);
            }
        }
        
        public virtual int Count
        {
            get
            {
                return mVirtualListBox.GetCount(ref mObjectId);
            }
        }
        
        public virtual int[] SelectedIndices
        {
            get
            {
                return mVirtualListBox.GetSelectedIndices(ref mObjectId);
            }
            set
            {
                foreach (int index in value)
                {
                    mVirtualListBox.SetSelectedIndex(ref mObjectId, index);
                }
            }
        }
        #endregion Properties

        #region IControlEx Implementation

        public override void AddControlMetadata(Torrovio.RaltaRix.Models.Application.ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException("controlModel");

            base.AddControlMetadata(controlModel);

            controlModel.Metadata["Count"] = Count;
            controlModel.Metadata["Items"] = Items;
            controlModel.Metadata["MultiSelect"] = MultiSelect;
        }

        #endregion IControlEx Implementation
    }
}
