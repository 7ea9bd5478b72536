using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Torrovio.Studio.UI.Editors.UI.Editors
{
    /// <summary>
    /// The borderless window a type editor's drop-down control is shown in; it closes the drop-down when it loses
    /// the focus.
    /// </summary>
    public class DropDownEditor : Form
    {
        private readonly IWindowsFormsEditorService mEditorService;
        private Control mComponent;

        public DropDownEditor(IWindowsFormsEditorService editorService)
        {
            mEditorService = editorService ?? throw new ArgumentNullException(nameof(editorService));
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
        }

        /// <summary>
        /// The control shown; the window takes its size.
        /// </summary>
        public Control Component
        {
            get => mComponent;
            set
            {
                if (mComponent != null)
                {
                    Controls.Remove(mComponent);
                }

                mComponent = value;

                if (mComponent != null)
                {
                    ClientSize = mComponent.Size;
                    mComponent.Dock = DockStyle.Fill;
                    Controls.Add(mComponent);
                }
            }
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            mEditorService.CloseDropDown();
        }
    }
}
