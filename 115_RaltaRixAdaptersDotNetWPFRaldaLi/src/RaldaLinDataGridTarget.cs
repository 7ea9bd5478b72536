/*
 * Target half of the data grid adapter. Initialize stores the virtual control found among the
 * supplied objects. Each later tooltip get or set is forwarded to that control together with this
 * object's mObjectId, row and column.
 */
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin
{
    [Designer("RaltaRix.Adapters.DotNet.WPF.RaldaLin.Design.RaldaLinDataGridDesigner,RaltaRix.Adapters.DotNet.WPF.RaldaLin.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class RaldaLinDataGridTarget : DataGrid, IRaldaLinDataGridTarget
    {
        protected IRaldaLinDataGrid mRaldaLinDataGrid;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, Adapters.Virtual.IVirtualControlContainer container)
        {
            base.Initialize(uri, virtualControls, container);
            // Base initialization runs first. This field is assigned only here, so
            // GetCellToolTipText and SetCellToolTipText depend on Initialize having been called.
            mRaldaLinDataGrid = (IRaldaLinDataGrid) VirtualControl.GetIVirtualControl(virtualControls);
        }
        
        public string GetCellToolTipText(int row, int column)
        {
            // mObjectId is passed by ref, so the call can update the stored id.
            return mRaldaLinDataGrid.GetCellToolTipText(ref mObjectId, row, column);
        }

        public void SetCellToolTipText(int row, int column, string value)
        {
            mRaldaLinDataGrid.SetCellToolTipText(ref mObjectId, row, column, value);
        }
    }
}
