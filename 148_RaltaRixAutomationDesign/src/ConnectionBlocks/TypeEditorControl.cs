/*
 * A TypeValueEditor exposed as a diagram control object: it holds the GoControl and the view that
 * host it, and it routes IEditControl.EndEdit to the base editor.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    using System.Windows.Forms;
    using Northwoods.Go;

    public class TypeEditorControl : TypeValueEditor, IGoControlObject, IEditControl
    {
        #region Constructor
        public TypeEditorControl()
        {
        }
        #endregion

        #region Public Properties
        private GoControl mGoControl;
        private AutomationDesignerControl mView;

        /// <summary>
        /// Gets and sets the GoControl reference.
        /// </summary>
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

        /// <summary>
        /// Gets and sets the GoView reference.
        /// </summary>
        public GoView GoView
        {
            get { return mView; }
            // Any view that is not an AutomationDesignerControl is stored as null, so the getter
            // then returns null.
            set { mView = value as AutomationDesignerControl; }
        }
        #endregion

        #region IEditControl
        bool IEditControl.EndEdit()
        {
            // The explicit implementation makes EndEdit called through IEditControl run the base
            // editor's EndEdit and return its result.
            return base.EndEdit();
        }
        #endregion
    }
}
