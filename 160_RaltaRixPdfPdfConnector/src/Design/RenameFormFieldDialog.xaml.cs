/*
 * Shows a modal dialog for renaming a form field; the static RenameField opens it and writes the
 * new name back only when it ends with Ok. The Add button, or the Enter key, checks the name with
 * the editor form's IsValidFieldName against the given tree node, and an invalid name keeps the
 * dialog open with an error. For a field with synchronized fields, the user must also confirm that
 * those fields will be added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix.Utils;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Rename the name for a form field. Used by DocumentTypeEditor.
    /// </summary>
    public partial class RenameFormFieldDialog : Window
    {
        private TreeViewItem mNode;
        private FormField mFormField;
        private DocumentTypeEditorForm mEditorForm;
        /// <summary>
        /// Set by the button handlers just before Close, and read by RenameField after ShowDialog
        /// returns.
        /// </summary>
        private FormResult mFormResult;

        private RenameFormFieldDialog(string name, TreeViewItem node, FormField formField, DocumentTypeEditorForm editorForm)
        {
            InitializeComponent();

            mNode = node;
            mFormField = formField;
            mEditorForm = editorForm;

            // The current name is shown fully selected, so typing replaces it straight away.
            txtName.Text = name;
            txtName.TextBox.Focus();
            txtName.TextBox.SelectAll();
        }


        /// <summary>
        /// The ref name is left unchanged unless the result is Ok; only then does it take the
        /// dialog's text.
        /// </summary>
        public static FormResult RenameField(ref string name, TreeViewItem node, FormField formField, DocumentTypeEditorForm editorForm)
        {
            var dlg = new RenameFormFieldDialog(name, node, formField, editorForm);
            dlg.ShowDialog();

            if (dlg.mFormResult != FormResult.Ok)
                return dlg.mFormResult;

            name = dlg.txtName.Text;

            return dlg.mFormResult;
        }

        #region Event Handlers
        //This is a non-standard Window, so we need to override this member to enable window dragging
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove works only while the left button is down, which is why it is called from
            // this handler.
            DragMove();
        }

        private void AddObjectDialog_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // The keys reuse the button handlers with null arguments, so Enter runs the
                    // same validation as Add and Escape cancels.
                    BtnAdd_Click(null, null);
                    break;
                case Key.Escape:
                    BtnCancel_Click(null, null);
                    break;
            }
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            mFormResult = FormResult.Cancel;
            Close();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            //Rebind on this click
            txtName.ErrorMsg = string.Empty;

            string errorMessage;
            // The name is checked against the tree node being renamed, and any rule break appears
            // as an error message under the box.
            if (mEditorForm.IsValidFieldName(txtName.Text, mNode, out errorMessage) == false)
            {
                txtName.ErrorMsg = errorMessage;
                return;	//Name is invalid, keep the dialog open.
            }

            // A field with no synchronized fields (null) skips the confirmation; cancelling the
            // prompt cancels the rename.
            if (mFormField?.SynchronizedFields != null)
            {
                if (MessageBox.Show($"This field has {mFormField.SynchronizedFields.Length} form field(s) synchronized with it. All synchronized form field(s) will also be added.", "Synchronized Form Field", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                {
                    mFormResult = FormResult.Cancel;
                    Close();
                    return;
                }
            }

            // Ok is reached only after the name is valid and any synchronized fields have been
            // confirmed.
            mFormResult = FormResult.Ok;
            Close();
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            //Rebind on this click
            txtName.ErrorMsg = string.Empty;

            string errorMessage;
            // Checking on focus loss shows the error early without closing the dialog; the check
            // in BtnAdd_Click still decides the result.
            if (mEditorForm.IsValidFieldName(txtName.Text, mNode, out errorMessage) == false)
            {
                txtName.ErrorMsg = errorMessage;
            }
        }
        #endregion //Event Handlers
    }
}
