namespace RaltaRix.SiebelAdapterConverter
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnFileChooser = new System.Windows.Forms.Button();
            this.btnConvert = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.topPageName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.matchRuleScheme = new System.Windows.Forms.TextBox();
            this.matchRuleQuery = new System.Windows.Forms.TextBox();
            this.matchRulePort = new System.Windows.Forms.TextBox();
            this.matchRulePath = new System.Windows.Forms.TextBox();
            this.matchRuleHost = new System.Windows.Forms.TextBox();
            this.matchRuleFragment = new System.Windows.Forms.TextBox();
            this.matchRuleID = new System.Windows.Forms.TextBox();
            this.matchRuleName = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txtLinkToButtonNameFragments = new System.Windows.Forms.TextBox();
            this.chkChangeLinkToButton = new System.Windows.Forms.CheckBox();
            this.txtSpanToButtonNameFragments = new System.Windows.Forms.TextBox();
            this.chkChangeSpanToButton = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Source Adapter File";
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(19, 24);
            this.textBox1.Margin = new System.Windows.Forms.Padding(2);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(419, 20);
            this.textBox1.TabIndex = 1;
            // 
            // btnFileChooser
            // 
            this.btnFileChooser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFileChooser.Location = new System.Drawing.Point(442, 25);
            this.btnFileChooser.Margin = new System.Windows.Forms.Padding(2);
            this.btnFileChooser.Name = "btnFileChooser";
            this.btnFileChooser.Size = new System.Drawing.Size(24, 19);
            this.btnFileChooser.TabIndex = 2;
            this.btnFileChooser.Text = "...";
            this.btnFileChooser.UseVisualStyleBackColor = true;
            this.btnFileChooser.Click += new System.EventHandler(this.btnFileChooser_Click);
            // 
            // btnConvert
            // 
            this.btnConvert.Location = new System.Drawing.Point(19, 48);
            this.btnConvert.Margin = new System.Windows.Forms.Padding(2);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(81, 25);
            this.btnConvert.TabIndex = 3;
            this.btnConvert.Text = "Convert";
            this.btnConvert.UseVisualStyleBackColor = true;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(104, 48);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(362, 25);
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.topPageName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(11, 92);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(459, 70);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Generated Top-Level WebPage Details";
            // 
            // topPageName
            // 
            this.topPageName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.topPageName.Location = new System.Drawing.Point(91, 27);
            this.topPageName.Margin = new System.Windows.Forms.Padding(2);
            this.topPageName.Name = "topPageName";
            this.topPageName.Size = new System.Drawing.Size(348, 20);
            this.topPageName.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 30);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Control Name:";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.matchRuleScheme);
            this.groupBox2.Controls.Add(this.matchRuleQuery);
            this.groupBox2.Controls.Add(this.matchRulePort);
            this.groupBox2.Controls.Add(this.matchRulePath);
            this.groupBox2.Controls.Add(this.matchRuleHost);
            this.groupBox2.Controls.Add(this.matchRuleFragment);
            this.groupBox2.Controls.Add(this.matchRuleID);
            this.groupBox2.Controls.Add(this.matchRuleName);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Location = new System.Drawing.Point(11, 166);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(459, 218);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Generated Top-Level WebPage Match Rule Details";
            // 
            // matchRuleScheme
            // 
            this.matchRuleScheme.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleScheme.Location = new System.Drawing.Point(113, 184);
            this.matchRuleScheme.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleScheme.Name = "matchRuleScheme";
            this.matchRuleScheme.Size = new System.Drawing.Size(326, 20);
            this.matchRuleScheme.TabIndex = 15;
            // 
            // matchRuleQuery
            // 
            this.matchRuleQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleQuery.Location = new System.Drawing.Point(113, 161);
            this.matchRuleQuery.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleQuery.Name = "matchRuleQuery";
            this.matchRuleQuery.Size = new System.Drawing.Size(326, 20);
            this.matchRuleQuery.TabIndex = 14;
            // 
            // matchRulePort
            // 
            this.matchRulePort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRulePort.Location = new System.Drawing.Point(113, 138);
            this.matchRulePort.Margin = new System.Windows.Forms.Padding(2);
            this.matchRulePort.Name = "matchRulePort";
            this.matchRulePort.Size = new System.Drawing.Size(326, 20);
            this.matchRulePort.TabIndex = 13;
            // 
            // matchRulePath
            // 
            this.matchRulePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRulePath.Location = new System.Drawing.Point(113, 115);
            this.matchRulePath.Margin = new System.Windows.Forms.Padding(2);
            this.matchRulePath.Name = "matchRulePath";
            this.matchRulePath.Size = new System.Drawing.Size(326, 20);
            this.matchRulePath.TabIndex = 12;
            // 
            // matchRuleHost
            // 
            this.matchRuleHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleHost.Location = new System.Drawing.Point(113, 93);
            this.matchRuleHost.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleHost.Name = "matchRuleHost";
            this.matchRuleHost.Size = new System.Drawing.Size(326, 20);
            this.matchRuleHost.TabIndex = 11;
            // 
            // matchRuleFragment
            // 
            this.matchRuleFragment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleFragment.Location = new System.Drawing.Point(113, 70);
            this.matchRuleFragment.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleFragment.Name = "matchRuleFragment";
            this.matchRuleFragment.Size = new System.Drawing.Size(326, 20);
            this.matchRuleFragment.TabIndex = 10;
            // 
            // matchRuleID
            // 
            this.matchRuleID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleID.Enabled = false;
            this.matchRuleID.Location = new System.Drawing.Point(113, 47);
            this.matchRuleID.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleID.Name = "matchRuleID";
            this.matchRuleID.Size = new System.Drawing.Size(326, 20);
            this.matchRuleID.TabIndex = 9;
            // 
            // matchRuleName
            // 
            this.matchRuleName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.matchRuleName.Enabled = false;
            this.matchRuleName.Location = new System.Drawing.Point(113, 24);
            this.matchRuleName.Margin = new System.Windows.Forms.Padding(2);
            this.matchRuleName.Name = "matchRuleName";
            this.matchRuleName.Size = new System.Drawing.Size(326, 20);
            this.matchRuleName.TabIndex = 8;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(5, 184);
            this.label16.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(49, 13);
            this.label16.TabIndex = 7;
            this.label16.Text = "Scheme:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(5, 161);
            this.label15.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(38, 13);
            this.label15.TabIndex = 6;
            this.label15.Text = "Query:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(5, 138);
            this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(29, 13);
            this.label14.TabIndex = 5;
            this.label14.Text = "Port:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(5, 115);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(32, 13);
            this.label13.TabIndex = 4;
            this.label13.Text = "Path:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(5, 93);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(32, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "Host:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(5, 72);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Fragment:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 47);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(79, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "Match Rule ID:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(5, 24);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(96, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Match Rule Name:";
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.txtSpanToButtonNameFragments);
            this.groupBox3.Controls.Add(this.chkChangeSpanToButton);
            this.groupBox3.Controls.Add(this.txtLinkToButtonNameFragments);
            this.groupBox3.Controls.Add(this.chkChangeLinkToButton);
            this.groupBox3.Location = new System.Drawing.Point(11, 389);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(460, 73);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Custom Conversion Steps";
            // 
            // txtLinkToButtonNameFragments
            // 
            this.txtLinkToButtonNameFragments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLinkToButtonNameFragments.Location = new System.Drawing.Point(315, 18);
            this.txtLinkToButtonNameFragments.Name = "txtLinkToButtonNameFragments";
            this.txtLinkToButtonNameFragments.Size = new System.Drawing.Size(125, 20);
            this.txtLinkToButtonNameFragments.TabIndex = 1;
            this.txtLinkToButtonNameFragments.Text = "btn, button";
            // 
            // chkChangeLinkToButton
            // 
            this.chkChangeLinkToButton.AutoSize = true;
            this.chkChangeLinkToButton.Checked = true;
            this.chkChangeLinkToButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkChangeLinkToButton.Location = new System.Drawing.Point(7, 20);
            this.chkChangeLinkToButton.Name = "chkChangeLinkToButton";
            this.chkChangeLinkToButton.Size = new System.Drawing.Size(302, 17);
            this.chkChangeLinkToButton.TabIndex = 0;
            this.chkChangeLinkToButton.Text = "Change Button-type Links With Special Names To Buttons";
            this.chkChangeLinkToButton.UseVisualStyleBackColor = true;
            // 
            // txtSpanToButtonNameFragments
            // 
            this.txtSpanToButtonNameFragments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSpanToButtonNameFragments.Location = new System.Drawing.Point(315, 41);
            this.txtSpanToButtonNameFragments.Name = "txtSpanToButtonNameFragments";
            this.txtSpanToButtonNameFragments.Size = new System.Drawing.Size(125, 20);
            this.txtSpanToButtonNameFragments.TabIndex = 3;
            this.txtSpanToButtonNameFragments.Text = "btn, button";
            // 
            // chkChangeSpanToButton
            // 
            this.chkChangeSpanToButton.AutoSize = true;
            this.chkChangeSpanToButton.Checked = true;
            this.chkChangeSpanToButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkChangeSpanToButton.Location = new System.Drawing.Point(6, 43);
            this.chkChangeSpanToButton.Name = "chkChangeSpanToButton";
            this.chkChangeSpanToButton.Size = new System.Drawing.Size(307, 17);
            this.chkChangeSpanToButton.TabIndex = 2;
            this.chkChangeSpanToButton.Text = "Change Button-type Spans With Special Names To Buttons";
            this.chkChangeSpanToButton.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 474);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnConvert);
            this.Controls.Add(this.btnFileChooser);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximumSize = new System.Drawing.Size(800, 512);
            this.MinimumSize = new System.Drawing.Size(503, 512);
            this.Name = "Form1";
            this.Text = "Siebel Adapter Converter";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnFileChooser;
        private System.Windows.Forms.Button btnConvert;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox topPageName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox matchRuleScheme;
        private System.Windows.Forms.TextBox matchRuleQuery;
        private System.Windows.Forms.TextBox matchRulePort;
        private System.Windows.Forms.TextBox matchRulePath;
        private System.Windows.Forms.TextBox matchRuleHost;
        private System.Windows.Forms.TextBox matchRuleFragment;
        private System.Windows.Forms.TextBox matchRuleID;
        private System.Windows.Forms.TextBox matchRuleName;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox txtLinkToButtonNameFragments;
        private System.Windows.Forms.CheckBox chkChangeLinkToButton;
        private System.Windows.Forms.TextBox txtSpanToButtonNameFragments;
        private System.Windows.Forms.CheckBox chkChangeSpanToButton;
    }
}
