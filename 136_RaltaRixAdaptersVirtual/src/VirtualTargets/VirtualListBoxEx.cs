using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualListBoxDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualListBoxEx : VirtualListBox, IListControlExTarget
    {
        #region Private Data

        protected IVirtualListControlEx mVirtualListBoxEx;

        #endregion Private Data
        
        #region IVirtualTarget Implementation
        
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            base.Initialize(uri, virtualControls, container);

            foreach (object virtualControl in virtualControls)
            {
                mVirtualListBoxEx = virtualControl as IVirtualListControlEx;
                
                if (mVirtualListBoxEx != null)
                {
                    break;
                }
            }

            if (mVirtualListBoxEx == null)
            {
                throw new Exception("IVirtualListControlEx Not Found");
            }
        }
        
        #endregion IVirtualTarget Implementation
        #region IListBoxExTarget Implementation

        public override int Count
        {
            get
            {
                return CountEx(mVirtualListBoxEx);
            }
        }

        public override string[] Items
        {
            get
            {
                return ItemsEx(mVirtualListBoxEx);
            }
        }

        public string SelectedItem
        {
            get
            {
                return GetSelectedItemEx(mVirtualListBoxEx);
            }
            set
            {
                SetSelectedItemEx(mVirtualListBoxEx, value);
            }
        }
        #endregion
    }
}
