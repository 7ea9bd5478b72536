/*
 * Has the same effect as RENDABEXCommonListCtrlDesigner: it reports ListBox as the control type
 * and adds nothing else to WindowDesigner.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.RENDABEX.Design {
    public class RENDABEXListCtrlDesigner: WindowDesigner {

        //	Return the control type this adapter extends.
        public override System.Type GetControlType() {

            // The VirtualControl Target maps to the ListBox control...
            return typeof(ListBox);
        }
    }
}
