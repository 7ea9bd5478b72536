/*
 * A drop-down list that a GoDiagram view can host as an in-place editor for a block. The
 * DropDownList style allows picking only existing items, with no free text. It keeps its GoControl
 * and view references, and EndEdit just closes the list.
 */
using Northwoods.Go;
using System.Windows.Forms;
using System.ComponentModel;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    [ToolboxItem(false)]
    public class ComboBoxControl : ComboBox, IGoControlObject, IEditControl
    {
        private GoControl mGoControl;
        private AutomationDesignerControl mView;

        public ComboBoxControl()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        #region IGoControlObject Members

        public GoControl GoControl
        {
            get { return mGoControl; }
            set
            {
                if (mGoControl != value)
                {
                    mGoControl = value;
                }
            }
        }

        #endregion
        
        #region GoView Property

        public GoView GoView
        {
            get { return mView; }
            // Any view that is not an AutomationDesignerControl is stored as null, so the getter
            // then returns null.
            set { mView = value as AutomationDesignerControl; }
        }

        public bool EndEdit()
        {
            DroppedDown = false;
            // Closing the list is the only step needed to end editing, so this always reports
            // success.
            return true;            
        }

        #endregion
    }
}
