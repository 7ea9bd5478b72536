/*
 * Dialog for editing a data table query string, listing the key provider's column names and
 * offering them for completion. The constructor creates a DataTableQueryKeyTokenizer and fills the
 * column list in sorted order. It then attaches Intellisense to the query box and validates the
 * initial text at once. Validation runs on open, on the Validate button and on OK: a failure shows
 * the error, colors the info box and disables OK, and any text edit re-enables OK and clears the
 * message. OK closes with DialogResult.OK only when the query validates.
 */
namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Collections.Generic;


    using RaltaRix.Design;
	using RaltaRix.Extensions;
	using RaltaRix.Automation;

    /// <summary>
    /// An editor form for a data table query.
    /// </summary>
    public class DataTableQueryEditorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tokenizer that checks the query text against the key provider.
        /// </summary>
        IKeyTokenizer mKeyTokenizer;
        /// <summary>
        /// Object the columns come from, passed to every validation call.
        /// </summary>
        object mKeyProvider;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.GroupBox gbxInformation;
        private System.Windows.Forms.TextBox txtInfo;
        private System.Windows.Forms.ListBox lstColumns;
        private System.Windows.Forms.GroupBox gbxColumns;
        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.GroupBox gbxQuery;

        public DataTableQueryEditorForm(object keyProvider, string query)
        {
            InitializeComponent();

            mKeyProvider = keyProvider;

            // Created by reflection from a fixed type; the cast throws if that type does not
            // implement IKeyTokenizer.
            mKeyTokenizer = (IKeyTokenizer)Activator.CreateInstance(typeof(DataTableQueryKeyTokenizer));

            txtQuery.Text = query;
            Icon = ApplicationMainFormIcon;

            string[] columns = GetColumnNames(keyProvider);

            lstColumns.Items.AddRange(columns);

            // Completion uses the same sorted names shown in the Columns list.
            Intellisense i = new Intellisense(txtQuery, columns);

            //Run a validation just for good measure.
            this.PerformValidate();
        }
        /// <summary>
        /// Read by the caller after OK; it returns the raw box text.
        /// </summary>
        public string QueryText
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.txtQuery.Text; }
        }
        private static string[] GetColumnNames(object keyProvider)
        {
            string[] columnNames = DataTableQueryKeyTokenizer.GetColumnNames(keyProvider);
            // Sorted in place, so the list box and completion both show names alphabetically.
            Array.Sort(columnNames);
            return columnNames;
        }
        /// <summary>
        /// Only the failure branch changes the color and disables OK. Resetting both is left to
        /// QueryTextChangedEventHandler, which runs on the next edit.
        /// </summary>
        private bool PerformValidate()
        {
            string error;

            bool valid = this.ValidateQuery(out error);

            if (valid)
            {
                this.txtInfo.Text = "The query is valid";
            }
            else
            {
                this.txtInfo.BackColor = System.Drawing.Color.Salmon;
                this.txtInfo.Text = error;
                this.btnOk.Enabled = false;
            }

            return valid;
        }
        /// <summary>
        /// Passes the current text and key provider to the tokenizer; errorMessage carries whatever
        /// message it reports.
        /// </summary>
        private bool ValidateQuery(out string errorMessage)
        {
            return this.mKeyTokenizer.Validate(this.txtQuery.Text, this.mKeyProvider, out errorMessage);
        }
        private void ValidateQueryClickEventHandler(object sender, EventArgs e)
        {
            PerformValidate();
        }
        /// <summary>
        /// btnOk has no DialogResult of its own, so this handler decides: an invalid query keeps
        /// the dialog open and returns focus to the text box.
        /// </summary>
        private void OkButtonClickEventHandler(object sender, EventArgs e)
        {
            if (!this.PerformValidate())
            {
                this.txtQuery.Focus();
                return;
            }

            DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Any edit discards the previous verdict; OK stays enabled until a later validation fails.
        /// </summary>
        private void QueryTextChangedEventHandler(object sender, EventArgs e)
        {
            this.btnOk.Enabled = true;
            this.txtInfo.Clear();
            this.txtInfo.BackColor = System.Drawing.SystemColors.Control;
        }
        private static System.Drawing.Icon ApplicationMainFormIcon
        { 
            get
            {
                return IconHelper.GetApplicationMainFormIcon();
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnValidate = new System.Windows.Forms.Button();
            this.gbxInformation = new System.Windows.Forms.GroupBox();
            this.txtInfo = new System.Windows.Forms.TextBox();
            this.lstColumns = new System.Windows.Forms.ListBox();
            this.gbxColumns = new System.Windows.Forms.GroupBox();
            this.txtQuery = new System.Windows.Forms.TextBox();
            this.gbxQuery = new System.Windows.Forms.GroupBox();
            this.gbxInformation.SuspendLayout();
            this.gbxColumns.SuspendLayout();
            this.gbxQuery.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(305, 297);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.OkButtonClickEventHandler);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(224, 297);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnValidate
            // 
            this.btnValidate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnValidate.Location = new System.Drawing.Point(9, 70);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(107, 23);
            this.btnValidate.TabIndex = 3;
            this.btnValidate.Text = "Validate Query";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new System.EventHandler(this.ValidateQueryClickEventHandler);
            // 
            // gbxInformation
            // 
            this.gbxInformation.Anchor = ((AnchorStyles)((((AnchorStyles.Bottom | AnchorStyles.Left)
                | AnchorStyles.Right)))); 
            this.gbxInformation.Controls.Add(this.txtInfo);
            this.gbxInformation.Location = new System.Drawing.Point(4, 206);
            this.gbxInformation.Name = "gbxInformation";
            this.gbxInformation.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
            this.gbxInformation.Size = new System.Drawing.Size(386, 85);
            this.gbxInformation.TabIndex = 0;
            this.gbxInformation.TabStop = false;
            this.gbxInformation.Text = "Information";
            // 
            // txtInfo
            // 
            this.txtInfo.Dock = DockStyle.Fill;
            this.txtInfo.Location = new System.Drawing.Point(8, 18);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            this.txtInfo.ScrollBars = ScrollBars.Vertical;
            this.txtInfo.Size = new System.Drawing.Size(370, 59);
            this.txtInfo.TabIndex = 0;
            // 
            // lstColumns
            // 
            this.lstColumns.BackColor = System.Drawing.SystemColors.Control;
            this.lstColumns.Dock = DockStyle.Fill;
            this.lstColumns.FormattingEnabled = true;
            this.lstColumns.Location = new System.Drawing.Point(8, 18);
            this.lstColumns.Name = "lstColumns";
            this.lstColumns.SelectionMode = SelectionMode.None;
            this.lstColumns.Size = new System.Drawing.Size(370, 69);
            this.lstColumns.TabIndex = 6;
            // 
            // gbxColumns
            // 
            this.gbxColumns.Anchor = ((AnchorStyles)((((AnchorStyles.Bottom | AnchorStyles.Left)
                | AnchorStyles.Right)))); 
            this.gbxColumns.Controls.Add(this.lstColumns);
            this.gbxColumns.Location = new System.Drawing.Point(4, 107);
            this.gbxColumns.Name = "gbxColumns";
            this.gbxColumns.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
            this.gbxColumns.Size = new System.Drawing.Size(386, 95);
            this.gbxColumns.TabIndex = 7;
            this.gbxColumns.TabStop = false;
            this.gbxColumns.Text = "Columns";
            // 
            // txtQuery
            // 
            this.txtQuery.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.txtQuery.Location = new System.Drawing.Point(8, 19);
            this.txtQuery.Multiline = true;
            this.txtQuery.Name = "txtQuery";
            this.txtQuery.Size = new System.Drawing.Size(370, 45);
            this.txtQuery.TabIndex = 8;
            this.txtQuery.TextChanged += new System.EventHandler(this.QueryTextChangedEventHandler);
            // 
            // gbxQuery
            // 
            this.gbxQuery.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.gbxQuery.Controls.Add(this.txtQuery);
            this.gbxQuery.Controls.Add(this.btnValidate);
            this.gbxQuery.Location = new System.Drawing.Point(4, 4);
            this.gbxQuery.Name = "gbxQuery";
            this.gbxQuery.Size = new System.Drawing.Size(386, 100);
            this.gbxQuery.TabIndex = 9;
            this.gbxQuery.TabStop = false;
            this.gbxQuery.Text = "Query";
            // 
            // DataTableQueryEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(392, 326);
            this.Controls.Add(this.gbxQuery);
            this.Controls.Add(this.gbxColumns);
            this.Controls.Add(this.gbxInformation);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.MinimumSize = new System.Drawing.Size(300, 360);
            this.Name = "DataTableQueryEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Query Editor";
            this.gbxInformation.ResumeLayout(false);
            this.gbxInformation.PerformLayout();
            this.gbxColumns.ResumeLayout(false);
            this.gbxQuery.ResumeLayout(false);
            this.gbxQuery.PerformLayout();
            this.ResumeLayout(false);
}
        #endregion
    }
}
