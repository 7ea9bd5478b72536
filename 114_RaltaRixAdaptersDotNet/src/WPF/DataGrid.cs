using System.ComponentModel;
using System.Drawing;

using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.DotNet.Interfaces;

namespace RaltaRix.Adapters.DotNet.WPF
{
    /// <summary>
    /// .NET <see cref="System.Windows.Controls.DataGrid"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.DataGridDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class DataGrid : VirtualGrid, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.DataGrid"/> object.
        /// </summary>
        protected IWPFDataGrid mWPFControl = null;

        /// <see cref="VirtualControl.Initialize(IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFDataGrid)VirtualControl.GetIVirtualControl( virtualControls );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }
    } //class
}
