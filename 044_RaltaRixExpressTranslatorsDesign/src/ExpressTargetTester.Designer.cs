namespace RaltaRix.ExpressTranslators.Design
{
    partial class ExpressTargetTester
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.memberList = new RaltaRix.ExpressTranslators.Design.MemberList();
            this.targetMemberTester = new RaltaRix.ExpressTranslators.Design.TestMemberControl();
            this.headerPanel = new System.Windows.Forms.Panel();
            this.lblControlName = new System.Windows.Forms.Label();
            this.checkBoxExtendedMethodList = new System.Windows.Forms.CheckBox();
            this.lblNoControlSelected = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(5, 20);
            this.splitContainer.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.memberList);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.targetMemberTester);
            this.splitContainer.Size = new System.Drawing.Size(1592, 657);
            this.splitContainer.SplitterDistance = 511;
            this.splitContainer.SplitterWidth = 3;
            this.splitContainer.TabIndex = 0;
            // 
            // memberList
            // 
            this.memberList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.memberList.DetailTextColor = System.Drawing.Color.Empty;
            this.memberList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memberList.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.memberList.Location = new System.Drawing.Point(0, 0);
            this.memberList.Margin = new System.Windows.Forms.Padding(4);
            this.memberList.Name = "memberList";
            this.memberList.Size = new System.Drawing.Size(511, 657);
            this.memberList.TabIndex = 0;
            this.memberList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.memberList_AfterSelect);
            // 
            // targetMemberTester
            // 
            this.targetMemberTester.AutoSize = true;
            this.targetMemberTester.CanTest = false;
            this.targetMemberTester.Dock = System.Windows.Forms.DockStyle.Fill;
            this.targetMemberTester.Location = new System.Drawing.Point(0, 0);
            this.targetMemberTester.Margin = new System.Windows.Forms.Padding(5);
            this.targetMemberTester.MemberPrototype = null;
            this.targetMemberTester.Name = "targetMemberTester";
            this.targetMemberTester.Padding = new System.Windows.Forms.Padding(7, 4, 4, 4);
            this.targetMemberTester.Size = new System.Drawing.Size(1078, 657);
            this.targetMemberTester.TabIndex = 6;
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.lblControlName);
            this.headerPanel.Controls.Add(this.checkBoxExtendedMethodList);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(5, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(1592, 20);
            this.headerPanel.TabIndex = 1;
            // 
            // lblControlName
            // 
            this.lblControlName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblControlName.Location = new System.Drawing.Point(0, 0);
            this.lblControlName.Name = "lblControlName";
            this.lblControlName.Padding = new System.Windows.Forms.Padding(1);
            this.lblControlName.Size = new System.Drawing.Size(514, 20);
            this.lblControlName.TabIndex = 9;
            this.lblControlName.Text = "Control: ";
            // 
            // checkBoxExtendedMethodList
            // 
            this.checkBoxExtendedMethodList.AutoSize = true;
            this.checkBoxExtendedMethodList.Dock = System.Windows.Forms.DockStyle.Right;
            this.checkBoxExtendedMethodList.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxExtendedMethodList.Location = new System.Drawing.Point(1381, 0);
            this.checkBoxExtendedMethodList.Name = "checkBoxExtendedMethodList";
            this.checkBoxExtendedMethodList.Size = new System.Drawing.Size(211, 20);
            this.checkBoxExtendedMethodList.TabIndex = 2;
            this.checkBoxExtendedMethodList.Text = "Show Base Control Members";
            this.checkBoxExtendedMethodList.UseVisualStyleBackColor = true;
            this.checkBoxExtendedMethodList.CheckedChanged += new System.EventHandler(this.checkBoxExtendedMethodList_CheckedChanged);
            // 
            // lblNoControlSelected
            // 
            this.lblNoControlSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoControlSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoControlSelected.Location = new System.Drawing.Point(0, 0);
            this.lblNoControlSelected.Name = "lblNoControlSelected";
            this.lblNoControlSelected.Size = new System.Drawing.Size(1592, 657);
            this.lblNoControlSelected.TabIndex = 7;
            this.lblNoControlSelected.Text = "Please open an Adapter and select an Adapter Control to test.";
            this.lblNoControlSelected.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ExpressTargetTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblNoControlSelected);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.headerPanel);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ExpressTargetTester";
            this.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.Size = new System.Drawing.Size(1597, 677);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer;
        private MemberList memberList;
        private TestMemberControl targetMemberTester;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label lblNoControlSelected;
        private System.Windows.Forms.CheckBox checkBoxExtendedMethodList;
        private System.Windows.Forms.Label lblControlName;

    }
}
