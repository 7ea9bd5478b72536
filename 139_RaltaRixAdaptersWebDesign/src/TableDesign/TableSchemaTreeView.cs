/*
 * Shows a TableSchema as an editable Windows Forms tree and turns user actions into events for an
 * owning editor to act on. Setting Schema rebuilds the whole tree: one root node for the table,
 * then rows and nested sections from Layout, with each row's cells ordered by column. Every node
 * is a GridTreeNode holding a reference to its schema part, which is how clicks, keys, menu items
 * and label edits map back to the model. Deletes, renames and selections are not applied here but
 * raised as events, and rename and select handlers can veto through their event arguments.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.Design.Properties;
#endregion

namespace RaltaRix.Adapters.Web.Design.TableDesign {
  public class TableSchemaTreeView : UserControl {
    /// <summary>
    /// The table the tree was last built from; it is written only through the Schema setter, which
    /// always rebuilds the tree.
    /// </summary>
    private TableSchema mSchema;
    /// <summary>
    /// Backing delegates for the four public events below, invoked through the Do...Event methods,
    /// which skip the call when nothing is subscribed.
    /// </summary>
    private EventHandler mTableSchemaDeleted;
    private EventHandler<TableSchemaPartActionEventArgs> mSchemaPartDeleted;
    private EventHandler<TableSchemaPartNameChangeEventArgs> mSchemaPartNameChanged;
    private EventHandler<TableSchemaPartSelectedEventArgs> mSchemaPartSelected;
    /// <summary>
    /// Node image indices follow the order of the Add calls in the constructor: 0 table, 1 section,
    /// 2 row, 3 cell, 4 match cell, 5 data cell.
    /// </summary>
    private ImageList mSchemaImageList;
    private IContainer components;
    private TreeView tvTableSchema;
    private ContextMenuStrip mnuTreeRow;
    private ToolStripMenuItem miRemoveRow;
    private ContextMenuStrip mnuTreeCell;
    private ToolStripMenuItem deleteCellDefinitionToolStripMenuItem;
    private ContextMenuStrip mnuTreeTableSection;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem deleteTableSectionToolStripMenuItem;
    private ToolStripMenuItem miRenameCell;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem miRenameTableSection;
    private ContextMenuStrip mnuTable;
    private ToolStripMenuItem deleteTableSchemaDefinitionToolStripMenuItem;
    private ToolStripMenuItem miRenameTable;
    private ToolStripSeparator toolStripSeparator1;

    public TableSchemaTreeView() {
      InitializeComponent();
      // InitializeComponent runs first so the tree and menus exist; the image list is attached to
      // the tree only by RebuildTree when a schema is present.
      mSchemaImageList = new ImageList();
      mSchemaImageList.TransparentColor = Color.Transparent;
      mSchemaImageList.Images.Add("Table.bmp", Resources.Table);
      mSchemaImageList.Images.Add("TableSection.bmp", Resources.TableSection);
      mSchemaImageList.Images.Add("TableRow.bmp", Resources.TableRow);
      mSchemaImageList.Images.Add("TableCell.bmp", Resources.TableCell);
      mSchemaImageList.Images.Add("TableCellMatch.bmp", Resources.TableCellMatch);
      mSchemaImageList.Images.Add("TableCellData.bmp", Resources.TableCellData);
    }

    #region [ Event Handlers ]

    /// <summary>
    /// Starts in-place label editing only when the node's schema part is nameable;
    /// BeforeLabelEditEventHandler applies the same check to edits started any other way.
    /// </summary>
    private static void EditNodeName(GridTreeNode node) {
      if (node.CanRename) {
        node.BeginEdit();
      }
    }

    /// <summary>
    /// A right-click does not move the tree selection, so the owner is told of the clicked part
    /// here; the handler's cancel result is not used on this path.
    /// </summary>
    private void NodeMouseClickEventHandler(object sender, TreeNodeMouseClickEventArgs e) {
      var node = e.Node as GridTreeNode;
      if (e.Button == MouseButtons.Right && node != null) {
        DoSchemaPartSelectedEvent(node.Schema);
      }
    }

    /// <summary>
    /// Shared by the remove-row, remove-cell and remove-section menu items; it reports the selected
    /// node's part and leaves removal to the SchemaPartDeleted subscriber.
    /// </summary>
    private void DeleteTableSchemaEventHandler(object sender, EventArgs e) {
      var node = tvTableSchema.SelectedNode as GridTreeNode;
      if (node != null) {
        DoSchemaPartDeletedEvent(node.Schema);
      }
    }

    private void DeleteEntireTableSchemaEventHandler(object sender, EventArgs e) {
      DoTableSchemaDeletedEvent();
    }

    private void BeforeLabelEditEventHandler(object sender, NodeLabelEditEventArgs e) {
      var node = e.Node as GridTreeNode;
      if (node == null || !node.CanRename) {
        e.CancelEdit = true;
      }
    }

    private void NodeMouseDoubleClickEventHandler(object sender, TreeNodeMouseClickEventArgs e) {
      EditNodeName(e.Node as GridTreeNode);
    }

    private void RenameMenuItemClickEventHandler(object sender, EventArgs e) {
      var node = tvTableSchema.SelectedNode as GridTreeNode;
      if (node != null) {
        EditNodeName(node);
      }
    }

    /// <summary>
    /// Nodes with a null Schema, such as the placeholder root built when no table is set, ignore
    /// Delete and F2. Delete on the root clears the whole table, while Delete on any other node
    /// removes just that part.
    /// </summary>
    private void TreeKeyUpEventHandler(object sender, KeyEventArgs e) {
      var node = tvTableSchema.SelectedNode as GridTreeNode;
      if (node != null) {
        if (node.Schema != null) {
          if (e.KeyCode == Keys.Delete) {
            if (node.Schema is TableSchema) {
              DoTableSchemaDeletedEvent();
            }
            else {
              DoSchemaPartDeletedEvent(node.Schema);
            }
            e.Handled = true;
          }
          else {
            if (e.KeyCode == Keys.F2) {
              EditNodeName(node);
              e.Handled = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// A null or empty label is rejected, so a blank name is never passed on. Otherwise the new
    /// text stays only if DoSchemaPartNameChangedEvent returns true.
    /// </summary>
    private void AfterLabelEditEventHandler(object sender, NodeLabelEditEventArgs e) {
      if (!string.IsNullOrEmpty(e.Label)) {
        var node = e.Node as GridTreeNode;
        if (node != null) {
          e.CancelEdit = !DoSchemaPartNameChangedEvent(node.Schema, e.Label);
        }
      }
      else {
        e.CancelEdit = true;
      }
    }

    private void BeforeSelectEventHandler(object sender, TreeViewCancelEventArgs e) {
      // Only mouse and keyboard selections are reported; programmatic changes, such as the
      // SelectedSchemaPart setter, arrive with another action value and pass without raising
      // SchemaPartSelected.
      if (e.Action != TreeViewAction.ByMouse && e.Action != TreeViewAction.ByKeyboard) {
        return;
      }

      var node = e.Node as GridTreeNode;
      if (node != null) {
        // A subscriber that sets Cancel keeps the previous node selected.
        e.Cancel = !DoSchemaPartSelectedEvent(node.Schema);
      }
    }
    #endregion

    #region [ Methods ]

    /// <summary>
    /// BeginUpdate and EndUpdate in try/finally suppress repainting during the rebuild and always
    /// restore it, even if building throws. The root node is added even when Schema is null,
    /// showing the text "Table" with a null part.
    /// </summary>
    private void RebuildTree() {
      tvTableSchema.BeginUpdate();
      try {
        tvTableSchema.Nodes.Clear();
        var tableSchemaTreeNode = new TableTreeNode(Schema);
        tableSchemaTreeNode.ContextMenuStrip = mnuTable;
        tvTableSchema.Nodes.Add(tableSchemaTreeNode);

        if (Schema != null) {
          // Builds beneath the root node added just above, which is always Nodes[0] after the
          // Clear.
          BuildHierarchyLevel(mSchema.Layout, tvTableSchema.Nodes[0].Nodes);
          tvTableSchema.ImageList = mSchemaImageList;
          tvTableSchema.ExpandAll();
        }
      }
      finally {
        tvTableSchema.EndUpdate();
      }
    }

    /// <summary>
    /// Recursive: a section's children are built into its own node before that node is added, while
    /// a row is added first and then filled with cells. Parts that are neither rows nor sections
    /// get no node.
    /// </summary>
    private void BuildHierarchyLevel(List<ITableSchemaPart> tableSchemaLayout, TreeNodeCollection treeNodes) {
      foreach (ITableSchemaPart schemaPart in tableSchemaLayout) {
        if (schemaPart is TableSchemaRow) {
          var tableSchemaRow = schemaPart as TableSchemaRow;
          var ttRow = new TableRowTreeNode("Row", tableSchemaRow);
          ttRow.ContextMenuStrip = mnuTreeRow;

          treeNodes.Add(ttRow);

          SortedList<int, TableSchemaCell> sortedCells = GenerateSortedCellList(tableSchemaRow.Cells);

          foreach (KeyValuePair<int, TableSchemaCell> cellPair in sortedCells) {
            TableSchemaCell tableSchemaCell = cellPair.Value;
            TableCellTreeNode tv;
            if (tableSchemaCell is TableSchemaMatchCell) {
              tv = new TableMatchCellTreeNode(tableSchemaCell);
            }
            else {
              tv = new TableDataCellTreeNode(tableSchemaCell);
            }
            tv.ContextMenuStrip = mnuTreeCell;
            ttRow.Nodes.Add(tv);
          }
        }
        else {
          if (schemaPart is TableSchemaSection) {
            var tableSchemaSection = schemaPart as TableSchemaSection;
            var tst = new TableSectionTreeNode(tableSchemaSection);
            tst.ContextMenuStrip = mnuTreeTableSection;
            BuildHierarchyLevel(tableSchemaSection.Layout, tst.Nodes);
            treeNodes.Add(tst);
          }
        }
      }
    }

    /// <summary>
    /// Orders cells by ascending Column: cells with columns 3, 1, 2 come out as 1, 2, 3. Two cells
    /// with the same Column make SortedList.Add throw ArgumentException.
    /// </summary>
    private static SortedList<int, TableSchemaCell> GenerateSortedCellList(IEnumerable<TableSchemaCell> cells) {
      SortedList<int, TableSchemaCell> list = new SortedList<int, TableSchemaCell>();
      foreach (TableSchemaCell tableViewCell in cells) {
        list.Add(tableViewCell.Column, tableViewCell);
      }
      return list;
    }

    /// <summary>
    /// Depth-first search that compares parts by reference and returns the first match, or null
    /// when no node holds the part.
    /// </summary>
    private GridTreeNode FindSchemaPartNodeInTree(ITableSchemaPart schemaPart, TreeNodeCollection nodes) {
      foreach (GridTreeNode node in nodes) {
        if (node.Schema == schemaPart) {
          return node;
        }

        if (node.Nodes.Count > 0) {
          GridTreeNode found = FindSchemaPartNodeInTree(schemaPart, node.Nodes);
          if (found != null) {
            return found;
          }
        }
      }

      return null;
    }

    private void DoSchemaPartDeletedEvent(ITableSchemaPart schemaPart) {
      if (mSchemaPartDeleted != null) {
        mSchemaPartDeleted(this, new TableSchemaPartActionEventArgs(schemaPart));
      }
    }

    /// <summary>
    /// Returns true to allow the selection, including when nothing is subscribed; the arguments
    /// start with Cancel false.
    /// </summary>
    private bool DoSchemaPartSelectedEvent(ITableSchemaPart schemaPart) {
      if (mSchemaPartSelected != null) {
        var e = new TableSchemaPartSelectedEventArgs(schemaPart, false);
        mSchemaPartSelected(this, e);
        return !e.Cancel;
      }
      return true;
    }

    private void DoTableSchemaDeletedEvent() {
      if (mTableSchemaDeleted != null) {
        mTableSchemaDeleted(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Returns true only when a subscriber exists and leaves Cancel unset. With no subscriber it
    /// returns false, so AfterLabelEditEventHandler cancels the edit.
    /// </summary>
    private bool DoSchemaPartNameChangedEvent(ITableSchemaPart schemaPart, string newName) {
      bool cancel = false;
      if (mSchemaPartNameChanged != null) {
        var e = new TableSchemaPartNameChangeEventArgs(schemaPart, newName);
        mSchemaPartNameChanged(this, e);
        cancel = !e.Cancel;
      }
      return cancel;
    }

    /// <summary>
    /// Re-reads the name of an existing node after the owner changes the model, without rebuilding
    /// the tree; unknown parts are ignored.
    /// </summary>
    public void UpdateSchemaPart(ITableSchemaPart schema) {
      GridTreeNode node = FindSchemaPartNodeInTree(schema, tvTableSchema.Nodes);
      if (node != null) {
        node.Update();
      }
    }

    #endregion

    #region [ Properties ]

    public TableSchema Schema {
      get {
        return mSchema;
      }
      set {
        mSchema = value;
        RebuildTree();
      }
    }

    /// <summary>
    /// Reads null when no node is selected. Setting a part that is not in the tree sets
    /// SelectedNode to null, which clears the selection.
    /// </summary>
    public ITableSchemaPart SelectedSchemaPart {
      get {
        ITableSchemaPart schemaPart = null;
        var node = tvTableSchema.SelectedNode as GridTreeNode;
        if (node != null) {
          schemaPart = node.Schema;
        }
        return schemaPart;
      }
      set {
        tvTableSchema.SelectedNode = FindSchemaPartNodeInTree(value, tvTableSchema.Nodes);
      }
    }

    #endregion

    #region [ Events ]

    public event EventHandler<TableSchemaPartActionEventArgs> SchemaPartDeleted {
      add {
        mSchemaPartDeleted += value;
      }
      remove {
        mSchemaPartDeleted -= value;
      }
    }

    public event EventHandler<TableSchemaPartSelectedEventArgs> SchemaPartSelected {
      add {
        mSchemaPartSelected += value;
      }
      remove {
        mSchemaPartSelected -= value;
      }
    }

    public event EventHandler TableSchemaDeleted {
      add {
        mTableSchemaDeleted += value;
      }
      remove {
        mTableSchemaDeleted -= value;
      }
    }

    public event EventHandler<TableSchemaPartNameChangeEventArgs> SchemaPartNameChanged {
      add {
        mSchemaPartNameChanged += value;
      }
      remove {
        mSchemaPartNameChanged -= value;
      }
    }

    #endregion

    #region [ Internal Classes ]

    #region [ GridTreeNode ]

    private abstract class GridTreeNode : TreeNode {
      /// <summary>
      /// The model object this node stands for; every handler above works through this reference
      /// rather than the node text.
      /// </summary>
      public ITableSchemaPart Schema;

      public bool CanRename {
        [System.Diagnostics.DebuggerStepThrough]
        get {
          return Schema is INameableTableSchemaPart;
        }
      }

      /// <summary>
      /// Non-nameable parts keep the text set by their constructor.
      /// </summary>
      public virtual void Update() {
        var nameable = Schema as INameableTableSchemaPart;
        if (nameable != null) {
          Text = nameable.Name;
        }
      }
    }
    #endregion

    #region [ TableTreeNode ]
    private class TableTreeNode : GridTreeNode {
      /// <summary>
      /// A null table gives the placeholder text "Table" and leaves Schema null.
      /// </summary>
      public TableTreeNode(TableSchema tableSchema) {
        if (tableSchema != null) {
          Text = tableSchema.Name;
        }
        else {
          Text = "Table";
        }
        ImageIndex = 0;
        SelectedImageIndex = 0;
        Schema = tableSchema;
      }
    }
    #endregion

    #region [ TableRowNode ]
    private class TableRowTreeNode : GridTreeNode {
      /// <summary>
      /// The row label is the fixed text passed in by BuildHierarchyLevel, not taken from the
      /// model.
      /// </summary>
      public TableRowTreeNode(string rowName, TableSchemaRow tableSchemaRow) {
        Schema = tableSchemaRow;
        Text = rowName;
        ImageIndex = 2;
        SelectedImageIndex = 2;
      }
    }
    #endregion

    #region [ TableSectionNode ]
    private class TableSectionTreeNode : GridTreeNode {
      public TableSectionTreeNode(TableSchemaSection tableSchemaSection) {
        Text = tableSchemaSection.Name;
        ImageIndex = 1;
        SelectedImageIndex = 1;
        Schema = tableSchemaSection;
      }
    }
    #endregion

    #region [ TableCellNode ]
    /// <summary>
    /// Common base so BuildHierarchyLevel can hold either cell kind in one variable before giving
    /// it the cell menu.
    /// </summary>
    private abstract class TableCellTreeNode : GridTreeNode {
    }
    #endregion

    #region [ TableDataCellNode ]
    private class TableDataCellTreeNode : TableCellTreeNode {
      public TableDataCellTreeNode(TableSchemaCell cellSchema) {
        Schema = cellSchema;
        Text = cellSchema.Name;
        ImageIndex = 5;
        SelectedImageIndex = 5;
      }
    }
    #endregion

    #region [ TableMatchCellNode ]
    private class TableMatchCellTreeNode : TableCellTreeNode {
      public TableMatchCellTreeNode(TableSchemaCell cellSchema) {
        Schema = cellSchema;
        Text = cellSchema.Name;
        ImageIndex = 4;
        SelectedImageIndex = 4;
      }
    }
    #endregion

    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      // components owns the four context menus, which were created with it in InitializeComponent,
      // so disposing it releases them.
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.tvTableSchema = new System.Windows.Forms.TreeView();
      this.mnuTreeRow = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miRemoveRow = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuTreeCell = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miRenameCell = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
      this.deleteCellDefinitionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuTreeTableSection = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miRenameTableSection = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.deleteTableSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuTable = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miRenameTable = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.deleteTableSchemaDefinitionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuTreeRow.SuspendLayout();
      this.mnuTreeCell.SuspendLayout();
      this.mnuTreeTableSection.SuspendLayout();
      this.mnuTable.SuspendLayout();
      this.SuspendLayout();
      // 
      // tvTableSchema
      // 
      this.tvTableSchema.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvTableSchema.FullRowSelect = true;
      this.tvTableSchema.HideSelection = false;
      this.tvTableSchema.LabelEdit = true;
      this.tvTableSchema.Location = new System.Drawing.Point(0, 0);
      this.tvTableSchema.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.tvTableSchema.Name = "tvTableSchema";
      this.tvTableSchema.Size = new System.Drawing.Size(271, 310);
      this.tvTableSchema.TabIndex = 2;
      this.tvTableSchema.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.BeforeLabelEditEventHandler);
      this.tvTableSchema.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.AfterLabelEditEventHandler);
      this.tvTableSchema.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.BeforeSelectEventHandler);
      this.tvTableSchema.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.NodeMouseClickEventHandler);
      this.tvTableSchema.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.NodeMouseDoubleClickEventHandler);
      this.tvTableSchema.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeKeyUpEventHandler);
      // 
      // mnuTreeRow
      // 
      this.mnuTreeRow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRemoveRow});
      this.mnuTreeRow.Name = "mnuTreeRow";
      this.mnuTreeRow.Size = new System.Drawing.Size(242, 26);
      // 
      // miRemoveRow
      // 
      this.miRemoveRow.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveRow;
      this.miRemoveRow.Name = "miRemoveRow";
      this.miRemoveRow.ShortcutKeys = System.Windows.Forms.Keys.Delete;
      this.miRemoveRow.Size = new System.Drawing.Size(241, 22);
      this.miRemoveRow.Text = "Remove Row from Schema";
      this.miRemoveRow.Click += new System.EventHandler(this.DeleteTableSchemaEventHandler);
      // 
      // mnuTreeCell
      // 
      this.mnuTreeCell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRenameCell,
            this.toolStripMenuItem1,
            this.deleteCellDefinitionToolStripMenuItem});
      this.mnuTreeCell.Name = "treeTableMenuStrip";
      this.mnuTreeCell.Size = new System.Drawing.Size(239, 54);
      // 
      // miRenameCell
      // 
      this.miRenameCell.Name = "miRenameCell";
      this.miRenameCell.ShortcutKeys = System.Windows.Forms.Keys.F2;
      this.miRenameCell.Size = new System.Drawing.Size(238, 22);
      this.miRenameCell.Text = "Rename";
      this.miRenameCell.Click += new System.EventHandler(this.RenameMenuItemClickEventHandler);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new System.Drawing.Size(235, 6);
      // 
      // deleteCellDefinitionToolStripMenuItem
      // 
      this.deleteCellDefinitionToolStripMenuItem.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveCell;
      this.deleteCellDefinitionToolStripMenuItem.Name = "deleteCellDefinitionToolStripMenuItem";
      this.deleteCellDefinitionToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
      this.deleteCellDefinitionToolStripMenuItem.Size = new System.Drawing.Size(238, 22);
      this.deleteCellDefinitionToolStripMenuItem.Text = "Remove Cell from Schema";
      this.deleteCellDefinitionToolStripMenuItem.Click += new System.EventHandler(this.DeleteTableSchemaEventHandler);
      // 
      // mnuTreeTableSection
      // 
      this.mnuTreeTableSection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRenameTableSection,
            this.toolStripSeparator2,
            this.deleteTableSectionToolStripMenuItem});
      this.mnuTreeTableSection.Name = "hierarchyMenuStrip";
      this.mnuTreeTableSection.Size = new System.Drawing.Size(288, 54);
      // 
      // miRenameTableSection
      // 
      this.miRenameTableSection.Name = "miRenameTableSection";
      this.miRenameTableSection.ShortcutKeys = System.Windows.Forms.Keys.F2;
      this.miRenameTableSection.Size = new System.Drawing.Size(287, 22);
      this.miRenameTableSection.Text = "Rename";
      this.miRenameTableSection.Click += new System.EventHandler(this.RenameMenuItemClickEventHandler);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(284, 6);
      // 
      // deleteTableSectionToolStripMenuItem
      // 
      this.deleteTableSectionToolStripMenuItem.Image = global::RaltaRix.Adapters.Web.Design.Properties.Resources.TableRemoveSection;
      this.deleteTableSectionToolStripMenuItem.Name = "deleteTableSectionToolStripMenuItem";
      this.deleteTableSectionToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
      this.deleteTableSectionToolStripMenuItem.Size = new System.Drawing.Size(287, 22);
      this.deleteTableSectionToolStripMenuItem.Text = "Remove Table Section from Schema";
      this.deleteTableSectionToolStripMenuItem.Click += new System.EventHandler(this.DeleteTableSchemaEventHandler);
      // 
      // mnuTable
      // 
      this.mnuTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRenameTable,
            this.toolStripSeparator1,
            this.deleteTableSchemaDefinitionToolStripMenuItem});
      this.mnuTable.Name = "mnuTable";
      this.mnuTable.Size = new System.Drawing.Size(201, 54);
      // 
      // miRenameTable
      // 
      this.miRenameTable.Name = "miRenameTable";
      this.miRenameTable.ShortcutKeyDisplayString = "F2";
      this.miRenameTable.Size = new System.Drawing.Size(200, 22);
      this.miRenameTable.Text = "Rename";
      this.miRenameTable.Click += new System.EventHandler(this.RenameMenuItemClickEventHandler);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(197, 6);
      // 
      // deleteTableSchemaDefinitionToolStripMenuItem
      // 
      this.deleteTableSchemaDefinitionToolStripMenuItem.Name = "deleteTableSchemaDefinitionToolStripMenuItem";
      this.deleteTableSchemaDefinitionToolStripMenuItem.ShortcutKeyDisplayString = "Del";
      this.deleteTableSchemaDefinitionToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
      this.deleteTableSchemaDefinitionToolStripMenuItem.Text = "Clear Table Schema";
      this.deleteTableSchemaDefinitionToolStripMenuItem.Click += new System.EventHandler(this.DeleteEntireTableSchemaEventHandler);
      // 
      // TableSchemaTreeView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tvTableSchema);
      this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.Name = "TableSchemaTreeView";
      this.Size = new System.Drawing.Size(271, 310);
      this.mnuTreeRow.ResumeLayout(false);
      this.mnuTreeCell.ResumeLayout(false);
      this.mnuTreeTableSection.ResumeLayout(false);
      this.mnuTable.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
