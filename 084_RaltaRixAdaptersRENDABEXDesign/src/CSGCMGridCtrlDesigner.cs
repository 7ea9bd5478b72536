/*
 * Designer whose only override reports Grid as the control type, leaving all other behaviour to
 * WindowDesigner.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.RENDABEX.Design {
    class CSGCMGridCtrlDesigner: WindowDesigner {

        //	Return the control type this adapter extends.
        public override System.Type GetControlType() {

            // The VirtualControl Target maps to the Grid control...
            return typeof(Grid);
        }

    }
}
