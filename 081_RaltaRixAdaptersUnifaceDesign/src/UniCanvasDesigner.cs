using RaltaRix.Adapters.Virtual.Design;
using Grid = RaltaRix.Adapters.Controls.Grid;
using System;

namespace RaltaRix.Adapters.Uniface.Design
{
    /// <summary>
    /// Designer for Uniface UniCanvas.
    /// </summary>
    public class UniCanvasDesigner : VirtualControlContainerWindowDesigner
	{
        #region Overrides

        /// <summary>
        /// The Type of the virtual control associated with this designer.
        /// </summary>
        public override Type GetControlType()
        {
            // Grid is the alias for RaltaRix.Adapters.Controls.Grid, so canvases link to that
            // shared control, not a Uniface-specific one.
            return typeof(Grid);
        }


        #endregion // Overrides
	}
}
