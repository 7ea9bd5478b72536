/*
 * Hosts a text box and a button as the grid's editing control for message cells. The button opens
 * a MessageForm with the current text and copies the result back on OK. When the text box loses
 * focus, its text is written straight into the parent MessageManifestForm's
 * LocalMessageDefinitions at the stored row index. The remaining members fulfil
 * IDataGridViewEditingControl by storing the grid, row index and changed flag the grid assigns.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using RaltaRix.Diagnostics;

#endregion

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    internal class MessageEditingControl : UserControl, IDataGridViewEditingControl
    {
        private readonly TextBox mTextBox = new TextBox();
        private readonly Button mButton = new Button();
        private DataGridView dataGridView;
        private bool valueChanged;
        private int rowIndex;

        public MessageEditingControl()
        {
            // Docking gives a default arrangement, with the text box filling and the button on the
            // right; MessageCell and DataGridViewHelper then set explicit widths and locations.
            mTextBox.Dock = DockStyle.Fill;
            mButton.Dock = DockStyle.Right;
            Controls.Add(mTextBox);
            Controls.Add(mButton);

            // The lost-focus handler depends on dataGridView and rowIndex, which the grid sets
            // through the interface properties when editing begins.
            mButton.Click += MessageEditingControlButtonClickHanlder;
            mTextBox.LostFocus += TextBoxLostFocusHandler;
        }

        public TextBox TextBox
        {
            get
            {
                return mTextBox;
            }
        }

        public Button Button
        {
            get
            {
                return mButton;
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                return mTextBox.Text;
            }
            set
            {
                // Non-string values are ignored and the current text stays as it is.
                if (value is string)
                {
                    mTextBox.Text = value as string;
                }
            }
        }

        public object GetEditingControlFormattedValue(
            DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(
            DataGridViewCellStyle dataGridViewCellStyle)
        {
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public bool EditingControlWantsInputKey(
            Keys key, bool dataGridViewWantsInputKey)
        {
            // Left and Right stay with the text box so the caret can move inside the message
            // instead of the grid changing cell; other keys go to the grid whenever it wants them.
            if (key == Keys.Left)
            {
                return true;
            }

            if (key == Keys.Right)
            {
                return true;
            }

            return !dataGridViewWantsInputKey;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get
            {
                return Cursor;
            }
        }

        #region Event Handlers

        private void MessageEditingControlButtonClickHanlder(object sender, EventArgs e)
        {
            var messageForm = new MessageForm(mTextBox.Text)
                                  {
                                      StartPosition = FormStartPosition.CenterParent
                                  };
            // The dialog is modal and owned by the top-level form. A result other than OK leaves
            // the text unchanged, and focus returns to the text box either way.
            DialogResult result = messageForm.ShowDialog(TopLevelControl);

            if (result == DialogResult.OK)
            {
                mTextBox.Text = messageForm.MessageText;
            }

            mTextBox.Focus();
        }

        private void TextBoxLostFocusHandler(object sender, EventArgs e)
        {
            // The grid must sit directly on a MessageManifestForm; otherwise losing focus throws.
            var messageManifestForm = dataGridView.Parent as MessageManifestForm;

            if (messageManifestForm == null)
            {
                throw new ApplicationException(
                    "MessageEditingControl.TextBoxLostFocusHandler() - the parent form of the datagridview is null");
            }

            MessageDefinitionCollection messageCollection = messageManifestForm.LocalMessageDefinitions;
            // The grid row index is used directly as the collection index, so grid rows must be in
            // the same order as the collection.
            messageCollection[rowIndex].Message = mTextBox.Text;
        }

        #endregion

    }
}
