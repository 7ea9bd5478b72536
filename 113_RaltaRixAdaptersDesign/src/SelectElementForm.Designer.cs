namespace RaltaRix.Adapters.Design
{
    partial class SelectElementForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectElementForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnCreateControl = new System.Windows.Forms.Button();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnCreateContainer = new System.Windows.Forms.Button();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.dgElements = new System.Windows.Forms.DataGridView();
            this.colLevelDG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colContainerDG = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colTagDG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colIDDG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colClassDG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colControlNameDG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnExpandHtml = new System.Windows.Forms.Button();
            this.btnCollapseHtml = new System.Windows.Forms.Button();
            this.rtbElement = new System.Windows.Forms.RichTextBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlFind = new System.Windows.Forms.Panel();
            this.lblSearchStatus = new System.Windows.Forms.Label();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.lblSearchResults = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.tbSearch = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlFooter.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).BeginInit();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgElements)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnlFind.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(606, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(125, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnCreateControl
            // 
            this.btnCreateControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateControl.Location = new System.Drawing.Point(344, 8);
            this.btnCreateControl.Name = "btnCreateControl";
            this.btnCreateControl.Size = new System.Drawing.Size(125, 23);
            this.btnCreateControl.TabIndex = 1;
            this.btnCreateControl.Text = "Create Control";
            this.btnCreateControl.UseVisualStyleBackColor = true;
            this.btnCreateControl.Click += new System.EventHandler(this.btnCreateControl_Click);
            // 
            // pnlFooter
            // 
            this.pnlFooter.Controls.Add(this.flowLayoutPanel1);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFooter.Location = new System.Drawing.Point(0, 0);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(734, 42);
            this.pnlFooter.TabIndex = 5;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnSelect);
            this.flowLayoutPanel1.Controls.Add(this.btnCreateControl);
            this.flowLayoutPanel1.Controls.Add(this.btnCreateContainer);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(734, 42);
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // btnSelect
            // 
            this.btnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSelect.Enabled = false;
            this.btnSelect.Location = new System.Drawing.Point(475, 8);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(125, 23);
            this.btnSelect.TabIndex = 2;
            this.btnSelect.Text = "Select";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Visible = false;
            // 
            // btnCreateContainer
            // 
            this.btnCreateContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateContainer.Location = new System.Drawing.Point(213, 8);
            this.btnCreateContainer.Name = "btnCreateContainer";
            this.btnCreateContainer.Size = new System.Drawing.Size(125, 23);
            this.btnCreateContainer.TabIndex = 0;
            this.btnCreateContainer.Text = "Create Container";
            this.btnCreateContainer.UseVisualStyleBackColor = true;
            this.btnCreateContainer.Click += new System.EventHandler(this.btnCreateContainer_Click);
            // 
            // scMain
            // 
            this.scMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMain.Location = new System.Drawing.Point(0, 0);
            this.scMain.Name = "scMain";
            this.scMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.Controls.Add(this.dgElements);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.Controls.Add(this.panel2);
            this.scMain.Size = new System.Drawing.Size(734, 492);
            this.scMain.SplitterDistance = 420;
            this.scMain.TabIndex = 7;
            // 
            // dgElements
            // 
            this.dgElements.AllowUserToAddRows = false;
            this.dgElements.AllowUserToDeleteRows = false;
            this.dgElements.AllowUserToResizeRows = false;
            this.dgElements.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgElements.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgElements.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgElements.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgElements.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLevelDG,
            this.colContainerDG,
            this.colTagDG,
            this.colIDDG,
            this.colClassDG,
            this.colControlNameDG});
            this.dgElements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgElements.Location = new System.Drawing.Point(0, 0);
            this.dgElements.MultiSelect = false;
            this.dgElements.Name = "dgElements";
            this.dgElements.ReadOnly = true;
            this.dgElements.RowHeadersVisible = false;
            this.dgElements.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgElements.Size = new System.Drawing.Size(734, 420);
            this.dgElements.TabIndex = 0;
            this.dgElements.SelectionChanged += new System.EventHandler(this.dgElements_SelectionChanged);
            // 
            // colLevelDG
            // 
            this.colLevelDG.DataPropertyName = "Level";
            this.colLevelDG.HeaderText = "Level";
            this.colLevelDG.Name = "colLevelDG";
            this.colLevelDG.ReadOnly = true;
            this.colLevelDG.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colLevelDG.Width = 45;
            // 
            // colContainerDG
            // 
            this.colContainerDG.DataPropertyName = "Container";
            this.colContainerDG.HeaderText = "Container";
            this.colContainerDG.Name = "colContainerDG";
            this.colContainerDG.ReadOnly = true;
            this.colContainerDG.Width = 60;
            // 
            // colTagDG
            // 
            this.colTagDG.DataPropertyName = "Tag";
            this.colTagDG.HeaderText = "Tag";
            this.colTagDG.Name = "colTagDG";
            this.colTagDG.ReadOnly = true;
            this.colTagDG.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colIDDG
            // 
            this.colIDDG.DataPropertyName = "Id";
            this.colIDDG.HeaderText = "HTML id";
            this.colIDDG.Name = "colIDDG";
            this.colIDDG.ReadOnly = true;
            this.colIDDG.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colIDDG.Width = 185;
            // 
            // colClassDG
            // 
            this.colClassDG.DataPropertyName = "Class";
            this.colClassDG.HeaderText = "HTML class";
            this.colClassDG.Name = "colClassDG";
            this.colClassDG.ReadOnly = true;
            this.colClassDG.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClassDG.Width = 185;
            // 
            // colControlNameDG
            // 
            this.colControlNameDG.DataPropertyName = "ControlName";
            this.colControlNameDG.HeaderText = "Control name";
            this.colControlNameDG.Name = "colControlNameDG";
            this.colControlNameDG.ReadOnly = true;
            this.colControlNameDG.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colControlNameDG.Width = 155;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.rtbElement);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(734, 68);
            this.panel2.TabIndex = 1;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.btnCopy);
            this.panel4.Controls.Add(this.btnExpandHtml);
            this.panel4.Controls.Add(this.btnCollapseHtml);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(734, 20);
            this.panel4.TabIndex = 4;
            // 
            // btnCopy
            // 
            this.btnCopy.FlatAppearance.BorderSize = 0;
            this.btnCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnCopy.Location = new System.Drawing.Point(3, -1);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(54, 20);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Copy";
            this.btnCopy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnExpandHtml
            // 
            this.btnExpandHtml.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExpandHtml.FlatAppearance.BorderSize = 0;
            this.btnExpandHtml.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExpandHtml.Image = global::RaltaRix.Adapters.Design.Properties.Resources.Editing_Expand_icon;
            this.btnExpandHtml.Location = new System.Drawing.Point(707, -1);
            this.btnExpandHtml.Name = "btnExpandHtml";
            this.btnExpandHtml.Size = new System.Drawing.Size(20, 20);
            this.btnExpandHtml.TabIndex = 4;
            this.btnExpandHtml.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.btnExpandHtml, "Expand to display entire OuterHtml");
            this.btnExpandHtml.UseVisualStyleBackColor = true;
            this.btnExpandHtml.Click += new System.EventHandler(this.btnExpandHtml_Click);
            // 
            // btnCollapseHtml
            // 
            this.btnCollapseHtml.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCollapseHtml.FlatAppearance.BorderSize = 0;
            this.btnCollapseHtml.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCollapseHtml.Image = global::RaltaRix.Adapters.Design.Properties.Resources.Editing_Collapse_icon;
            this.btnCollapseHtml.Location = new System.Drawing.Point(707, -1);
            this.btnCollapseHtml.Name = "btnCollapseHtml";
            this.btnCollapseHtml.Size = new System.Drawing.Size(20, 20);
            this.btnCollapseHtml.TabIndex = 5;
            this.btnCollapseHtml.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.btnCollapseHtml, "Collapse to show only tag name and attributes");
            this.btnCollapseHtml.UseVisualStyleBackColor = true;
            this.btnCollapseHtml.Click += new System.EventHandler(this.btnCollapseHtml_Click);
            // 
            // rtbElement
            // 
            this.rtbElement.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbElement.HideSelection = false;
            this.rtbElement.Location = new System.Drawing.Point(1, 21);
            this.rtbElement.Name = "rtbElement";
            this.rtbElement.ReadOnly = true;
            this.rtbElement.Size = new System.Drawing.Size(731, 47);
            this.rtbElement.TabIndex = 0;
            this.rtbElement.Text = "";
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.panel3);
            this.pnlMain.Controls.Add(this.panel1);
            this.pnlMain.Controls.Add(this.pnlFind);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(734, 566);
            this.pnlMain.TabIndex = 8;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.scMain);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 32);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(734, 492);
            this.panel3.TabIndex = 10;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pnlFooter);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 524);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(734, 42);
            this.panel1.TabIndex = 8;
            // 
            // pnlFind
            // 
            this.pnlFind.Controls.Add(this.lblSearchStatus);
            this.pnlFind.Controls.Add(this.btnPrevious);
            this.pnlFind.Controls.Add(this.lblSearchResults);
            this.pnlFind.Controls.Add(this.btnNext);
            this.pnlFind.Controls.Add(this.tbSearch);
            this.pnlFind.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFind.Enabled = false;
            this.pnlFind.Location = new System.Drawing.Point(0, 0);
            this.pnlFind.Name = "pnlFind";
            this.pnlFind.Size = new System.Drawing.Size(734, 32);
            this.pnlFind.TabIndex = 9;
            // 
            // lblSearchStatus
            // 
            this.lblSearchStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSearchStatus.AutoSize = true;
            this.lblSearchStatus.Location = new System.Drawing.Point(404, 10);
            this.lblSearchStatus.Name = "lblSearchStatus";
            this.lblSearchStatus.Size = new System.Drawing.Size(127, 13);
            this.lblSearchStatus.TabIndex = 5;
            this.lblSearchStatus.Text = "Updating search results...";
            this.lblSearchStatus.Visible = false;
            // 
            // btnPrevious
            // 
            this.btnPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrevious.FlatAppearance.BorderSize = 0;
            this.btnPrevious.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrevious.Image = global::RaltaRix.Adapters.Design.Properties.Resources.arrow_up;
            this.btnPrevious.Location = new System.Drawing.Point(398, 5);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(22, 22);
            this.btnPrevious.TabIndex = 1;
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // lblSearchResults
            // 
            this.lblSearchResults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSearchResults.AutoSize = true;
            this.lblSearchResults.Location = new System.Drawing.Point(453, 10);
            this.lblSearchResults.Name = "lblSearchResults";
            this.lblSearchResults.Size = new System.Drawing.Size(34, 13);
            this.lblSearchResults.TabIndex = 4;
            this.lblSearchResults.Text = "0 of 0";
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.FlatAppearance.BorderSize = 0;
            this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNext.Image = global::RaltaRix.Adapters.Design.Properties.Resources.arrow_down;
            this.btnNext.Location = new System.Drawing.Point(419, 5);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(22, 22);
            this.btnNext.TabIndex = 2;
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // tbSearch
            // 
            this.tbSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSearch.Location = new System.Drawing.Point(6, 6);
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new System.Drawing.Size(389, 20);
            this.tbSearch.TabIndex = 0;
            this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
            this.tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
            // 
            // SelectElementForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 566);
            this.Controls.Add(this.pnlMain);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectElementForm";
            this.Text = "Select Element";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SelectElementForm_FormClosed);
            this.Load += new System.EventHandler(this.SelectElementForm_Load);
            this.pnlFooter.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).EndInit();
            this.scMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgElements)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.pnlFind.ResumeLayout(false);
            this.pnlFind.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnCreateControl;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.SplitContainer scMain;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnlFind;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.TextBox tbSearch;
        private System.Windows.Forms.Label lblSearchResults;
        private System.Windows.Forms.Button btnCreateContainer;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.RichTextBox rtbElement;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button btnExpandHtml;
        private System.Windows.Forms.Button btnCollapseHtml;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblSearchStatus;
        private System.Windows.Forms.DataGridView dgElements;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLevelDG;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colContainerDG;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTagDG;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIDDG;
        private System.Windows.Forms.DataGridViewTextBoxColumn colClassDG;
        private System.Windows.Forms.DataGridViewTextBoxColumn colControlNameDG;
    }
}
