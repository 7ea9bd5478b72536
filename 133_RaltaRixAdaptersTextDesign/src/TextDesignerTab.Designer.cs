namespace RaltaRix.Adapters.Text.Design
{
    partial class TextDesignerTab
    {
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctxScreen = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mniSavePartialScreen = new System.Windows.Forms.ToolStripMenuItem();
            this.mniDivider1 = new System.Windows.Forms.ToolStripSeparator();
            this.mniSelectField = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveField = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveFieldFull = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveFieldPartial = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveRegion = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveRegionFull = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveRegionPartial = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatch = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchFull = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchFullSimple = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchFullComplex = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchPartial = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchPartialSimple = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSaveMatchPartialComplex = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lvMatchRules = new System.Windows.Forms.ListView();
            this.colRuleName = new System.Windows.Forms.ColumnHeader();
            this.colRuleType = new System.Windows.Forms.ColumnHeader();
            this.colRulePosition = new System.Windows.Forms.ColumnHeader();
            this.colRuleLength = new System.Windows.Forms.ColumnHeader();
            this.colRuleText = new System.Windows.Forms.ColumnHeader();
            this.ctxMatchRules = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mniDeleteMatchRule = new System.Windows.Forms.ToolStripMenuItem();
            this.lblWhichScreensRules = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.textDesignerControl = new TextDesignControl();
            this.ctxScreen.SuspendLayout();
            this.panel1.SuspendLayout();
            this.ctxMatchRules.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctxScreen
            // 
            this.ctxScreen.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSavePartialScreen,
            this.mniDivider1,
            this.mniSelectField,
            this.mniSaveField,
            this.mniSaveRegion,
            this.mniSaveMatch});
            this.ctxScreen.Name = "ctxScreen";
            this.ctxScreen.Size = new System.Drawing.Size(192, 136);
            // 
            // mniSavePartialScreen
            // 
            this.mniSavePartialScreen.Enabled = false;
            this.mniSavePartialScreen.Name = "mniSavePartialScreen";
            this.mniSavePartialScreen.Size = new System.Drawing.Size(191, 22);
            this.mniSavePartialScreen.Text = "Save As Partial Screen";
            this.mniSavePartialScreen.Click += new System.EventHandler(this.mniSavePartialScreen_Click);
            // 
            // mniDivider1
            // 
            this.mniDivider1.Name = "mniDivider1";
            // 
            // mniSelectField
            // 
            this.mniSelectField.Enabled = false;
            this.mniSelectField.Name = "mniSelectField";
            this.mniSelectField.Size = new System.Drawing.Size(191, 22);
            this.mniSelectField.Text = "&Select Field";
            this.mniSelectField.Click += new System.EventHandler(this.mniSelectField_Click);
            // 
            // mniSaveField
            // 
            this.mniSaveField.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSaveFieldFull,
            this.mniSaveFieldPartial});
            this.mniSaveField.Name = "mniSaveField";
            this.mniSaveField.Size = new System.Drawing.Size(191, 22);
            this.mniSaveField.Text = "Save As &Field";
            // 
            // mniSaveFieldFull
            // 
            this.mniSaveFieldFull.Name = "mniSaveFieldFull";
            this.mniSaveFieldFull.Size = new System.Drawing.Size(165, 22);
            this.mniSaveFieldFull.Text = "For Screen";
            this.mniSaveFieldFull.Click += new System.EventHandler(this.mniSaveFieldFull_Click);
            // 
            // mniSaveFieldPartial
            // 
            this.mniSaveFieldPartial.Name = "mniSaveFieldPartial";
            this.mniSaveFieldPartial.Size = new System.Drawing.Size(165, 22);
            this.mniSaveFieldPartial.Text = "For Partial Screen";
            this.mniSaveFieldPartial.Click += new System.EventHandler(this.mniSaveFieldPartial_Click);
            // 
            // mniSaveRegion
            // 
            this.mniSaveRegion.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSaveRegionFull,
            this.mniSaveRegionPartial});
            this.mniSaveRegion.Name = "mniSaveRegion";
            this.mniSaveRegion.Size = new System.Drawing.Size(191, 22);
            this.mniSaveRegion.Text = "Save As &Region";
            // 
            // mniSaveRegionFull
            // 
            this.mniSaveRegionFull.Name = "mniSaveRegionFull";
            this.mniSaveRegionFull.Size = new System.Drawing.Size(165, 22);
            this.mniSaveRegionFull.Text = "For Screen";
            this.mniSaveRegionFull.Click += new System.EventHandler(this.mniSaveRegionFull_Click);
            // 
            // mniSaveRegionPartial
            // 
            this.mniSaveRegionPartial.Name = "mniSaveRegionPartial";
            this.mniSaveRegionPartial.Size = new System.Drawing.Size(165, 22);
            this.mniSaveRegionPartial.Text = "For Partial Screen";
            this.mniSaveRegionPartial.Click += new System.EventHandler(this.mniSaveRegionPartial_Click);
            // 
            // mniSaveMatch
            // 
            this.mniSaveMatch.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSaveMatchFull,
            this.mniSaveMatchPartial});
            this.mniSaveMatch.Name = "mniSaveMatch";
            this.mniSaveMatch.Size = new System.Drawing.Size(191, 22);
            this.mniSaveMatch.Text = "Save As &Match Region";
            // 
            // mniSaveMatchFull
            // 
            this.mniSaveMatchFull.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSaveMatchFullSimple,
            this.mniSaveMatchFullComplex});
            this.mniSaveMatchFull.Name = "mniSaveMatchFull";
            this.mniSaveMatchFull.Size = new System.Drawing.Size(165, 22);
            this.mniSaveMatchFull.Text = "For Screen";
            // 
            // mniSaveMatchFullSimple
            // 
            this.mniSaveMatchFullSimple.Name = "mniSaveMatchFullSimple";
            this.mniSaveMatchFullSimple.Size = new System.Drawing.Size(122, 22);
            this.mniSaveMatchFullSimple.Text = "Simple";
            this.mniSaveMatchFullSimple.Click += new System.EventHandler(this.mniSaveMatchFullSimple_Click);
            // 
            // mniSaveMatchFullComplex
            // 
            this.mniSaveMatchFullComplex.Name = "mniSaveMatchFullComplex";
            this.mniSaveMatchFullComplex.Size = new System.Drawing.Size(122, 22);
            this.mniSaveMatchFullComplex.Text = "Complex";
            this.mniSaveMatchFullComplex.Click += new System.EventHandler(this.mniSaveMatchFullComplex_Click);
            // 
            // mniSaveMatchPartial
            // 
            this.mniSaveMatchPartial.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSaveMatchPartialSimple,
            this.mniSaveMatchPartialComplex});
            this.mniSaveMatchPartial.Name = "mniSaveMatchPartial";
            this.mniSaveMatchPartial.Size = new System.Drawing.Size(165, 22);
            this.mniSaveMatchPartial.Text = "For Partial Screen";
            // 
            // mniSaveMatchPartialSimple
            // 
            this.mniSaveMatchPartialSimple.Name = "mniSaveMatchPartialSimple";
            this.mniSaveMatchPartialSimple.Size = new System.Drawing.Size(122, 22);
            this.mniSaveMatchPartialSimple.Text = "Simple";
            this.mniSaveMatchPartialSimple.Click += new System.EventHandler(this.mniSaveMatchPartialSimple_Click);
            // 
            // mniSaveMatchPartialComplex
            // 
            this.mniSaveMatchPartialComplex.Name = "mniSaveMatchPartialComplex";
            this.mniSaveMatchPartialComplex.Size = new System.Drawing.Size(122, 22);
            this.mniSaveMatchPartialComplex.Text = "Complex";
            this.mniSaveMatchPartialComplex.Click += new System.EventHandler(this.mniSaveMatchPartialComplex_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lvMatchRules);
            this.panel1.Controls.Add(this.lblWhichScreensRules);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 312);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(680, 120);
            this.panel1.TabIndex = 1;
            // 
            // lvMatchRules
            // 
            this.lvMatchRules.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colRuleName,
            this.colRuleType,
            this.colRulePosition,
            this.colRuleLength,
            this.colRuleText});
            this.lvMatchRules.ContextMenuStrip = this.ctxMatchRules;
            this.lvMatchRules.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lvMatchRules.FullRowSelect = true;
            this.lvMatchRules.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvMatchRules.Location = new System.Drawing.Point(0, 23);
            this.lvMatchRules.MultiSelect = false;
            this.lvMatchRules.Name = "lvMatchRules";
            this.lvMatchRules.Size = new System.Drawing.Size(680, 97);
            this.lvMatchRules.TabIndex = 1;
            this.lvMatchRules.UseCompatibleStateImageBehavior = false;
            this.lvMatchRules.View = System.Windows.Forms.View.Details;
            this.lvMatchRules.SelectedIndexChanged += new System.EventHandler(this.OnMatchRuleListViewSelectedIndexChanged);
            this.lvMatchRules.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMatchRuleListViewMouseDown);
            // 
            // colRuleName
            // 
            this.colRuleName.Text = "Rule Name";
            this.colRuleName.Width = 160;
            // 
            // colRuleType
            // 
            this.colRuleType.Text = "Type";
            this.colRuleType.Width = 98;
            // 
            // colRulePosition
            // 
            this.colRulePosition.Text = "Position";
            this.colRulePosition.Width = 53;
            // 
            // colRuleLength
            // 
            this.colRuleLength.Text = "Length";
            this.colRuleLength.Width = 48;
            // 
            // colRuleText
            // 
            this.colRuleText.Text = "Text";
            this.colRuleText.Width = 316;
            // 
            // ctxMatchRules
            // 
            this.ctxMatchRules.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniDeleteMatchRule});
            this.ctxMatchRules.Name = "ctxMatchRules";
            this.ctxMatchRules.Size = new System.Drawing.Size(132, 26);
            // 
            // mniDeleteMatchRule
            // 
            this.mniDeleteMatchRule.Name = "mniDeleteMatchRule";
            this.mniDeleteMatchRule.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.mniDeleteMatchRule.Size = new System.Drawing.Size(131, 22);
            this.mniDeleteMatchRule.Text = "Delete";
            this.mniDeleteMatchRule.Click += new System.EventHandler(this.mniDeleteMatchRule_Click);
            // 
            // lblWhichScreensRules
            // 
            this.lblWhichScreensRules.BackColor = System.Drawing.Color.White;
            this.lblWhichScreensRules.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblWhichScreensRules.Location = new System.Drawing.Point(0, 0);
            this.lblWhichScreensRules.Name = "lblWhichScreensRules";
            this.lblWhichScreensRules.Size = new System.Drawing.Size(680, 24);
            this.lblWhichScreensRules.TabIndex = 0;
            this.lblWhichScreensRules.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.textDesignerControl);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(680, 312);
            this.panel2.TabIndex = 2;
            // 
            // textDesignerControl
            // 
            this.textDesignerControl.BackColor = System.Drawing.Color.Black;
            this.textDesignerControl.ContextMenuStrip = this.ctxScreen;
            this.textDesignerControl.DetectUrls = false;
            this.textDesignerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textDesignerControl.Font = new System.Drawing.Font("Lucida Console", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textDesignerControl.ForeColor = System.Drawing.Color.White;
            this.textDesignerControl.HideSelection = false;
            this.textDesignerControl.Location = new System.Drawing.Point(0, 0);
            this.textDesignerControl.Name = "textDesignerControl";
            this.textDesignerControl.Size = new System.Drawing.Size(680, 312);
            this.textDesignerControl.TabIndex = 1;
            this.textDesignerControl.Text = "";
            this.textDesignerControl.WordWrap = false;
            // 
            // TextDesignerTab
            // 
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "TextDesignerTab";
            this.Size = new System.Drawing.Size(680, 432);
            this.ctxScreen.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ctxMatchRules.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip ctxScreen;
        private System.Windows.Forms.ToolStripSeparator mniDivider1;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveField;
        private System.Windows.Forms.ToolStripMenuItem mniSaveRegion;
        private System.Windows.Forms.ToolStripMenuItem mniSaveMatch;
        internal System.Windows.Forms.ToolStripMenuItem mniSelectField;
        internal System.Windows.Forms.ToolStripMenuItem mniSavePartialScreen;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchFull;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchPartial;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchFullSimple;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchFullComplex;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchPartialSimple;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveMatchPartialComplex;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveFieldFull;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveFieldPartial;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveRegionFull;
        internal System.Windows.Forms.ToolStripMenuItem mniSaveRegionPartial;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private TextDesignControl textDesignerControl;
        private System.Windows.Forms.Label lblWhichScreensRules;
        private System.Windows.Forms.ListView lvMatchRules;
        private System.Windows.Forms.ColumnHeader colRuleName;
        private System.Windows.Forms.ColumnHeader colRuleText;
        private System.Windows.Forms.ContextMenuStrip ctxMatchRules;
        private System.Windows.Forms.ToolStripMenuItem mniDeleteMatchRule;
        private System.Windows.Forms.ColumnHeader colRulePosition;
        private System.Windows.Forms.ColumnHeader colRuleLength;
        private System.Windows.Forms.ColumnHeader colRuleType;
    }
}
