namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    partial class TableDesignerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbxTableSchema;
        private System.Windows.Forms.GroupBox gbxTableDesign;
        private System.Windows.Forms.ContextMenuStrip mnuTableCell;
        private System.Windows.Forms.ToolStripSeparator miTableMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miRemoveCellFromSchema;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripSeparator miEditMenuSpacer;
        private TableSchemaTreeView tvTableSchema;
        private System.Windows.Forms.MenuStrip msFileMenu;
        private System.Windows.Forms.ToolStripMenuItem miFile;
        private System.Windows.Forms.ToolStripMenuItem miSave;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.ToolStripMenuItem miEdit;
        private System.Windows.Forms.ToolStripMenuItem miUndo;
        private System.Windows.Forms.ToolStripMenuItem miRedo;
        private System.Windows.Forms.ToolStripSeparator miEditSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miRevert;
        private System.Windows.Forms.ToolStripMenuItem miClearTableSchema;
        private System.Windows.Forms.ToolStrip tbFileMenu;
        private System.Windows.Forms.ToolStripButton tbSave;
        private System.Windows.Forms.ToolStripSeparator tbSeparator1;
        private System.Windows.Forms.ToolStripButton tbUndo;
        private System.Windows.Forms.ToolStripButton tbRedo;
        private System.Windows.Forms.PropertyGrid pgrdSchema;
        private System.Windows.Forms.SplitContainer TreeViewPropertyGridSplitContainer;
        private System.Windows.Forms.SplitContainer TreeViewGridSplitContainer;
        private TableSchemaMatchDebugViewer matchDebugViewer;
        private System.Windows.Forms.SplitContainer GridDebuggerSplitContainer;
        private System.Windows.Forms.ToolStripMenuItem miRemoveRowFromSchema;
        private System.Windows.Forms.ToolStripMenuItem miDefineMatchCells;
        private System.Windows.Forms.ToolStripMenuItem miDefineDataCells;
        private System.Windows.Forms.ToolStripMenuItem miDefineTableSection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tbDefineMatchCell;
        private System.Windows.Forms.ToolStripButton tbDefineDataCell;
        private System.Windows.Forms.ToolStripButton tbDefineTableSection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tbRemoveCell;
        private System.Windows.Forms.ToolStripButton tbRemoveRow;
        private System.Windows.Forms.ToolStripButton tbRemoveTableSection;
        private System.Windows.Forms.ContextMenuStrip mnuExcludeMatch;
        private System.Windows.Forms.ToolStripMenuItem miExcludeMatch;
        private System.Windows.Forms.ToolStripButton tbRefreshMatching;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.WebBrowser webBrowser;

        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableDesignerForm));
            this.gbxTableSchema = new System.Windows.Forms.GroupBox();
            this.TreeViewPropertyGridSplitContainer = new System.Windows.Forms.SplitContainer();
            this.tvTableSchema = new RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaTreeView();
            this.pgrdSchema = new System.Windows.Forms.PropertyGrid();
            this.gbxTableDesign = new System.Windows.Forms.GroupBox();
            this.GridDebuggerSplitContainer = new System.Windows.Forms.SplitContainer();
            this.tableContainer = new RaltaRix.Adapters.Web.Design.TableDesign.TableContainer();
            this.matchDebugViewer = new RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaMatchDebugViewer();
            this.mnuTableCell = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDefineMatchCells = new System.Windows.Forms.ToolStripMenuItem();
            this.miDefineDataCells = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miDefineTableSection = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miRemoveCellFromSchema = new System.Windows.Forms.ToolStripMenuItem();
            this.miRemoveRowFromSchema = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miUndo = new System.Windows.Forms.ToolStripMenuItem();
            this.miRedo = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miRevert = new System.Windows.Forms.ToolStripMenuItem();
            this.miClearTableSchema = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditMenuSpacer = new System.Windows.Forms.ToolStripSeparator();
            this.msFileMenu = new System.Windows.Forms.MenuStrip();
            this.tbFileMenu = new System.Windows.Forms.ToolStrip();
            this.tbSave = new System.Windows.Forms.ToolStripButton();
            this.tbSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tbUndo = new System.Windows.Forms.ToolStripButton();
            this.tbRedo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tbDefineMatchCell = new System.Windows.Forms.ToolStripButton();
            this.tbDefineDataCell = new System.Windows.Forms.ToolStripButton();
            this.tbDefineTableSection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tbRemoveCell = new System.Windows.Forms.ToolStripButton();
            this.tbRemoveRow = new System.Windows.Forms.ToolStripButton();
            this.tbRemoveTableSection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tbRefreshMatching = new System.Windows.Forms.ToolStripButton();
            this.TreeViewGridSplitContainer = new System.Windows.Forms.SplitContainer();
            this.mnuExcludeMatch = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miExcludeMatch = new System.Windows.Forms.ToolStripMenuItem();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.gbxTableSchema.SuspendLayout();
            this.TreeViewPropertyGridSplitContainer.Panel1.SuspendLayout();
            this.TreeViewPropertyGridSplitContainer.Panel2.SuspendLayout();
            this.TreeViewPropertyGridSplitContainer.SuspendLayout();
            this.gbxTableDesign.SuspendLayout();
            this.GridDebuggerSplitContainer.Panel1.SuspendLayout();
            this.GridDebuggerSplitContainer.Panel2.SuspendLayout();
            this.GridDebuggerSplitContainer.SuspendLayout();
            this.mnuTableCell.SuspendLayout();
            this.msFileMenu.SuspendLayout();
            this.tbFileMenu.SuspendLayout();
            this.TreeViewGridSplitContainer.Panel1.SuspendLayout();
            this.TreeViewGridSplitContainer.Panel2.SuspendLayout();
            this.TreeViewGridSplitContainer.SuspendLayout();
            this.mnuExcludeMatch.SuspendLayout();
            this.SuspendLayout();
            //
            // gbxTableSchema
            //
            this.gbxTableSchema.Controls.Add(this.TreeViewPropertyGridSplitContainer);
            this.gbxTableSchema.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxTableSchema.Location = new System.Drawing.Point(5, 5);
            this.gbxTableSchema.Name = "gbxTableSchema";
            this.gbxTableSchema.Padding = new System.Windows.Forms.Padding(5, 3, 5, 5);
            this.gbxTableSchema.Size = new System.Drawing.Size(245, 603);
            this.gbxTableSchema.TabIndex = 2;
            this.gbxTableSchema.TabStop = false;
            this.gbxTableSchema.Text = "Table Schema";
            //
            // TreeViewPropertyGridSplitContainer
            //
            this.TreeViewPropertyGridSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeViewPropertyGridSplitContainer.Location = new System.Drawing.Point(5, 20);
            this.TreeViewPropertyGridSplitContainer.Name = "TreeViewPropertyGridSplitContainer";
            this.TreeViewPropertyGridSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.TreeViewPropertyGridSplitContainer.Panel1.Controls.Add(this.tvTableSchema);
            this.TreeViewPropertyGridSplitContainer.Panel1MinSize = 100;
            this.TreeViewPropertyGridSplitContainer.Panel2.Controls.Add(this.pgrdSchema);
            this.TreeViewPropertyGridSplitContainer.Panel2MinSize = 100;
            this.TreeViewPropertyGridSplitContainer.Size = new System.Drawing.Size(235, 578);
            this.TreeViewPropertyGridSplitContainer.SplitterDistance = 333;
            this.TreeViewPropertyGridSplitContainer.TabIndex = 10;
            //
            // tvTableSchema
            //
            this.tvTableSchema.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvTableSchema.Location = new System.Drawing.Point(0, 0);
            this.tvTableSchema.Margin = new System.Windows.Forms.Padding(4);
            this.tvTableSchema.Name = "tvTableSchema";
            this.tvTableSchema.Schema = null;
            this.tvTableSchema.SelectedSchemaPart = null;
            this.tvTableSchema.Size = new System.Drawing.Size(235, 333);
            this.tvTableSchema.TabIndex = 9;
            this.tvTableSchema.SchemaPartDeleted += new System.EventHandler<RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaPartActionEventArgs>(this.SchemaPartDeletedEventHandler);
            this.tvTableSchema.SchemaPartSelected += new System.EventHandler<RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaPartSelectedEventArgs>(this.BeforeSchemaPartSelectedEventHandler);
            this.tvTableSchema.TableSchemaDeleted += new System.EventHandler(this.ClearTableSchemaEventHandler);
            this.tvTableSchema.SchemaPartNameChanged += new System.EventHandler<RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaPartNameChangeEventArgs>(this.SchemaPartNameChangedEventHandler);
            //
            // pgrdSchema
            //
            this.pgrdSchema.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgrdSchema.Location = new System.Drawing.Point(0, 0);
            this.pgrdSchema.Name = "pgrdSchema";
            this.pgrdSchema.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.pgrdSchema.Size = new System.Drawing.Size(235, 241);
            this.pgrdSchema.TabIndex = 7;
            this.pgrdSchema.ToolbarVisible = false;
            this.pgrdSchema.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropertyGridValueChangedEventHandler);
            //
            // gbxTableDesign
            //
            this.gbxTableDesign.Controls.Add(this.GridDebuggerSplitContainer);
            this.gbxTableDesign.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxTableDesign.Location = new System.Drawing.Point(0, 5);
            this.gbxTableDesign.Name = "gbxTableDesign";
            this.gbxTableDesign.Padding = new System.Windows.Forms.Padding(5);
            this.gbxTableDesign.Size = new System.Drawing.Size(657, 603);
            this.gbxTableDesign.TabIndex = 3;
            this.gbxTableDesign.TabStop = false;
            this.gbxTableDesign.Text = "Table Design";
            //
            // GridDebuggerSplitContainer
            //
            this.GridDebuggerSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridDebuggerSplitContainer.Location = new System.Drawing.Point(5, 22);
            this.GridDebuggerSplitContainer.Name = "GridDebuggerSplitContainer";
            this.GridDebuggerSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.GridDebuggerSplitContainer.Panel1.Controls.Add(this.tableContainer);
            this.GridDebuggerSplitContainer.Panel1MinSize = 0;
            this.GridDebuggerSplitContainer.Panel2.Controls.Add(this.matchDebugViewer);
            this.GridDebuggerSplitContainer.Panel2MinSize = 60;
            this.GridDebuggerSplitContainer.Size = new System.Drawing.Size(647, 576);
            this.GridDebuggerSplitContainer.SplitterDistance = 427;
            this.GridDebuggerSplitContainer.TabIndex = 2;
            //
            // tableContainer
            //
            this.tableContainer.AutoScroll = true;
            this.tableContainer.BackColor = System.Drawing.Color.White;
            this.tableContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tableContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableContainer.Location = new System.Drawing.Point(0, 0);
            this.tableContainer.Margin = new System.Windows.Forms.Padding(0);
            this.tableContainer.Name = "tableContainer";
            this.tableContainer.Size = new System.Drawing.Size(647, 427);
            this.tableContainer.TabIndex = 0;
            //
            // matchDebugViewer
            //
            this.matchDebugViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.matchDebugViewer.Location = new System.Drawing.Point(0, 0);
            this.matchDebugViewer.Margin = new System.Windows.Forms.Padding(4);
            this.matchDebugViewer.MatchFailureDetails = null;
            this.matchDebugViewer.Name = "matchDebugViewer";
            this.matchDebugViewer.Size = new System.Drawing.Size(647, 145);
            this.matchDebugViewer.TabIndex = 1;
            this.matchDebugViewer.MatchFailureSelected += new System.EventHandler<RaltaRix.Adapters.Web.Design.TableDesign.TableSchemaMatchFailureSelectedEventArgs>(this.MatchFailureSelectedEventHandler);
            //
            // mnuTableCell
            //
            this.mnuTableCell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDefineMatchCells,
            this.toolStripSeparator1,
            this.miDefineTableSection,
            this.miDefineDataCells,
            this.miTableMenuSeparator1,
            this.miRemoveCellFromSchema,
            this.miRemoveRowFromSchema});
            this.mnuTableCell.Name = "contextMenuStrip1";
            this.mnuTableCell.Size = new System.Drawing.Size(274, 136);
            this.mnuTableCell.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.TableContextMenuClosingEventHandler);
            this.mnuTableCell.Opening += new System.ComponentModel.CancelEventHandler(this.TableContextMenuOpeningEventHandler);
            //
            // miDefineMatchCells
            //
            this.miDefineMatchCells.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableCellMatch;
            this.miDefineMatchCells.Name = "miDefineMatchCells";
            this.miDefineMatchCells.Size = new System.Drawing.Size(273, 24);
            this.miDefineMatchCells.Text = "Define &Match Cell(s)";
            this.miDefineMatchCells.Click += new System.EventHandler(this.DefineMatchCellClickEventHandler);
            //
            // miDefineDataCells
            //
            this.miDefineDataCells.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableCellData;
            this.miDefineDataCells.Name = "miDefineDataCells";
            this.miDefineDataCells.Size = new System.Drawing.Size(273, 24);
            this.miDefineDataCells.Text = "Define &Data Cell(s)";
            this.miDefineDataCells.Click += new System.EventHandler(this.DefineDataCellClickEventHandler);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(270, 6);
            //
            // miDefineTableSection
            //
            this.miDefineTableSection.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableSection;
            this.miDefineTableSection.Name = "miDefineTableSection";
            this.miDefineTableSection.Size = new System.Drawing.Size(273, 24);
            this.miDefineTableSection.Text = "Define &Table Section";
            this.miDefineTableSection.Click += new System.EventHandler(this.DefineTableSectionClickEventHandler);
            //
            // miTableMenuSeparator1
            //
            this.miTableMenuSeparator1.Name = "miTableMenuSeparator1";
            this.miTableMenuSeparator1.Size = new System.Drawing.Size(270, 6);
            //
            // miRemoveCellFromSchema
            //
            this.miRemoveCellFromSchema.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveCell;
            this.miRemoveCellFromSchema.Name = "miRemoveCellFromSchema";
            this.miRemoveCellFromSchema.Size = new System.Drawing.Size(273, 24);
            this.miRemoveCellFromSchema.Text = "Remove &Cell(s) from Schema";
            this.miRemoveCellFromSchema.Click += new System.EventHandler(this.RemoveCellsFromSchemaClickEventHandler);
            //
            // miRemoveRowFromSchema
            //
            this.miRemoveRowFromSchema.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveRow;
            this.miRemoveRowFromSchema.Name = "miRemoveRowFromSchema";
            this.miRemoveRowFromSchema.Size = new System.Drawing.Size(273, 24);
            this.miRemoveRowFromSchema.Text = "Remove &Row(s) from Schema";
            this.miRemoveRowFromSchema.Click += new System.EventHandler(this.RemoveRowsFromSchemaClickEventHandler);
            //
            // toolTip
            //
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            //
            // miFile
            //
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSave,
            this.miExit});
            this.miFile.Name = "miFile";
            this.miFile.Size = new System.Drawing.Size(44, 24);
            this.miFile.Text = "File";
            //
            // miSave
            //
            this.miSave.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Save;
            this.miSave.Name = "miSave";
            this.miSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.miSave.Size = new System.Drawing.Size(159, 24);
            this.miSave.Text = "Save";
            this.miSave.Click += new System.EventHandler(this.SaveClickEventHandler);
            //
            // miExit
            //
            this.miExit.Name = "miExit";
            this.miExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.miExit.Size = new System.Drawing.Size(159, 24);
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.ExitClickEventHandler);
            //
            // miEdit
            //
            this.miEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUndo,
            this.miRedo,
            this.miEditSeparator1,
            this.miRevert,
            this.miClearTableSchema});
            this.miEdit.Name = "miEdit";
            this.miEdit.Size = new System.Drawing.Size(47, 24);
            this.miEdit.Text = "Edit";
            //
            // miUndo
            //
            this.miUndo.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Undo;
            this.miUndo.Name = "miUndo";
            this.miUndo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
            this.miUndo.Size = new System.Drawing.Size(300, 24);
            this.miUndo.Text = "Undo";
            this.miUndo.Click += new System.EventHandler(this.UndoClickEventHandler);
            //
            // miRedo
            //
            this.miRedo.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Redo;
            this.miRedo.Name = "miRedo";
            this.miRedo.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Z)));
            this.miRedo.Size = new System.Drawing.Size(300, 24);
            this.miRedo.Text = "Redo";
            this.miRedo.Click += new System.EventHandler(this.RedoClickEventHandler);
            //
            // miEditSeparator1
            //
            this.miEditSeparator1.Name = "miEditSeparator1";
            this.miEditSeparator1.Size = new System.Drawing.Size(297, 6);
            //
            // miRevert
            //
            this.miRevert.Name = "miRevert";
            this.miRevert.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.miRevert.Size = new System.Drawing.Size(300, 24);
            this.miRevert.Text = "Revert All Changes";
            this.miRevert.Click += new System.EventHandler(this.RevertClickEventHandler);
            //
            // miClearTableSchema
            //
            this.miClearTableSchema.Name = "miClearTableSchema";
            this.miClearTableSchema.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.C)));
            this.miClearTableSchema.Size = new System.Drawing.Size(300, 24);
            this.miClearTableSchema.Text = "Clear Table Schema";
            this.miClearTableSchema.Click += new System.EventHandler(this.ClearTableSchemaEventHandler);
            //
            // miEditMenuSpacer
            //
            this.miEditMenuSpacer.Name = "miEditMenuSpacer";
            this.miEditMenuSpacer.Size = new System.Drawing.Size(224, 6);
            //
            // msFileMenu
            //
            this.msFileMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miEdit});
            this.msFileMenu.Location = new System.Drawing.Point(0, 0);
            this.msFileMenu.Name = "msFileMenu";
            this.msFileMenu.Size = new System.Drawing.Size(916, 28);
            this.msFileMenu.TabIndex = 10;
            this.msFileMenu.Text = "menuStrip1";
            //
            // tbFileMenu
            //
            this.tbFileMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbSave,
            this.tbSeparator1,
            this.tbUndo,
            this.tbRedo,
            this.toolStripSeparator2,
            this.tbDefineMatchCell,
            this.tbDefineDataCell,
            this.tbDefineTableSection,
            this.toolStripSeparator3,
            this.tbRemoveCell,
            this.tbRemoveRow,
            this.tbRemoveTableSection,
            this.toolStripSeparator4,
            this.tbRefreshMatching});
            this.tbFileMenu.Location = new System.Drawing.Point(0, 28);
            this.tbFileMenu.Name = "tbFileMenu";
            this.tbFileMenu.Size = new System.Drawing.Size(916, 25);
            this.tbFileMenu.TabIndex = 11;
            this.tbFileMenu.Text = "toolStrip1";
            //
            // tbSave
            //
            this.tbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbSave.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Save;
            this.tbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbSave.Name = "tbSave";
            this.tbSave.Size = new System.Drawing.Size(23, 22);
            this.tbSave.Text = "&Save";
            this.tbSave.ToolTipText = "Save (Ctrl-S)";
            this.tbSave.Click += new System.EventHandler(this.SaveClickEventHandler);
            //
            // tbSeparator1
            //
            this.tbSeparator1.Name = "tbSeparator1";
            this.tbSeparator1.Size = new System.Drawing.Size(6, 25);
            //
            // tbUndo
            //
            this.tbUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbUndo.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Undo;
            this.tbUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbUndo.Name = "tbUndo";
            this.tbUndo.Size = new System.Drawing.Size(23, 22);
            this.tbUndo.Text = "Undo";
            this.tbUndo.ToolTipText = "Undo (Ctrl-Z)";
            this.tbUndo.Click += new System.EventHandler(this.UndoClickEventHandler);
            //
            // tbRedo
            //
            this.tbRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRedo.Image = RaltaRix.Adapters.Web.Design.Properties.Resources.Redo;
            this.tbRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRedo.Name = "tbRedo";
            this.tbRedo.Size = new System.Drawing.Size(23, 22);
            this.tbRedo.Text = "Redo";
            this.tbRedo.ToolTipText = "Redo (Ctrl-Shift-Z)";
            this.tbRedo.Click += new System.EventHandler(this.RedoClickEventHandler);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            //
            // tbDefineMatchCell
            //
            this.tbDefineMatchCell.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDefineMatchCell.Enabled = false;
            this.tbDefineMatchCell.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableCellMatch;
            this.tbDefineMatchCell.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbDefineMatchCell.Name = "tbDefineMatchCell";
            this.tbDefineMatchCell.Size = new System.Drawing.Size(23, 22);
            this.tbDefineMatchCell.Text = "Define Match Cell(s)";
            this.tbDefineMatchCell.Click += new System.EventHandler(this.DefineMatchCellClickEventHandler);
            //
            // tbDefineDataCell
            //
            this.tbDefineDataCell.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDefineDataCell.Enabled = false;
            this.tbDefineDataCell.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableCellData;
            this.tbDefineDataCell.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbDefineDataCell.Name = "tbDefineDataCell";
            this.tbDefineDataCell.Size = new System.Drawing.Size(23, 22);
            this.tbDefineDataCell.Text = "Define Data Cell(s)";
            this.tbDefineDataCell.ToolTipText = "Define Data Cell(s)";
            this.tbDefineDataCell.Click += new System.EventHandler(this.DefineDataCellClickEventHandler);
            //
            // tbDefineTableSection
            //
            this.tbDefineTableSection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDefineTableSection.Enabled = false;
            this.tbDefineTableSection.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableSection;
            this.tbDefineTableSection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbDefineTableSection.Name = "tbDefineTableSection";
            this.tbDefineTableSection.Size = new System.Drawing.Size(23, 22);
            this.tbDefineTableSection.Text = "Define Table Section";
            this.tbDefineTableSection.Click += new System.EventHandler(this.DefineTableSectionClickEventHandler);
            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            //
            // tbRemoveCell
            //
            this.tbRemoveCell.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRemoveCell.Enabled = false;
            this.tbRemoveCell.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveCell;
            this.tbRemoveCell.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRemoveCell.Name = "tbRemoveCell";
            this.tbRemoveCell.Size = new System.Drawing.Size(23, 22);
            this.tbRemoveCell.Text = "Remove Cell(s) from Schema";
            this.tbRemoveCell.Click += new System.EventHandler(this.RemoveCellsFromSchemaClickEventHandler);
            //
            // tbRemoveRow
            //
            this.tbRemoveRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRemoveRow.Enabled = false;
            this.tbRemoveRow.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveRow;
            this.tbRemoveRow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRemoveRow.Name = "tbRemoveRow";
            this.tbRemoveRow.Size = new System.Drawing.Size(23, 22);
            this.tbRemoveRow.Text = "Remove Row(s) from Schema";
            this.tbRemoveRow.Click += new System.EventHandler(this.RemoveRowsFromSchemaClickEventHandler);
            //
            // tbRemoveTableSection
            //
            this.tbRemoveTableSection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRemoveTableSection.Enabled = false;
            this.tbRemoveTableSection.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveSection;
            this.tbRemoveTableSection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRemoveTableSection.Name = "tbRemoveTableSection";
            this.tbRemoveTableSection.Size = new System.Drawing.Size(23, 22);
            this.tbRemoveTableSection.Text = "Remove Table Section";
            this.tbRemoveTableSection.Click += new System.EventHandler(this.RemoveTableSectionFromSchemaClickEventHandler);
            //
            // toolStripSeparator4
            //
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            //
            // tbRefreshMatching
            //
            this.tbRefreshMatching.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRefreshMatching.Image = ((System.Drawing.Image)(resources.GetObject("tbRefreshMatching.Image")));
            this.tbRefreshMatching.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRefreshMatching.Name = "tbRefreshMatching";
            this.tbRefreshMatching.Size = new System.Drawing.Size(23, 22);
            this.tbRefreshMatching.Text = "Refresh Matching";
            this.tbRefreshMatching.ToolTipText = "Refresh Matching (F5)";
            this.tbRefreshMatching.Click += new System.EventHandler(this.RefreshMatchingClickEventHandler);
            //
            // TreeViewGridSplitContainer
            //
            this.TreeViewGridSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeViewGridSplitContainer.Location = new System.Drawing.Point(0, 53);
            this.TreeViewGridSplitContainer.Name = "TreeViewGridSplitContainer";
            this.TreeViewGridSplitContainer.Panel1.Controls.Add(this.gbxTableSchema);
            this.TreeViewGridSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(5, 5, 0, 5);
            this.TreeViewGridSplitContainer.Panel1MinSize = 250;
            this.TreeViewGridSplitContainer.Panel2.Controls.Add(this.gbxTableDesign);
            this.TreeViewGridSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(0, 5, 5, 5);
            this.TreeViewGridSplitContainer.Panel2MinSize = 100;
            this.TreeViewGridSplitContainer.Size = new System.Drawing.Size(916, 613);
            this.TreeViewGridSplitContainer.SplitterDistance = 250;
            this.TreeViewGridSplitContainer.TabIndex = 12;
            //
            // mnuExcludeMatch
            //
            this.mnuExcludeMatch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miExcludeMatch});
            this.mnuExcludeMatch.Name = "mnuIncludeRow";
            this.mnuExcludeMatch.Size = new System.Drawing.Size(175, 28);
            //
            // miExcludeMatch
            //
            this.miExcludeMatch.Name = "miExcludeMatch";
            this.miExcludeMatch.Size = new System.Drawing.Size(174, 24);
            this.miExcludeMatch.Text = "&Exclude Match";
            this.miExcludeMatch.Click += new System.EventHandler(this.ExcludeMatchClickEventHandler);
            //
            // webBrowser
            //
            this.webBrowser.Location = new System.Drawing.Point(-1, -1);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(1, 1);
            this.webBrowser.TabIndex = 13;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            //
            // TableDesignerForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(916, 666);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.TreeViewGridSplitContainer);
            this.Controls.Add(this.tbFileMenu);
            this.Controls.Add(this.msFileMenu);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.MinimumSize = new System.Drawing.Size(550, 400);
            this.Name = "TableDesignerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HTML Table Designer";
            this.Click += new System.EventHandler(this.ExcludeMatchClickEventHandler);
            this.gbxTableSchema.ResumeLayout(false);
            this.TreeViewPropertyGridSplitContainer.Panel1.ResumeLayout(false);
            this.TreeViewPropertyGridSplitContainer.Panel2.ResumeLayout(false);
            this.TreeViewPropertyGridSplitContainer.ResumeLayout(false);
            this.gbxTableDesign.ResumeLayout(false);
            this.GridDebuggerSplitContainer.Panel1.ResumeLayout(false);
            this.GridDebuggerSplitContainer.Panel2.ResumeLayout(false);
            this.GridDebuggerSplitContainer.ResumeLayout(false);
            this.mnuTableCell.ResumeLayout(false);
            this.msFileMenu.ResumeLayout(false);
            this.msFileMenu.PerformLayout();
            this.tbFileMenu.ResumeLayout(false);
            this.tbFileMenu.PerformLayout();
            this.TreeViewGridSplitContainer.Panel1.ResumeLayout(false);
            this.TreeViewGridSplitContainer.Panel2.ResumeLayout(false);
            this.TreeViewGridSplitContainer.ResumeLayout(false);
            this.mnuExcludeMatch.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
