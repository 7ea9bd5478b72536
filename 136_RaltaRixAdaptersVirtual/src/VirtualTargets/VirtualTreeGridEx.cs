using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrovio.Remoting;

using RaltaRix.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    [ToolboxBitmap(typeof(TreeView))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualTreeGridExDesigner,"
        + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualTreeGridEx : VirtualTreeGrid, ITreeGridCellCheckBoxTarget
    {
        private IVirtualTreeGridCellCheckBox mVirtualTreeGridCellCheckBox;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // Base runs first here, so the tree-grid interface is in place before the checkbox
            // interface is looked up.
            base.Initialize(uri, virtualControls, container);

            // Scans every activated object. If several match, the last one is kept. If none
            // matches, the field stays null and GetChecked and SetChecked throw
            // NullReferenceException.
            foreach (object virtualControl in virtualControls)
            {
                if (virtualControl is IVirtualTreeGridCellCheckBox)
                    mVirtualTreeGridCellCheckBox = virtualControl as IVirtualTreeGridCellCheckBox;
            }
        }

        #region ITreeGridCellCheckBoxTarget Members

        public bool GetChecked(int row, int column, String path)
        {
            return this.mVirtualTreeGridCellCheckBox.GetCheckedPath(ref this.mObjectId, row, column, path);
        }

        public void SetChecked(int row, int column, bool value, String path)
        {
            this.mVirtualTreeGridCellCheckBox.SetCheckedPath(ref this.mObjectId, row, column, value, path);
        }

        #endregion
    }
}
