/*
 * Shows three caller-supplied string lists as titled sections in one multiline text box, filled
 * only when the form's Shown event fires.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RaltaRix.SiebelAdapterConverter
{
    public class ConversionResults : Form
    {
        /// <summary>
        /// Held by reference, so caller changes made before the form is shown appear in the output.
        /// </summary>
        private List<string> mItemsProcessed;
        private List<string> mErrors;
        private List<string> mFollowup;
        private System.ComponentModel.IContainer components;
        private TextBox txtResults;

        public ConversionResults(List<string> itemsProcessed, List<string> errors, List<string> followup)
        {
            mItemsProcessed = itemsProcessed;
            mErrors = errors;
            mFollowup = followup;
            InitializeComponent();
        }

        private void ConversionResults_Shown(object sender, EventArgs e)
        {
            AddItems("Items converted", mItemsProcessed);
            AddItems("Errors", mErrors);
            AddItems("Conversion notes and followup tasks", mFollowup);
            // Appending leaves the caret at the end; moving it to 0 and scrolling returns the view
            // to the first section.
            txtResults.Select(0, 0);
            txtResults.ScrollToCaret();
        }

        private void AddItems(string sectionName, List<string> items)
        {
            // The blank-line separator is skipped for the first section so the text does not open
            // with empty lines.
            if (txtResults.TextLength > 0)
            {
                txtResults.AppendText("\r\n\r\n");
            }

            txtResults.AppendText("========================================================\r\n");
            txtResults.AppendText(sectionName + "\r\n");
            txtResults.AppendText("========================================================\r\n");

            // An empty list still gets its header, followed by None.
            if (items.Count == 0)
            {
                txtResults.AppendText("None\r\n");
                return;
            }

            txtResults.AppendText(string.Join("\r\n", items.ToArray()));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            txtResults = new TextBox();
            this.SuspendLayout();

            txtResults.Dock = DockStyle.Fill;
            txtResults.Location = new System.Drawing.Point(0, 0);
            txtResults.Multiline = true;
            txtResults.Name = "txtResults";
            txtResults.ScrollBars = ScrollBars.Both;
            txtResults.Size = new System.Drawing.Size(700, 443);
            txtResults.TabIndex = 0;
            txtResults.WordWrap = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 443);
            this.Controls.Add(txtResults);
            this.Name = "ConversionResults";
            this.Text = "Conversion Results";
            this.Shown += new EventHandler(ConversionResults_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
