/*
 * A Windows Forms user control that frames one table section. It shows a header with an
 * expand/collapse picture, a name label that swaps with a text box for renaming, and Apply/Cancel
 * buttons, above a bordered body panel. Whether the section is active is worked out on each read
 * by comparing the driver's active section with the wrapped element's cache object by reference.
 * That result sets colors and header height, and decides whether renaming and plain clicks do
 * anything. The control edits no schema data itself; user actions become Deleted, Finished,
 * Canceled, NameChanged and Selected events. Only the two-argument constructor sets the driver and
 * element that IsActiveTableSection dereferences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    /// <summary>
    /// Represents a single section from a <see cref="TableSchema"/> <br/>
    /// It only shows the borders and name of the table section as well as providing
    /// the ability to expand/collapse it, rename it, delete it and finish or cancel working on it.
    /// </summary>
    [ToolboxItem(false)]
    public class TableSectionContainerElement : UserControl
    {
        #region static field and consts

        /// <summary>
        /// Body color while this section is active; the Highlighted setter also restores it,
        /// because the active state overrides highlighting.
        /// </summary>
        private static readonly Color ACTIVE_BACKGROUND_COLOR = Color.FromArgb(203, 236, 239);
        /// <summary>
        /// Taken from the selected-cell style, so a highlighted inactive section's body has the
        /// same color as selected cells.
        /// </summary>
        private static readonly Color HIGHLIGHTED_BACKGROUND_COLOR = TableCellStyle.SelectedCellStyle.BackgroundColor;
        private static readonly Color ACTIVE_BORDER_COLOR = Color.DarkSlateBlue;
        private static readonly Color ACTIVE_HEADER_LABEL_COLOR = Color.Black;
        private static readonly Color INACTIVE_HEADER_LABEL_COLOR = Color.Gray;
        /// <summary>
        /// Besides its name, this color is also used as the body background of an inactive section,
        /// both here and in the Highlighted setter.
        /// </summary>
        private static readonly Color INACTIVE_BORDER_COLOR = Color.LightGray;
        /// <summary>
        /// Applied only to the three outer edges of each panel, so the header's bottom edge and the
        /// body's top edge keep the designer width of 1.
        /// </summary>
        private const int ACTIVE_BORDER_WIDTH = 2;
        #endregion

        #region private fields
        /// <summary>
        /// Starts false, which matches the Collapse image the designer assigns. Only a left click
        /// on the picture changes it.
        /// </summary>
        private bool mCollapsed;
        /// <summary>
        /// Copied once from the element at construction and never refreshed, so FirstRowIndex
        /// reports the value from that moment.
        /// </summary>
        private int mFirstRowIndex;
        private TableSchemaSection mSchema;
        /// <summary>
        /// These fields back the explicit event accessors below; the Do*Event helpers raise them
        /// after a null check.
        /// </summary>
        private EventHandler<TableSchemaPartActionEventArgs> mDeleted;
        private EventHandler<TableSchemaPartActionEventArgs> mFinished;
        private EventHandler<TableSchemaPartActionEventArgs> mCanceled;
        private EventHandler<TableSchemaPartNameChangeEventArgs> mNameChanged;
        private EventHandler mSelected;

        /// <summary>
        /// The driver whose ActiveDesignerTableSection is compared in IsActiveTableSection.
        /// </summary>
        private TableDesignerDriver mTableDesign;
        private TableSectionElement mTableSectionElement;

        /// <summary>
        /// Changed only through Highlighted, whose setter does nothing when the value is unchanged.
        /// </summary>
        private bool mHighlighted;
        #endregion

        #region designer fields
        private IContainer components;
        /// <summary>
        /// Body panel below the header; collapsing hides it and expanding shows it again.
        /// </summary>
        public BorderPanel pnlTableSections;
        private Label lblTableSectionName;
        private PictureBox picExpandCollapse;
        private ToolTip toolTip;
        private BorderPanel pnlHeader;
        private TextBox txtTableSectionName;
        private ContextMenuStrip mnuTableSection;
        private ToolStripMenuItem miDeleteTableSection;
        private Button btnAcceptChanges;
        private Button btnCancelChanges;
        #endregion

        /// <summary>
        /// Initializes a new blank instance of the TableSectionContainerElement class
        /// </summary>
        public TableSectionContainerElement()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the TableSectionContainerElement class with the
        /// specified <paramref name="tableSection"/>
        /// </summary>
        /// <param name="tableSection">The table section to initialize from</param>
        /// <param name="tableDesign">A reference to the executing tabledesign in order to communicate events or communicate with other
        /// TableSectionContainers</param>
        public TableSectionContainerElement(TableSectionElement tableSection, TableDesignerDriver tableDesign) : this()
        {
            // Schema must be set before UpdateFromSchema runs below, because that method reads
            // Schema.Name.
            Schema = tableSection.Schema;
            mFirstRowIndex = tableSection.FirstRowIndex;

            mTableDesign = tableDesign;
            mTableSectionElement = tableSection;

            UpdateFromSchema();
            // Runs after mTableDesign and mTableSectionElement are assigned, because
            // IsActiveTableSection reads both. This is the only place the active or inactive look
            // is applied in this class.
            InitializeAppearance();
        }

        private void InitializeAppearance()
        {
            bool isActive = IsActiveTableSection;
            if (isActive)
            {
                // The header grows from 24 to 52 so the buttons at y=24 (23 tall, ending at 47)
                // fit inside it. The body moves from 23 to 50, overlapping the header by 2 px,
                // just as the designer layout overlaps by 1 px (23 against 24).
                pnlHeader.Height = 52;
                pnlTableSections.Location = new Point(0, 50);
                btnAcceptChanges.Visible = true;
                btnCancelChanges.Visible = true;
                lblTableSectionName.ForeColor = ACTIVE_HEADER_LABEL_COLOR;
                pnlTableSections.BackColor = ACTIVE_BACKGROUND_COLOR;
                pnlTableSections.BorderBottomColor = ACTIVE_BORDER_COLOR;
                pnlTableSections.BorderLeftColor = ACTIVE_BORDER_COLOR;
                pnlTableSections.BorderRightColor = ACTIVE_BORDER_COLOR;
                pnlTableSections.BorderBottomWidth = ACTIVE_BORDER_WIDTH;
                pnlTableSections.BorderLeftWidth = ACTIVE_BORDER_WIDTH;
                pnlTableSections.BorderRightWidth = ACTIVE_BORDER_WIDTH;
                pnlHeader.BorderTopColor = ACTIVE_BORDER_COLOR;
                pnlHeader.BorderLeftColor = ACTIVE_BORDER_COLOR;
                pnlHeader.BorderRightColor = ACTIVE_BORDER_COLOR;
                pnlHeader.BorderTopWidth = ACTIVE_BORDER_WIDTH;
                pnlHeader.BorderLeftWidth = ACTIVE_BORDER_WIDTH;
                pnlHeader.BorderRightWidth = ACTIVE_BORDER_WIDTH;
                pnlHeader.BackgroundImage = Properties.Resources.ActiveTableSectionHeaderBackground;
            }
            else
            {
                // Only visibility, colors and the background image change here. Header height,
                // body position and border widths keep the designer values of 24, 23 and 1.
                btnAcceptChanges.Visible = false;
                btnCancelChanges.Visible = false;
                lblTableSectionName.ForeColor = INACTIVE_HEADER_LABEL_COLOR;
                pnlTableSections.BackColor = INACTIVE_BORDER_COLOR;
                pnlHeader.BackgroundImage = Properties.Resources.Background_SilverGradient;
            }
        }
        #region public properties

        /// <summary>
        /// Gets or sets the schema this container represents
        /// </summary>
        public TableSchemaSection Schema
        {
            [DebuggerStepThrough]
            get { return this.mSchema; }
            [DebuggerStepThrough]
            set { this.mSchema = value; }
        }

        /// <summary>
        /// Only raises Selected; it does not change mTableDesign or repaint this control.
        /// </summary>
        public void Activate()
        {
            DoSelectedEvent();
        }

        /// <summary>
        /// Overides the <see cref="MinimumSize"/> property in order
        /// to properly handle the sizing of child controls properly.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                // Only the width is passed on to the body panel, which keeps its own minimum
                // height. InitializeComponent sets MinimumSize after pnlTableSections exists, so
                // this setter is valid there.
                base.MinimumSize = value;
                pnlTableSections.MinimumSize = new Size(value.Width, pnlTableSections.MinimumSize.Height);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Updates the internal view with the new schema's information
        /// </summary>
        public void UpdateFromSchema()
        {
            // Copies only the name. The rename path later overwrites the label text, and
            // NameChanged reports that label text.
            this.lblTableSectionName.Text = Schema.Name;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets whether or not this table section should be drawn highlighted
        /// </summary>
        public bool Highlighted
        {
            get
            {
                return mHighlighted;
            }
            set
            {
                // Setting the current value again is a no-op, so no repaint happens and cells are
                // not reselected.
                if (value != mHighlighted)
                {
                    mHighlighted = value;
                    //just swap colors
                    bool isActive = IsActiveTableSection;
                    // The active state wins over the highlight. An inactive section that becomes
                    // highlighted gets the highlight color and all its cells selected; clearing
                    // the highlight falls back to the inactive color.
                    if (mHighlighted && !isActive)
                    {
                        pnlTableSections.BackColor = HIGHLIGHTED_BACKGROUND_COLOR;
                        mTableSectionElement.SelectAllCells();
                    }
                    else if (isActive)
                    {
                        pnlTableSections.BackColor = ACTIVE_BACKGROUND_COLOR;
                    }
                    else
                    {
                        pnlTableSections.BackColor = INACTIVE_BORDER_COLOR;
                    }
                    // Forces the body panel to repaint with the new background.
                    pnlTableSections.Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets the index of the first row of this table section
        /// </summary>
        public int FirstRowIndex
        {
            get
            {
                return mFirstRowIndex;
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Fires when this table section has been deleted
        /// </summary>
        public event EventHandler<TableSchemaPartActionEventArgs> Deleted
        {
            add { this.mDeleted += value; }
            remove { this.mDeleted -= value; }
        }

        /// <summary>
        /// Fires when the user has finished modifying this Table Section
        /// </summary>
        public event EventHandler<TableSchemaPartActionEventArgs> Finished
        {
            add { this.mFinished += value; }
            remove { this.mFinished -= value; }
        }

        /// <summary>
        /// Fires when the user has opted to cancel their changes to this table section.
        /// </summary>
        public event EventHandler<TableSchemaPartActionEventArgs> Canceled
        {
            add { this.mCanceled += value; }
            remove { this.mCanceled -= value; }
        }

        /// <summary>
        /// Fires when the name of this table section has been changed
        /// </summary>
        public event EventHandler<TableSchemaPartNameChangeEventArgs> NameChanged
        {
            add { this.mNameChanged += value; }
            remove { this.mNameChanged -= value; }
        }

        /// <summary>
        /// Fires when this table section has been selected
        /// </summary>
        public event EventHandler Selected
        {
            add { this.mSelected += value; }
            remove { this.mSelected -= value; }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// The tooltip is rebuilt on each hover, so it follows the current collapse state. For
        /// example, an expanded section whose schema is named "Header" shows "Collapse Table
        /// Section: Header". It reads Schema.Name, which this class never writes, rather than the
        /// label text.
        /// </summary>
        private void picExpandCollapse_MouseHover(object sender, EventArgs e)
        {
            string action;
            if (!mCollapsed)
            {
                action = "Collapse";
            }
            else
            {
                action = "Expand";
            }
            this.toolTip.SetToolTip(this.picExpandCollapse,action+" Table Section: " + this.Schema.Name);
        }

        private void lblTableSectionName_MouseHover(object sender, EventArgs e)
        {
            //this tooltip is just here so that if they don't see the whole name in the 
            //label we can show it in a tooltip
            this.toolTip.SetToolTip(this.lblTableSectionName, this.lblTableSectionName.Text);
        }

        /// <summary>
        /// Fires whenever the text box loses focus, even if the text is unchanged. It commits the
        /// text to the label and then raises NameChanged with the label text; the Schema object is
        /// not renamed here.
        /// </summary>
        private void txtTableSectionName_Leave(object sender, EventArgs e)
        {
            UpdateTableSectionSchemaName();
            DoNameChangedEvent(Schema, this.lblTableSectionName.Text);
        }

        /// <summary>
        /// Renaming is only possible in the active section. The text box is prefilled with the
        /// current label text before it is shown.
        /// </summary>
        private void lblTableSectionName_DoubleClick(object sender, EventArgs e)
        {
            //cool! they want to rename the name of this table section...activate the 
            //text box for it.
            if (IsActiveTableSection)
            {
                this.txtTableSectionName.Text = this.lblTableSectionName.Text;
                NameTextBoxVisible(true);
            }
        }

        private void txtTableSectionName_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyData must equal Enter exactly, so Shift+Enter or Ctrl+Enter does not commit.
            // Enter only hides the box; NameChanged is still raised later, from the Leave handler.
            if (e.KeyData == Keys.Enter)
            {
                UpdateTableSectionSchemaName();
            }
        }

        /// <summary>
        /// A left click toggles the body and the icon. A right click opens the menu even on an
        /// inactive section, unlike MouseClickEventHandler.
        /// </summary>
        private void ExpandCollapeMouseClickEventHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (mCollapsed)
                {
                    mCollapsed = false;
                    pnlTableSections.Show();
                    this.picExpandCollapse.Image = Properties.Resources.CollapseTableSection;
                }
                else
                {
                    mCollapsed = true;
                    pnlTableSections.Hide();
                    this.picExpandCollapse.Image = Properties.Resources.ExpandTableSection;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                ShowContextMenu();
            }
        }

        /// <summary>
        /// The header, the body and the name label all share this handler. On an inactive section
        /// any mouse button raises Selected through Activate. On the active section only a right
        /// click does anything, and that opens the menu.
        /// </summary>
        private void MouseClickEventHandler(object sender, MouseEventArgs e)
        {
            if (IsActiveTableSection)
            {
                //right click -> context menu (for now)
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu();
                }
            }
            else
            {
                Activate();
            }
        }

        /// <summary>
        /// Passes the schema that was read from the element at construction.
        /// </summary>
        private void AcceptChangesMouseClickEventHandler(object sender, EventArgs e)
        {
            DoFinishedEvent(mSchema);
        }

        private void CancelChangesMouseClickEventHandler(object sender, EventArgs e)
        {
            DoCanceledEvent(mSchema);
        }
        #endregion

        #region private properties
        /// <summary>
        /// The object casts force a reference comparison and bypass any overloaded == operator. Two
        /// null references compare equal, and that case counts as active.
        /// </summary>
        private bool IsActiveTableSection
        {
            get
            {
                return ((object)mTableDesign.ActiveDesignerTableSection == (object)mTableSectionElement.TableSectionMatchingCache);
            }
        }
        #endregion

        #region private methods
        //so far only has the delete table section menu item so it's here for now.
        private void ShowContextMenu()
        {
            // The cursor position is converted to header coordinates, so the menu always anchors
            // to the header, even when the right click came from the body panel.
            this.mnuTableSection.Show(pnlHeader, pnlHeader.PointToClient(Cursor.Position));
            return;
        }

        /// <summary>
        /// Selected is raised before Deleted, so Selected handlers run first for the section being
        /// deleted.
        /// </summary>
        private void DeleteTableSection(object sender, EventArgs e)
        {
            DoSelectedEvent();
            DoDeletedEvent(Schema);
        }

        private void UpdateTableSectionSchemaName()
        {
            // The text is copied without trimming or any checks.
            this.lblTableSectionName.Text = txtTableSectionName.Text;
            NameTextBoxVisible(false);
        }

        /// <summary>
        /// The label and the text box trade places. TabStop follows visibility so the hidden text
        /// box cannot be reached with Tab.
        /// </summary>
        private void NameTextBoxVisible(bool visible)
        {
            this.txtTableSectionName.Visible = visible;
            this.txtTableSectionName.TabStop = visible;
            this.lblTableSectionName.Visible = !visible;
        }
        #endregion

        #region private events

        /// <summary>
        /// Each Do*Event helper passes this control as the sender; with no subscribers it does
        /// nothing.
        /// </summary>
        private void DoDeletedEvent(ITableSchemaPart schemaPart)
        {
            if (this.mDeleted != null)
            {
                this.mDeleted(this, new TableSchemaPartActionEventArgs(schemaPart));
            }
        }

        private void DoFinishedEvent(ITableSchemaPart schemaPart)
        {
            if (this.mFinished != null)
            {
                this.mFinished(this, new TableSchemaPartActionEventArgs(schemaPart));
            }
        }

        private void DoCanceledEvent(ITableSchemaPart schemaPart)
        {
            if (this.mCanceled != null)
            {
                this.mCanceled(this, new TableSchemaPartActionEventArgs(schemaPart));
            }
        }

        private void DoNameChangedEvent(ITableSchemaPart schemaPart, string newName)
        {
            if (this.mNameChanged != null)
            {
                this.mNameChanged(this, new TableSchemaPartNameChangeEventArgs(schemaPart, newName));
            }
        }

        private void DoSelectedEvent()
        {
            if (this.mSelected != null)
            {
                this.mSelected(this, EventArgs.Empty);
            }
        }
        #endregion

        #region disposing impl
        /// <summary>
        ///Cleanup any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The tool tip and context menu were created with components as their container, so
            // they are disposed here. The child controls are disposed by the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// This runs first through the constructor chain, before any other member touches the
        /// controls. The designer colors and sizes set here are the inactive defaults that
        /// InitializeAppearance later adjusts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            Border tableSectionsBorder = new Border();
            BorderLine tableSectionsBottomLine = new BorderLine();
            BorderLine tableSectionsLeftLine = new BorderLine();
            BorderLine tableSectionsRightLine = new BorderLine();
            BorderLine tableSectionsTopLine = new BorderLine();
            Border headerBorder = new Border();
            BorderLine headerBottomLine = new BorderLine();
            BorderLine headerLeftLine = new BorderLine();
            BorderLine headerRightLine = new BorderLine();
            BorderLine headerTopLine = new BorderLine();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TableSectionContainerElement));
            this.toolTip = new ToolTip(this.components);
            this.mnuTableSection = new ContextMenuStrip(this.components);
            this.miDeleteTableSection = new ToolStripMenuItem();
            this.pnlTableSections = new BorderPanel();
            this.pnlHeader = new BorderPanel();
            this.picExpandCollapse = new PictureBox();
            this.lblTableSectionName = new Label();
            this.txtTableSectionName = new TextBox();
            this.btnCancelChanges = new Button();
            this.btnAcceptChanges = new Button();
            this.mnuTableSection.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            ((ISupportInitialize)this.picExpandCollapse).BeginInit();
            this.SuspendLayout();
            // 
            // mnuTableSection
            // 
            this.mnuTableSection.Items.AddRange(new ToolStripItem[] { this.miDeleteTableSection });
            this.mnuTableSection.Name = "tableSectionMenuStrip";
            this.mnuTableSection.Size = new Size(184, 26);
            // 
            // miDeleteTableSection
            // 
            this.miDeleteTableSection.Image = Properties.Resources.TableRemoveSection;
            this.miDeleteTableSection.Name = "miDeleteTableSection";
            this.miDeleteTableSection.Size = new Size(183, 22);
            this.miDeleteTableSection.Text = "Delete Table Section";
            this.miDeleteTableSection.Click += new EventHandler(this.DeleteTableSection);
            // 
            // pnlTableSections
            // 
            this.pnlTableSections.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlTableSections.AutoSize = true;
            this.pnlTableSections.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlTableSections.BackColor = Color.White;
            tableSectionsBottomLine.Color = Color.SlateGray;
            tableSectionsBottomLine.Width = 1f;
            tableSectionsBorder.Bottom = tableSectionsBottomLine;
            tableSectionsLeftLine.Color = Color.SlateGray;
            tableSectionsLeftLine.Width = 1f;
            tableSectionsBorder.Left = tableSectionsLeftLine;
            tableSectionsRightLine.Color = Color.SlateGray;
            tableSectionsRightLine.Width = 1f;
            tableSectionsBorder.Right = tableSectionsRightLine;
            tableSectionsTopLine.Color = Color.SlateGray;
            tableSectionsTopLine.Width = 1f;
            tableSectionsBorder.Top = tableSectionsTopLine;
            this.pnlTableSections.Border = tableSectionsBorder;
            this.pnlTableSections.BorderBottomColor = Color.SlateGray;
            this.pnlTableSections.BorderBottomWidth = 1f;
            this.pnlTableSections.BorderLeftColor = Color.SlateGray;
            this.pnlTableSections.BorderLeftWidth = 1f;
            this.pnlTableSections.BorderRightColor = Color.SlateGray;
            this.pnlTableSections.BorderRightWidth = 1f;
            this.pnlTableSections.BorderTopColor = Color.SlateGray;
            this.pnlTableSections.BorderTopWidth = 1f;
            this.pnlTableSections.Location = new Point(0, 23);
            this.pnlTableSections.Margin = new Padding(0);
            this.pnlTableSections.MinimumSize = new Size(300, 0);
            this.pnlTableSections.Name = "pnlTableSections";
            this.pnlTableSections.Padding = new Padding(12, 2, 5, 5);
            this.pnlTableSections.Size = new Size(300, 7);
            this.pnlTableSections.TabIndex = 1;
            this.pnlTableSections.TabStop = false;
            this.pnlTableSections.MouseClick += new MouseEventHandler(this.MouseClickEventHandler);
            // 
            // pnlHeader
            // 
            this.pnlHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlHeader.BackColor = Color.Transparent;
            this.pnlHeader.BackgroundImage = Properties.Resources.Background_SilverGradient;
            headerBottomLine.Color = Color.SlateGray;
            headerBottomLine.Width = 1f;
            headerBorder.Bottom = headerBottomLine;
            headerLeftLine.Color = Color.SlateGray;
            headerLeftLine.Width = 1f;
            headerBorder.Left = headerLeftLine;
            headerRightLine.Color = Color.SlateGray;
            headerRightLine.Width = 1f;
            headerBorder.Right = headerRightLine;
            headerTopLine.Color = Color.SlateGray;
            headerTopLine.Width = 1f;
            headerBorder.Top = headerTopLine;
            this.pnlHeader.Border = headerBorder;
            this.pnlHeader.BorderBottomColor = Color.SlateGray;
            this.pnlHeader.BorderBottomWidth = 1f;
            this.pnlHeader.BorderLeftColor = Color.SlateGray;
            this.pnlHeader.BorderLeftWidth = 1f;
            this.pnlHeader.BorderRightColor = Color.SlateGray;
            this.pnlHeader.BorderRightWidth = 1f;
            this.pnlHeader.BorderTopColor = Color.SlateGray;
            this.pnlHeader.BorderTopWidth = 1f;
            this.pnlHeader.Controls.Add(this.picExpandCollapse);
            this.pnlHeader.Controls.Add(this.lblTableSectionName);
            this.pnlHeader.Controls.Add(this.txtTableSectionName);
            this.pnlHeader.Controls.Add(this.btnCancelChanges);
            this.pnlHeader.Controls.Add(this.btnAcceptChanges);
            this.pnlHeader.Location = new Point(0, 0);
            this.pnlHeader.Margin = new Padding(0);
            this.pnlHeader.MinimumSize = new Size(300, 24);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new Size(735, 24);
            this.pnlHeader.TabIndex = 0;
            this.pnlHeader.MouseClick += new MouseEventHandler(this.MouseClickEventHandler);
            // 
            // picExpandCollapse
            // 
            this.picExpandCollapse.BackColor = Color.Transparent;
            this.picExpandCollapse.Cursor = Cursors.Hand;
            this.picExpandCollapse.Image = Properties.Resources.CollapseTableSection;
            this.picExpandCollapse.InitialImage = (Image)resources.GetObject("picExpandCollapse.InitialImage");
            this.picExpandCollapse.Location = new Point(5, 4);
            this.picExpandCollapse.Margin = new Padding(0);
            this.picExpandCollapse.Name = "picExpandCollapse";
            this.picExpandCollapse.Size = new Size(16, 16);
            this.picExpandCollapse.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picExpandCollapse.TabIndex = 5;
            this.picExpandCollapse.TabStop = false;
            this.picExpandCollapse.MouseClick += new MouseEventHandler(this.ExpandCollapeMouseClickEventHandler);
            this.picExpandCollapse.MouseHover += new EventHandler(this.picExpandCollapse_MouseHover);
            // 
            // lblTableSectionName
            // 
            this.lblTableSectionName.AutoEllipsis = true;
            this.lblTableSectionName.BackColor = Color.Transparent;
            this.lblTableSectionName.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.lblTableSectionName.Location = new Point(27, 4);
            this.lblTableSectionName.Margin = new Padding(0);
            this.lblTableSectionName.Name = "lblTableSectionName";
            this.lblTableSectionName.Size = new Size(149, 15);
            this.lblTableSectionName.TabIndex = 4;
            this.lblTableSectionName.Text = "Table Section Name";
            this.lblTableSectionName.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTableSectionName.DoubleClick += new EventHandler(this.lblTableSectionName_DoubleClick);
            this.lblTableSectionName.MouseClick += new MouseEventHandler(this.MouseClickEventHandler);
            this.lblTableSectionName.MouseHover += new EventHandler(this.lblTableSectionName_MouseHover);
            // 
            // txtTableSectionName
            // 
            this.txtTableSectionName.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.txtTableSectionName.Location = new Point(27, 2);
            this.txtTableSectionName.Margin = new Padding(0);
            this.txtTableSectionName.Name = "txtTableSectionName";
            this.txtTableSectionName.Size = new Size(151, 21);
            this.txtTableSectionName.TabIndex = 2;
            this.txtTableSectionName.TabStop = false;
            this.txtTableSectionName.Visible = false;
            this.txtTableSectionName.Leave += new EventHandler(this.txtTableSectionName_Leave);
            this.txtTableSectionName.KeyUp += new KeyEventHandler(this.txtTableSectionName_KeyUp);
            // 
            // btnCancelChanges
            // 
            this.btnCancelChanges.AutoSize = true;
            this.btnCancelChanges.Image = Properties.Resources.Delete;
            this.btnCancelChanges.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancelChanges.Location = new Point(135, 24);
            this.btnCancelChanges.Name = "btnCancelChanges";
            this.btnCancelChanges.Size = new Size(115, 23);
            this.btnCancelChanges.TabIndex = 3;
            this.btnCancelChanges.Text = "Cancel Changes";
            this.btnCancelChanges.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnCancelChanges.UseVisualStyleBackColor = true;
            this.btnCancelChanges.Visible = false;
            this.btnCancelChanges.Click += new EventHandler(this.CancelChangesMouseClickEventHandler);
            // 
            // btnAcceptChanges
            // 
            this.btnAcceptChanges.AutoSize = true;
            this.btnAcceptChanges.Image = Properties.Resources.Checkmark;
            this.btnAcceptChanges.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnAcceptChanges.Location = new Point(24, 24);
            this.btnAcceptChanges.Name = "btnAcceptChanges";
            this.btnAcceptChanges.Size = new Size(108, 23);
            this.btnAcceptChanges.TabIndex = 2;
            this.btnAcceptChanges.Text = "Apply Changes";
            this.btnAcceptChanges.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAcceptChanges.UseVisualStyleBackColor = true;
            this.btnAcceptChanges.Visible = false;
            this.btnAcceptChanges.Click += new EventHandler(this.AcceptChangesMouseClickEventHandler);
            // 
            // TableSectionContainerElement
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.White;
            this.Controls.Add(this.pnlTableSections);
            this.Controls.Add(this.pnlHeader);
            this.MinimumSize = new Size(300, 24);
            this.Name = "TableSectionContainerElement";
            this.Size = new Size(735, 30);
            this.mnuTableSection.ResumeLayout(false);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            ((ISupportInitialize)this.picExpandCollapse).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
