/*
 * A toolbar drop-down item that adds combo-box behaviour to a toolbar item. Initialize picks the
 * combo-box interface out of the supplied virtual controls. The selection, count and item list are
 * then read through that interface with the inherited object id.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder
{
    [Designer("RaltaRix.Adapters.PowerBuilder.Design.ToolBarDropDownItemTargetDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class ToolBarDropDownItemTarget : ToolBarItemTarget, IComboBoxTarget
    {
        private IVirtualComboBox mVirtualComboBox;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // The cast throws InvalidCastException if the chosen virtual control is not a combo
            // box. The interface is taken before the base setup runs.
            mVirtualComboBox = (IVirtualComboBox)VirtualControl.GetIVirtualControl(virtualControls);
            
            base.Initialize(uri, virtualControls, container);
        }

        public event EventHandler SelectedIndexChanged = null;

        public event EventHandler Updated = null;

        public int SelectedIndex
        {
            get => mVirtualComboBox.GetSelectedIndex(ref mObjectId);
            set => mVirtualComboBox.SetSelectedIndex(ref mObjectId, value);
        }

        public int Count => mVirtualComboBox.GetCount(ref mObjectId);

        public string[] GetItems(bool gdi) => mVirtualComboBox.GetItems(ref mObjectId);
    }
}
