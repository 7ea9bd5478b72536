using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Allows test of a <see cref="MatchControl"/>.
    /// </summary>
    public class TestQueryForm : Form
    {
        #region Public Members
        /// <summary>
        /// Initializes a new instance of the <see cref="TestQueryForm"/> class.
        /// </summary>
        /// <param name="matchControl">The queryable control to test.</param>
        public TestQueryForm(MatchControl matchControl)
        {
            // Validations
            if (matchControl == null)
            {
                // The form needs a control to query, so a missing one fails here rather than on
                // the first click.
                throw new ArgumentNullException("matchControl");
            }

            // Save queryable control
            mQueryableControl = matchControl;

            // Initialize the designer
            InitializeComponent();
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Handles the FormClosed event of the TestQueryForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosedEventArgs"/> instance containing the event data.</param>
        private void TestQueryForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Reset virtual control highlight
            if (mQueryableControl.QueryResults != null)
            {
                // Clears the last query's highlights when the form closes so no highlight stays on
                // screen. Null entries in the results are skipped.
                foreach (VirtualControl virtualControl in mQueryableControl.QueryResults)
                {
                    if (virtualControl != null)
                    {
                        virtualControl.UnHighlight();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnTestQuery control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnTestQuery_Click(object sender, EventArgs e)
        {
            // Reset virtual control highlight
            if (mQueryableControl.QueryResults != null)
            {
                // Clears the old highlights before the query is evaluated again, so controls that
                // only the previous query matched do not stay highlighted.
                foreach (VirtualControl virtualControl in mQueryableControl.QueryResults)
                {
                    if (virtualControl != null)
                    {
                        virtualControl.UnHighlight();
                    }
                }
            }

            // Evaluate query
            mQueryableControl.EvaluateQuery(txtQuery.Text);

            // Highlight virtual controls
            if (mQueryableControl.QueryResults != null)
            {
                // QueryResults is read again after evaluation, so only the controls matched by
                // this query are highlighted.
                foreach (VirtualControl virtualControl in mQueryableControl.QueryResults)
                {
                    if (virtualControl != null)
                    {
                        // Null entries in the results are skipped, as in the clear loops above.
                        virtualControl.Highlight(false, null);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// a queryable control
        /// </summary>
        private MatchControl mQueryableControl;
        private System.ComponentModel.IContainer components;
        private TextBox txtQuery;
        private Label lblQuery;
        private Button btnClose;
        private Button btnTestQuery;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
            txtQuery = new TextBox();
            lblQuery = new Label();
            btnClose = new Button();
            btnTestQuery = new Button();
            SuspendLayout();
            // 
            // txtQuery
            // 
            txtQuery.Location = new System.Drawing.Point(25, 45);
            txtQuery.Multiline = true;
            txtQuery.Name = "txtQuery";
            txtQuery.Size = new System.Drawing.Size(740, 183);
            txtQuery.TabIndex = 0;
            // 
            // lblQuery
            // 
            lblQuery.AutoSize = true;
            lblQuery.Location = new System.Drawing.Point(21, 22);
            lblQuery.Name = "lblQuery";
            lblQuery.Size = new System.Drawing.Size(104, 20);
            lblQuery.TabIndex = 1;
            lblQuery.Text = "Query to Test";
            // 
            // btnClose
            // 
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new System.Drawing.Point(645, 234);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(120, 36);
            btnClose.TabIndex = 2;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // btnTestQuery
            // 
            btnTestQuery.Location = new System.Drawing.Point(519, 234);
            btnTestQuery.Name = "btnTestQuery";
            btnTestQuery.Size = new System.Drawing.Size(120, 36);
            btnTestQuery.TabIndex = 3;
            btnTestQuery.Text = "Test Query";
            btnTestQuery.UseVisualStyleBackColor = true;
            btnTestQuery.Click += new System.EventHandler(btnTestQuery_Click);
            // 
            // TestQueryForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 282);
            Controls.Add(btnTestQuery);
            Controls.Add(btnClose);
            Controls.Add(lblQuery);
            Controls.Add(txtQuery);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TestQueryForm";
            Text = "Test Query";
            FormClosed += new FormClosedEventHandler(TestQueryForm_FormClosed);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
