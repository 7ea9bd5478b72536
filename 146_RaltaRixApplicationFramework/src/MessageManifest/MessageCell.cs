/*
 * Makes the message column's cells edit through a MessageEditingControl. EditType tells the grid
 * which control to create. InitializeEditingControl fills that control with the cell's text and
 * places its text box and a 30-pixel button side by side within the message column's cell width,
 * as measured by DataGridViewHelper. ResizeGrid repeats the same layout when the grid size
 * changes.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Diagnostics;

#endregion

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    internal class MessageCell : DataGridViewTextBoxCell
    {
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
            DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Let the DataGridViewTextBoxCell type handle the editing control scenario.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            // Grab a reference to the hosted control and customize it.
            MessageEditingControl messageEditingControl =
                DataGridView.EditingControl as MessageEditingControl;

            // The grid creates its editing control from EditType, so any other control type here
            // is traced and then thrown.
            if (messageEditingControl == null)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                                    "MessageCell.InitializeEditingControl() - messageEditingControl is null");

                throw new ApplicationException(
                    "MessageCell.InitializeEditingControl() - messageEditingControl is null");
            }

            messageEditingControl.Dock = DockStyle.Fill;
            Rectangle columnRect = DataGridViewHelper.GetColumnCellRectangle(DataGridView,
                                                                             DataGridViewHelper.
                                                                                 MESSAGE_COLUMN_NAME);
            messageEditingControl.Button.Text = "...";
            messageEditingControl.Button.Width = 30;
            // The cell value is cast directly: a null value leaves the text box empty, and a
            // non-string value throws InvalidCastException.
            messageEditingControl.TextBox.Text = (string) Value;
            // Example: a 200-pixel message cell leaves the text box 170 pixels wide and puts the
            // button at x = 170.
            messageEditingControl.TextBox.Width = columnRect.Width - messageEditingControl.Button.Width;
            messageEditingControl.Controls.Add(messageEditingControl.TextBox);
            messageEditingControl.Controls.Add(messageEditingControl.Button);
            messageEditingControl.TextBox.Location = new Point(0, 0);
            messageEditingControl.Button.Location = new Point(messageEditingControl.TextBox.Width, 0);
        }

        public override Type EditType
        {
            get
            {
                return typeof(MessageEditingControl);
            }
        }

        /// <summary>
        /// Gets the value type of the cell--string.
        /// </summary>
        public override Type ValueType
        {
            get
            {
                return typeof(string);
            }
        }
    }
}
