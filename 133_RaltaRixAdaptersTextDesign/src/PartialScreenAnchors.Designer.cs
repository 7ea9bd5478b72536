#region

using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace RaltaRix.Adapters.Text.Design {
    public class PartialScreenAnchors : Form {
        private Utilities.AnchorTypeEnum mRowAnchorType;
        private Utilities.AnchorTypeEnum mColumnAnchorType;
        private int mRowValue;
        private int mColumnValue;
        private Utilities.FloatingAnchorOptionEnum mFloatingAnchorOption;
        private Button btnOK;
        private Button btnCancel;
        private GroupBox groupBox1;
        private RadioButton rbColAny;
        private RadioButton rbColValue;
        private NumericUpDown udColumn;
        private Label label1;
        private GroupBox groupBox2;
        private RadioButton rbRowAny;
        private RadioButton rbRowValue;
        private NumericUpDown udRow;
        private Label label2;
        private GroupBox groupBox3;
        private RadioButton rbSingleOccurrence;
        private RadioButton rbMultipleOccurrence;
        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private Container components = null;

        public PartialScreenAnchors() {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }

        public Utilities.AnchorTypeEnum RowAnchorType {
            get { return this.mRowAnchorType; }
        }

        public Utilities.AnchorTypeEnum ColumnAnchorType {
            get { return this.mColumnAnchorType; }
        }

        public int RowValue {
            get { return this.mRowValue; }
        }

        public int ColumnValue {
            get { return this.mColumnValue; }
        }

        public Utilities.FloatingAnchorOptionEnum FloatingAnchorOption {
            get { return this.mFloatingAnchorOption; }
        }

        public void SetDefaultValues(int row, int column) {
            this.udRow.Value = row;
            this.udColumn.Value = column;
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        ///   This method is required for Windows Form Designer support. Do not modify the contents of this method with the
        ///   code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.groupBox1 = new GroupBox();
            this.rbColAny = new RadioButton();
            this.rbColValue = new RadioButton();
            this.udColumn = new NumericUpDown();
            this.label1 = new Label();
            this.groupBox2 = new GroupBox();
            this.rbRowAny = new RadioButton();
            this.rbRowValue = new RadioButton();
            this.udRow = new NumericUpDown();
            this.label2 = new Label();
            this.groupBox3 = new GroupBox();
            this.rbMultipleOccurrence = new RadioButton();
            this.rbSingleOccurrence = new RadioButton();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize) (this.udColumn)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((ISupportInitialize) (this.udRow)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(304, 256);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(392, 256);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.rbColAny);
            this.groupBox1.Controls.Add(this.rbColValue);
            this.groupBox1.Controls.Add(this.udColumn);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(256, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 88);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Column Anchor";
            //
            // rbColAny
            //
            this.rbColAny.Location = new System.Drawing.Point(112, 48);
            this.rbColAny.Name = "rbColAny";
            this.rbColAny.TabIndex = 8;
            this.rbColAny.Text = "Any";
            this.rbColAny.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            //
            // rbColValue
            //
            this.rbColValue.Checked = true;
            this.rbColValue.Location = new System.Drawing.Point(16, 48);
            this.rbColValue.Name = "rbColValue";
            this.rbColValue.Size = new System.Drawing.Size(16, 24);
            this.rbColValue.TabIndex = 7;
            this.rbColValue.TabStop = true;
            this.rbColValue.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            //
            // udColumn
            //
            this.udColumn.Location = new System.Drawing.Point(32, 48);
            this.udColumn.Maximum = new decimal(new[] {200, 0, 0, 0});
            this.udColumn.Minimum = new decimal(new[] {1, 0, 0, 0});
            this.udColumn.Name = "udColumn";
            this.udColumn.Size = new System.Drawing.Size(56, 20);
            this.udColumn.TabIndex = 6;
            this.udColumn.Value = new decimal(new[] {1, 0, 0, 0});
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 23);
            this.label1.TabIndex = 5;
            this.label1.Text = "PartialScreen begins at column";
            //
            // groupBox2
            //
            this.groupBox2.Controls.Add(this.rbRowAny);
            this.groupBox2.Controls.Add(this.rbRowValue);
            this.groupBox2.Controls.Add(this.udRow);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(16, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(232, 88);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Row Anchor";
            //
            // rbRowAny
            //
            this.rbRowAny.Location = new System.Drawing.Point(112, 44);
            this.rbRowAny.Name = "rbRowAny";
            this.rbRowAny.TabIndex = 11;
            this.rbRowAny.Text = "Any";
            this.rbRowAny.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            //
            // rbRowValue
            //
            this.rbRowValue.Checked = true;
            this.rbRowValue.Location = new System.Drawing.Point(16, 44);
            this.rbRowValue.Name = "rbRowValue";
            this.rbRowValue.Size = new System.Drawing.Size(16, 24);
            this.rbRowValue.TabIndex = 10;
            this.rbRowValue.TabStop = true;
            this.rbRowValue.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            //
            // udRow
            //
            this.udRow.Location = new System.Drawing.Point(32, 44);
            this.udRow.Maximum = new decimal(new[] {200, 0, 0, 0});
            this.udRow.Minimum = new decimal(new[] {1, 0, 0, 0});
            this.udRow.Name = "udRow";
            this.udRow.Size = new System.Drawing.Size(56, 20);
            this.udRow.TabIndex = 9;
            this.udRow.Value = new decimal(new[] {1, 0, 0, 0});
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(16, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(168, 23);
            this.label2.TabIndex = 8;
            this.label2.Text = "PartialScreen begins at row";
            //
            // groupBox3
            //
            this.groupBox3.Controls.Add(this.rbMultipleOccurrence);
            this.groupBox3.Controls.Add(this.rbSingleOccurrence);
            this.groupBox3.Location = new System.Drawing.Point(16, 112);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(472, 128);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Floating Anchor Options";
            //
            // rbMultipleOccurrence
            //
            this.rbMultipleOccurrence.Enabled = false;
            this.rbMultipleOccurrence.Location = new System.Drawing.Point(16, 80);
            this.rbMultipleOccurrence.Name = "rbMultipleOccurrence";
            this.rbMultipleOccurrence.Size = new System.Drawing.Size(432, 32);
            this.rbMultipleOccurrence.TabIndex = 16;
            this.rbMultipleOccurrence.Text =
                "The partial screen can occur more than once in the presentation space.  The entire presentation space is searched " +
                "for all occurrences.";
            //
            // rbSingleOccurrence
            //
            this.rbSingleOccurrence.Checked = true;
            this.rbSingleOccurrence.Enabled = false;
            this.rbSingleOccurrence.Location = new System.Drawing.Point(16, 32);
            this.rbSingleOccurrence.Name = "rbSingleOccurrence";
            this.rbSingleOccurrence.Size = new System.Drawing.Size(440, 32);
            this.rbSingleOccurrence.TabIndex = 15;
            this.rbSingleOccurrence.TabStop = true;
            this.rbSingleOccurrence.Text =
                "The partial screen never occurs more than once in the presentation space.  Check this option to optimize searches for" +
                " this partial screen.";
            //
            // PartialScreenAnchors
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(498, 288);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "PartialScreenAnchors";
            this.Text = "Set PartialScreen Options";
            this.groupBox1.ResumeLayout(false);
            ((ISupportInitialize) (this.udColumn)).EndInit();
            this.groupBox2.ResumeLayout(false);
            ((ISupportInitialize) (this.udRow)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region event handling
        private void btnOK_Click(object sender, System.EventArgs e) {
            if (this.rbColAny.Checked) {
                this.mColumnAnchorType = Utilities.AnchorTypeEnum.Any;
                this.mColumnValue = 0;
            } else if (this.rbColValue.Checked) {
                this.mColumnAnchorType = Utilities.AnchorTypeEnum.Value;
                this.mColumnValue = (int) this.udColumn.Value;
            }

            if (this.rbRowAny.Checked) {
                this.mRowAnchorType = Utilities.AnchorTypeEnum.Any;
                this.mRowValue = 0;
            } else if (this.rbRowValue.Checked) {
                this.mRowAnchorType = Utilities.AnchorTypeEnum.Value;
                this.mRowValue = (int) this.udRow.Value;
            }

            if (this.rbSingleOccurrence.Checked)
                this.mFloatingAnchorOption = Utilities.FloatingAnchorOptionEnum.Single;
            else
                this.mFloatingAnchorOption = Utilities.FloatingAnchorOptionEnum.Multiple;

            this.DialogResult = DialogResult.OK;
        }

        private void rbCheckedChanged(object sender, System.EventArgs e) {
            var shouldEnable = this.rbColAny.Checked || this.rbRowAny.Checked;
            this.rbSingleOccurrence.Enabled = shouldEnable;
            this.rbMultipleOccurrence.Enabled = shouldEnable;
        }
        #endregion
    }
}
