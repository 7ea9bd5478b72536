/*
 * A Windows Forms control for one table section in a designer tree; it holds child elements (rows
 * and nested sections) and takes its schema and row range from the match cache section passed to
 * the two-argument constructor. GetTableSectionBySchema and SelectAllCells walk the child tree
 * recursively. OnPaint draws dotted tree lines whose shade depends on whether this section's cache
 * is the driver's active section. Schema, the row indexes and painting all read the cache and
 * driver set by that constructor, which the parameterless constructor leaves unset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    [ToolboxItem( false )]
    public class TableSectionElement : UserControl, ITableElement, ITableElementContainer
    {
        /// <summary>
        /// Supplies the schema and row indexes, and is compared by reference with the driver's
        /// active designer section to choose the tree line colour.
        /// </summary>
        private TableMatchCacheSection mTableSectionMatchingCache;
        private TableDesignerDriver mTableDesign;
        /// <summary>
        /// Holds child rows or nested sections, which callers add through TableElements; it is
        /// cleared and set to null on Dispose.
        /// </summary>
        private System.Collections.Generic.List<ITableElement> mTableElements;
        /// <summary>
        /// When true, the vertical tree line stops at the branch instead of running the full height
        /// of the control.
        /// </summary>
        private bool mLastTableSectionInContainer;

        private IContainer components;

        #region Controls

        public BorderPanel pnlMain;

        #endregion

        #region Constructors

        public TableSectionElement()
        {
            this.InitializeComponent();
            mTableElements = new System.Collections.Generic.List<ITableElement>();
        }

        public TableSectionElement(TableDesignerDriver tableDesign,
            TableMatchCacheSection tableSectionMatchingCache )
            : this()
        {
            mTableSectionMatchingCache = tableSectionMatchingCache;
            mTableDesign = tableDesign;
        }

        #endregion

        #region Public Methods

        public TableMatchCacheSection TableSectionMatchingCache
        {
            get { return mTableSectionMatchingCache; }
        }

        public TableSchemaSection Schema
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mTableSectionMatchingCache.Schema; }
        }

        public System.Collections.Generic.IList<ITableElement> TableElements
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mTableElements; }
        }

        public int FirstRowIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mTableSectionMatchingCache.FirstRowIndex; }
        }

        public int LastRowIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mTableSectionMatchingCache.LastRowIndex; }
        }

        public bool LastTableSectionInContainer
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mLastTableSectionInContainer; }
            [System.Diagnostics.DebuggerStepThrough]
            set { mLastTableSectionInContainer = value; }
        }

        /// <summary>
        /// Searches depth first. It returns this section if its own schema is the same object;
        /// otherwise it returns the first nested section, in child order, whose subtree holds that
        /// schema. Rows are skipped, and null means no match.
        /// </summary>
        public TableSectionElement GetTableSectionBySchema( ITableSchemaPart schema )
        {
            // Casting both sides to object forces a reference comparison, so any overloaded
            // equality is not used.
            if ( (object)this.Schema == (object)schema )
            {
                return this ;
            }

            foreach ( ITableElement element in mTableElements )
            {
                if ( element is TableSectionElement tableSelement )
                {
                    TableSectionElement matchingTableElement =
                        tableSelement.GetTableSectionBySchema( schema );
                    if ( matchingTableElement != null )
                    {
                        return matchingTableElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Selects every cell of each child row and recurses into nested sections, so the whole
        /// subtree ends up selected.
        /// </summary>
        public void SelectAllCells()
        {
            foreach ( ITableElement element in TableElements )
            {
                if ( element is TableRowElement )
                {
                    TableRowElement row = element as TableRowElement;
                    foreach ( TableCellElement cell in row.Cells )
                    {
                        cell.Selected = true;
                    }
                }
                else if ( element is TableSectionElement )
                {
                    TableSectionElement section = element as TableSectionElement;
                    // Before a nested section's cells are selected, its grandparent is
                    // un-highlighted if it is a container element.
                    TableSectionContainerElement container = section.Parent.Parent as TableSectionContainerElement;
                    if ( container != null )
                    {
                        container.Highlighted = false;
                    }
                    section.SelectAllCells();
                }
            }
        }

        #endregion

        #region Member Handles

        /// <summary>
        /// Wired to pnlMain's Click event. It activates the enclosing container element when this
        /// control's parent is one; otherwise a click does nothing.
        /// </summary>
        private void ClickEventHandler( object sender, EventArgs e )
        {
            TableSectionContainerElement cell = this.Parent as TableSectionContainerElement;
            if ( cell != null )
            {
                cell.Activate();
            }
        }

        #endregion

        #region Rendering

        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint( e );

            e.Graphics.SetClip( e.ClipRectangle );
            using ( Pen p = CreateTreeLinePen() )
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                // The dotted vertical line at x=1 spans the full height for a section that is not
                // last. For the last section it stops at y=21, just past the horizontal branch at
                // y=20 (x 2 to 15), which sits in pnlMain's 15-pixel left padding.
                if ( !mLastTableSectionInContainer )
                {
                    e.Graphics.DrawLine( p, 1, 0, 1, this.Height );
                }
                else
                {
                    e.Graphics.DrawLine( p, 1, 0, 1, 21 );
                }
                e.Graphics.DrawLine( p, 2, 20, 15, 20 );
            }
        }

        /// <summary>
        /// The colour is dark grey when this section's cache is the same object as the driver's
        /// active designer section, and silver otherwise. The caller must dispose the returned pen.
        /// </summary>
        private Pen CreateTreeLinePen()
        {
            Color c;
            if ( (object)mTableDesign.ActiveDesignerTableSection == (object)mTableSectionMatchingCache )
                c = Color.DarkGray;
            else
                c = Color.Silver;

            return new Pen( c, 1 );
        }

        #endregion

        #region Clean-Up

        /// <summary>
        /// The child list is cleared and dropped whether or not disposing is true.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( mTableElements != null )
            {
                mTableElements.Clear();
                mTableElements = null;
            }

            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// pnlMain fills the control with zero-width borders and a 15-pixel left padding that
        /// leaves room for the tree lines. Both controls grow and shrink with their content from a
        /// 300x12 minimum.
        /// </summary>
        private void InitializeComponent()
        {
            Border border1 = new Border();
            BorderLine borderLine1 = new BorderLine();
            BorderLine borderLine2 = new BorderLine();
            BorderLine borderLine3 = new BorderLine();
            BorderLine borderLine4 = new BorderLine();
            this.pnlMain = new BorderPanel();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.AutoSize = true;
            this.pnlMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlMain.BackColor = Color.Transparent;
            borderLine1.Color = Color.Red;
            borderLine1.Width = 0F;
            border1.Bottom = borderLine1;
            borderLine2.Color = Color.Red;
            borderLine2.Width = 0F;
            border1.Left = borderLine2;
            borderLine3.Color = Color.Red;
            borderLine3.Width = 0F;
            border1.Right = borderLine3;
            borderLine4.Color = Color.Red;
            borderLine4.Width = 0F;
            border1.Top = borderLine4;
            this.pnlMain.Border = border1;
            this.pnlMain.BorderBottomColor = Color.Red;
            this.pnlMain.BorderBottomWidth = 0F;
            this.pnlMain.BorderLeftColor = Color.Red;
            this.pnlMain.BorderLeftWidth = 0F;
            this.pnlMain.BorderRightColor = Color.Red;
            this.pnlMain.BorderRightWidth = 0F;
            this.pnlMain.BorderTopColor = Color.Red;
            this.pnlMain.BorderTopWidth = 0F;
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.MinimumSize = new Size( 300, 12 );
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Padding = new System.Windows.Forms.Padding( 15, 5, 5, 5 );
            this.pnlMain.Size = new Size( 300, 12 );
            this.pnlMain.TabIndex = 0;
            this.pnlMain.Click += ClickEventHandler;
            // 
            // TableSectionElement
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.pnlMain);
            this.MinimumSize = new Size( 300, 12 );
            this.Name = "TableSectionElement";
            this.Size = new Size(300, 12);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
