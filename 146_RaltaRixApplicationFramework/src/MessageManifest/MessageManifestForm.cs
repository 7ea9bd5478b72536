/*
 * Modal editor for a MessageDefinitionCollection. The grid is bound to a clone of the collection
 * passed in, so every add, remove and cell edit touches only that copy. mSavedMessages starts as
 * the caller's original and is replaced by a fresh clone of the copy only when the user closes
 * with OK or agrees to save before exporting. Show returns mSavedMessages, so a cancelled session
 * hands back the untouched original. Cell validation keeps each Code non-empty and unique, closing
 * with Cancel asks before discarding changes, and Export writes the grid's contents as CSV.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    public class MessageManifestForm : Form
    {
        /// <summary>
        /// The form grows by 10% of the screen for each full 5 definitions, but never beyond 80% of
        /// the screen width or 70% of its height.
        /// </summary>
        private const double FORM_WIDTH_PERCENT_MAX = .8;
        private const double FORM_HEIGHT_PERCENT_MAX = .7;
        private const int FORM_INCREASE_THRESHOLD = 5;
        private const double FORM_INCREASE_PERCENTAGE_PER_THRESHOLD = .1;

        /// <summary>
        /// Working copy bound to the grid. It is readonly, so it stays the same instance for the
        /// form's lifetime, and Save copies out of it rather than replacing it.
        /// </summary>
        private readonly MessageDefinitionCollection mLocalMessageDefinitionCollection;
        /// <summary>
        /// What Show hands back: the caller's collection until Save replaces it with a clone of the
        /// working copy.
        /// </summary>
        private MessageDefinitionCollection mSavedMessages;
        private const string DEFAULT_MESSAGE_MANIFEST_FILE = "MessageManifest";

        private System.ComponentModel.IContainer components;
        private Button btnExport;
        private Button btnCancel;
        private DataGridView dgvMessageDefinitions;
        private Button btnAdd;
        private Button btnOk;
        private Button btnRemove;
        private Button btnShowTestDialog;

        public MessageDefinitionCollection LocalMessageDefinitions
        {
            get { return mLocalMessageDefinitionCollection; }
        }

        public MessageManifestForm(MessageDefinitionCollection messageDefinitionCollection)
        {
            if (messageDefinitionCollection == null) throw new ArgumentNullException("messageDefinitionCollection");

            InitializeComponent();

            var screen = Screen.FromControl(this);
            // Assuming an integer Count, this is whole-number division. For example, 12
            // definitions give 12/5 = 2, so 0.2. On a 1920×1080 screen the height may then grow by
            // 216, capped at 756, and the width by 384, capped at 1536. Fewer than 5 definitions
            // give no growth.
            double screenChangePercentage = (messageDefinitionCollection.Count/FORM_INCREASE_THRESHOLD)*FORM_INCREASE_PERCENTAGE_PER_THRESHOLD;
            var desiredHeightIncrease = (int)(screenChangePercentage * screen.Bounds.Height);
            var desiredWidthIncrease = (int)(screenChangePercentage * screen.Bounds.Width);
            Height = (int) Math.Min((screen.Bounds.Height * FORM_HEIGHT_PERCENT_MAX), (Height + desiredHeightIncrease));
            Width= (int) Math.Min((screen.Bounds.Width * FORM_WIDTH_PERCENT_MAX), (Width + desiredWidthIncrease));

            mSavedMessages = messageDefinitionCollection;
            // Edits go to this clone, so the caller's collection is left as it was if the dialog
            // is cancelled.
            mLocalMessageDefinitionCollection = (MessageDefinitionCollection) messageDefinitionCollection.Clone();
            InitDataGridView();
        }

        public static MessageDefinitionCollection Show(MessageDefinitionCollection messageDefinitionCollection)
        {
            if (messageDefinitionCollection == null) throw new ArgumentNullException("messageDefinitionCollection");

            // The return sits inside the using block, after ShowDialog, by which time FormClosing
            // has already decided whether to Save.
            using (var f = new MessageManifestForm(messageDefinitionCollection))
            {
                f.ShowDialog();
                return f.mSavedMessages;

            }
        }

        private bool IsDirty()
        {
            // Whether an unchanged copy counts as clean depends on
            // MessageDefinitionCollection.Equals.
            return !mLocalMessageDefinitionCollection.Equals(mSavedMessages);
        }

        private void Save()
        {
            // Cloning again keeps later grid edits from reaching the collection that Show returns.
            mSavedMessages = (MessageDefinitionCollection) mLocalMessageDefinitionCollection.Clone();
        }

        private bool IsValidGrid()
        {
            var result = true;

            // Stops at the first definition whose Code is null or empty; an empty collection
            // counts as valid.
            foreach (MessageDefinition messageDefinition in mLocalMessageDefinitionCollection)
            {
                if (String.IsNullOrEmpty(messageDefinition.Code))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        private void ToggleExportAndRemoveAndShowTestDialogButton()
        {
            // Export, Remove and Show Test Dialog all need at least one row, so all three follow
            // the same row count.
            btnRemove.Enabled = dgvMessageDefinitions.RowCount > 0;
            btnExport.Enabled = btnRemove.Enabled;
            btnShowTestDialog.Enabled = btnRemove.Enabled;
        }

        private string ExtractDataGridViewCells()
        {
            var stringBuilder = new StringBuilder();
            var columns = dgvMessageDefinitions.Columns.Cast<DataGridViewColumn>();
            // Writes one line of quoted header texts followed by one line per row, for example
            // "Code","Caption" then "E1","Title". A null cell value becomes "".
            stringBuilder.AppendLine(string.Join(",", columns.Select(column => "\"" + column.HeaderText + "\"").ToArray()));
            foreach (DataGridViewRow row in dgvMessageDefinitions.Rows)
            {
                var cells = row.Cells.Cast<DataGridViewCell>();
                stringBuilder.AppendLine(string.Join(",", cells.Select(cell => "\"" + cell.Value + "\"").ToArray()));
            }

            return stringBuilder.ToString();
        }

        private void InitDataGridView()
        {
            DataGridViewHelper.SetupHeader(dgvMessageDefinitions);

            // With AutoGenerateColumns off, the grid shows only columns already defined on it, so
            // a column named CodeColumn must exist before this runs. It is also looked up by name
            // in CellValidating.
            dgvMessageDefinitions.AutoGenerateColumns = false;
            // With no trailing blank row, grid row indexes match collection indexes, which
            // btnRemove_Click and btnShowTestDialog_Click rely on.
            dgvMessageDefinitions.AllowUserToAddRows = false;
            dgvMessageDefinitions.Columns["CodeColumn"].Frozen = true;
            dgvMessageDefinitions.DataSource = mLocalMessageDefinitionCollection;
            Load += FormLoadedHandler;
        }

        private void FormLoadedHandler(object sender, EventArgs e)
        {
            // Resize is subscribed only once the form has loaded, so the size changes made in the
            // constructor do not call ResizeGrid.
            dgvMessageDefinitions.Resize += GridResizeHandler;
            ActiveControl = dgvMessageDefinitions;
        }

        private void MessageManifestForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            // btnOk and btnCancel set DialogResult, and closing a modal form with its close box
            // also yields Cancel. The final branch therefore runs only for any other result.
            if (DialogResult == DialogResult.OK)
            {
                if (IsDirty())
                {
                    Save();
                }
            }
            else if (DialogResult == DialogResult.Cancel)
            {
                // Commits the cell still being typed in, so IsValidGrid and IsDirty see its value
                // rather than the last committed one.
                if (dgvMessageDefinitions.IsCurrentCellDirty)
                {
                    dgvMessageDefinitions.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
                if (!IsValidGrid())
                {
                    MessageBox.Show("The Code can't be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    e.Cancel = false;
                    return;
                }

                if (IsDirty())
                {
                    DialogResult dr = MessageBox.Show("Are you sure you want to exit without saving?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    // Answering No cancels the close and keeps the dialog open with its edits.
                    e.Cancel = (dr == DialogResult.No);
                }
            }
            else
            {
                throw new ApplicationException("Unexpected DialogResult: " + DialogResult);
            }
        }

        private void dgvMessageDefinitions_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Only the Code column is checked; other columns accept any value.
            if (dgvMessageDefinitions.Columns[e.ColumnIndex].Name != "CodeColumn")
                return;

            var code = e.FormattedValue as string;
            if (String.IsNullOrEmpty(code))
            {
                MessageBox.Show("Code cannot be empty.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Setting e.Cancel keeps focus in the cell until a valid value is entered.
                e.Cancel = true;
                return;
            }

            var rows = dgvMessageDefinitions.Rows;
            // Compares the proposed text with the committed Code of every other row, ignoring
            // case, so "E1" is rejected when "e1" exists.
            for (var i = 0; i < rows.Count; i++)
            {
                if (i != e.RowIndex)
                {
                    var value = rows[i].Cells[e.ColumnIndex].Value as string;
                    if (value != null && String.Equals(code, value, StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show(String.Format("Code: '{0}' already exists.", code), "Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            var result = DialogResult.OK;

            // Only saved data is exported, so unsaved edits must be saved first. Answering No ends
            // the click without exporting, and an empty Code stops the export before Save.
            if (IsDirty())
            {
                result = MessageBox.Show("Changes must be saved before exporting.  Would you like to save changes now?","Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.No)
                {
                    return;
                }

                if (dgvMessageDefinitions.IsCurrentCellDirty)
                {
                    dgvMessageDefinitions.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
                if (!IsValidGrid())
                {
                    MessageBox.Show("The Code can't be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                Save();
            }

            var saveFileDialog = new SaveFileDialog
            {
              Filter = "csv file|*.csv",
              Title = "Save to a CSV file",
              FileName = DEFAULT_MESSAGE_MANIFEST_FILE
            };

            result = saveFileDialog.ShowDialog();
            // The filter has a single entry, so FilterIndex 1 is the CSV case. OpenFile creates
            // the chosen file or overwrites an existing one.
            if (result == DialogResult.OK && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                var myStreamReader = (FileStream)saveFileDialog.OpenFile();
                var myFilterIndex = saveFileDialog.FilterIndex;
                switch (myFilterIndex)
                {
                    case 1:
                        try
                        {
                            // Cells are written as UTF-8 bytes. A failure is traced and published,
                            // and the stream is still closed afterwards.
                            var myString = ExtractDataGridViewCells();
                            var myByte = new UTF8Encoding(true).GetBytes(myString);
                            myStreamReader.Write(myByte, 0, myByte.Length);
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "MessageManifestForm.btnExport_Click() - Failed to save the Message Manifest cells.");
                            Diagnostic.PublishException(ex);
                        }
                        break;
                    default:
                        break;
                }
                myStreamReader.Close();
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Adding to the bound working copy is what creates the grid row, which is expected to
            // appear last.
            mLocalMessageDefinitionCollection.Add(new MessageDefinition());
            
            var newRowIndex = dgvMessageDefinitions.RowCount-1;
            if (newRowIndex >= 0)
            {
                // The first cell of the new row is made current and opened for editing so the user
                // types straight into it. An empty Code is then caught by CellValidating.
                dgvMessageDefinitions.CurrentCell = dgvMessageDefinitions.Rows[newRowIndex].Cells[0];
                dgvMessageDefinitions.BeginEdit(true);
                ToggleExportAndRemoveAndShowTestDialogButton();
            }
        }

        private void GridResizeHandler(object sender, EventArgs e)
        {
            try
            {
                DataGridViewHelper.ResizeGrid(dgvMessageDefinitions);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "MessageManifestForm.GridResizeHandler() - Error resizing column.");
                Diagnostic.PublishException(ex);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (dgvMessageDefinitions.CurrentRow == null) return;
            
            // The grid row index is used directly as the collection index, which holds because the
            // grid is bound to this collection and has no extra new-row line.
            var index = dgvMessageDefinitions.CurrentRow.Index;
            var currentMessageDefinition = mLocalMessageDefinitionCollection[index];
            
            var result = MessageBox.Show("Are you sure you want to delete the message definition with Code: " + currentMessageDefinition.Code + " ?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (result == DialogResult.Yes)
            {
                mLocalMessageDefinitionCollection.RemoveAt(index);
                ToggleExportAndRemoveAndShowTestDialogButton();

            }
        }

        private void btnShowTestDialog_Click(object sender, EventArgs e)
        {
            if (dgvMessageDefinitions.CurrentRow == null) return;

            // Reads the working copy, so unsaved edits can be previewed. A null or empty Message
            // or Caption is shown as an empty string.
            var currMessageDefinition = mLocalMessageDefinitionCollection[dgvMessageDefinitions.CurrentRow.Index];

            var messageString = "";
            var captionString = "";
            
            if (!string.IsNullOrEmpty(currMessageDefinition.Message))
            {
                messageString = currMessageDefinition.Message;
            }
            
            if (!string.IsNullOrEmpty(currMessageDefinition.Caption))
            {
                captionString = currMessageDefinition.Caption;
            }
            var msgBoxIcon = MessageDefinitionHelper.ConvertRaltaRixMessageBoxIcon(currMessageDefinition.MessageBoxIcon);
            // Uses MessageBox directly, whereas MessageManifest.ShowMessage goes through
            // MessageDialog.
            MessageBox.Show(messageString, captionString, currMessageDefinition.MessageBoxButton, msgBoxIcon, currMessageDefinition.MessageBoxDefaultButton);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnOk and btnCancel carry DialogResult values, so clicking either closes the modal form
        /// with that result and runs MessageManifestForm_FormClosing. EditOnEnter starts editing as
        /// soon as a cell is entered.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnExport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dgvMessageDefinitions = new System.Windows.Forms.DataGridView();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnShowTestDialog = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMessageDefinitions)).BeginInit();
            this.SuspendLayout();

            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExport.Location = new System.Drawing.Point(242, 272);
            this.btnExport.Margin = new System.Windows.Forms.Padding(2);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(61, 24);
            this.btnExport.TabIndex = 0;
            this.btnExport.Text = "Export...";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);

            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(816, 272);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            this.dgvMessageDefinitions.AllowUserToResizeRows = false;
            this.dgvMessageDefinitions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvMessageDefinitions.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvMessageDefinitions.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
            this.dgvMessageDefinitions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMessageDefinitions.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvMessageDefinitions.GridColor = System.Drawing.SystemColors.Control;
            this.dgvMessageDefinitions.Location = new System.Drawing.Point(9, 10);
            this.dgvMessageDefinitions.Margin = new System.Windows.Forms.Padding(2);
            this.dgvMessageDefinitions.MultiSelect = false;
            this.dgvMessageDefinitions.Name = "dgvMessageDefinitions";
            this.dgvMessageDefinitions.RowHeadersVisible = false;
            this.dgvMessageDefinitions.RowTemplate.Height = 24;
            this.dgvMessageDefinitions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvMessageDefinitions.Size = new System.Drawing.Size(862, 254);
            this.dgvMessageDefinitions.TabIndex = 2;
            this.dgvMessageDefinitions.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvMessageDefinitions_CellValidating);

            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(9, 272);
            this.btnAdd.Margin = new System.Windows.Forms.Padding(2);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(56, 24);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);

            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(754, 272);
            this.btnOk.Margin = new System.Windows.Forms.Padding(2);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(56, 24);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;

            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(70, 272);
            this.btnRemove.Margin = new System.Windows.Forms.Padding(2);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(56, 24);
            this.btnRemove.TabIndex = 5;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);

            this.btnShowTestDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnShowTestDialog.Location = new System.Drawing.Point(130, 272);
            this.btnShowTestDialog.Margin = new System.Windows.Forms.Padding(2);
            this.btnShowTestDialog.Name = "btnShowTestDialog";
            this.btnShowTestDialog.Size = new System.Drawing.Size(108, 24);
            this.btnShowTestDialog.TabIndex = 6;
            this.btnShowTestDialog.Text = "Show Test Dialog...";
            this.btnShowTestDialog.UseVisualStyleBackColor = true;
            this.btnShowTestDialog.Click += new System.EventHandler(this.btnShowTestDialog_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 312);
            this.Controls.Add(this.btnShowTestDialog);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.dgvMessageDefinitions);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExport);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 250);
            this.Name = "MessageManifestForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Message Definitions";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MessageManifestForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMessageDefinitions)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
