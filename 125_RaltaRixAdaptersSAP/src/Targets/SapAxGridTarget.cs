/*
 * Adds cell-button clicks to VirtualGrid by keeping the SAP Ax grid interface taken from the
 * virtual controls at initialization.
 */
using System.ComponentModel;
using RaltaRix.Adapters.SAP.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// Represents an SAP Ax Grid target.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapAxGridDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapAxGridTarget : VirtualGrid, IVirtualSAPAxGridTarget, IGridTarget
    {
        private IVirtualSAPAxGrid mVirtualAxGrid;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // The interface is cached before base.Initialize, and the cast throws if the control
            // chosen by GetIVirtualControl lacks IVirtualSAPAxGrid.
            mVirtualAxGrid = (IVirtualSAPAxGrid)VirtualControl.GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        ///<summary>
        /// Triggers the action button contained in a cell.
        ///</summary>
        public void ClickCellButton(int row, int column)
        {
            // Row and column pass unchanged to the broker interface with the inherited object id,
            // and calling this before Initialize finds mVirtualAxGrid null.
            mVirtualAxGrid.ClickCellButton(ref mObjectId, row, column);
        }
    }
}
