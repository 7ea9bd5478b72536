/*
 * Grid designer that lets the control be moved and resized from every edge at design time.
 */
using System.Windows.Forms.Design;
using JetBrains.Annotations;

namespace Torrovio.Design.Designers
{    public class CustomDataGridViewDesigner : ControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get => SelectionRules.LeftSizeable | SelectionRules.RightSizeable | SelectionRules.TopSizeable | SelectionRules.BottomSizeable | SelectionRules.Moveable;
        }
    }
}
