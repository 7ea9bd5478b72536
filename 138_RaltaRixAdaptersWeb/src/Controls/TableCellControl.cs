/*
 * Wraps an HTML table cell element as a control that works with the designer, and adds a
 * header-cell subclass that inherits it unchanged. Almost every property forwards to the
 * HtmlTableCellElement obtained by casting Element, and each of those accessors calls
 * VerifyElement first. The cell is tied to a schema cell by a stored Guid. That Guid is looked up
 * on demand in the schema of the nearest Table, which is found by walking up the Parent chain and
 * cached after the first successful walk. In design mode, renaming the control also renames that
 * schema cell, and the cell always reports a fixed set of children and never acts as a container.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;

using System.Drawing;
using RaltaRix;
using RaltaRix.TypeManagement;

using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.Controls {
	/// <summary>
	/// Represents a cell - &lt;TD&gt;- within a <see cref="Table" />. 
	/// </summary>
	[System.ComponentModel.Designer("RaltaRix.Adapters.Web.Design.TableCellControlDesigner,RaltaRix.Adapters.Web.Design", typeof(System.ComponentModel.Design.IDesigner))]
    [System.Drawing.ToolboxBitmapAttribute(typeof(TableCell), "TableCell.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class TableCell :WebControl {
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TableCell"/> class.
		/// </summary>
		/// <param name="isTemporary">if set to <c>true</c> indicates the <see cref="TableCell"/> should be temporary.</param>
		public TableCell(bool isTemporary) : base(isTemporary) {
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="TableCell"/> class.
		/// </summary>
		public TableCell() {
		}
		#endregion
       
        #region Properties
        #region Name
        /// <summary>
        /// Gets or sets the name of the <see cref="IControl"/>.
        /// </summary>
        /// <value></value>
        [Browsable(false)]
		public override string Name {
			get { return base.Name; }
			// base.Name is assigned first, so the Name compared and copied below is the new value.
			// The sync runs only in design mode, and only when a schema cell resolves and its name
			// differs, so setting an unchanged name writes nothing back to the schema.
			set { 
				base.Name = value;
                if(DesignMode && (CellSchema != null) && (CellSchema.Name != Name)) {
                    CellSchema.Name = Name;
                }
			}
		}
		#endregion

        #region TableCellElement
        /// <summary>
		/// Reference to the <see cref="HtmlTableCellElement"/> element.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		protected HtmlTableCellElement TableCellElement {
			// The as cast yields null when Element is missing or is not an HtmlTableCellElement,
			// so anything reading this property directly must allow for null.
			get { return Element as HtmlTableCellElement; }
		}
		#endregion

		#region TableElement
		/// <summary>
		/// Gets the <see cref="HtmlTableElement"/> that this <see cref="TableCell"/> is on.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		protected HtmlTableElement TableElement {
			get {
				// Returns null rather than failing when there is no cell element; otherwise the
				// table is taken from the cell element itself, not from the control tree.
				HtmlTableElement retVal = null; 
				if(TableCellElement != null) retVal = TableCellElement.TableElement;
				return retVal;
			}
		}
		#endregion

		#region WrapText
		/// <summary>
		/// Gets or sets if the Text is wrapped or not.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public bool WrapText {
			get { 
				// Every forwarding accessor in this class calls VerifyElement before touching
				// TableCellElement, which the cast leaves null when no suitable element is
				// attached.
				VerifyElement();
				return TableCellElement.WrapText; 
			}
			set { 
				VerifyElement();
				TableCellElement.WrapText = value; 
			}
		}
		#endregion

		#region ColumnSpan
		/// <summary>
		/// Gets or sets the number of columns to span.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int ColumnSpan {
			get { 
				VerifyElement();
				return TableCellElement.ColumnSpan; 
			}
			set { 
				VerifyElement();
				// The value is passed straight to the element; this class makes no range check, so
				// any limit on spans is whatever the element applies.
				TableCellElement.ColumnSpan = value; 
			}
		}
		#endregion

		#region RowSpan
		/// <summary>
		/// Gets or sets the number of rows to span.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int RowSpan {
			get { 
				VerifyElement();
				return TableCellElement.RowSpan; 
			}
			set { 
				VerifyElement();
				TableCellElement.RowSpan = value; 
			}
		}
		#endregion


		#region BackgroundImage
        /// <summary>
        /// Gets or sets the path to the background image used for this element.
        /// </summary>
        /// <value>The background image.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public string BackgroundImage {
			get { 
				VerifyElement();
				// The element holds the image as a URI. The owning Document turns it into a string
				// here, and the setter turns the given string back into a URI, so both directions
				// need TableCellElement.Document.
				return TableCellElement.Document.StringFromUri(TableCellElement.BackgroundImage); 
			}
			set { 
				VerifyElement();
				TableCellElement.BackgroundImage = TableCellElement.Document.UriFromString(value); 
			}
        }
		#endregion
		#region BackgroundColor
        /// <summary>
        /// Gets or sets the background color of the element.
        /// </summary>
        /// <value>The background color.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public Color BackgroundColor {
			get { 
				VerifyElement();
				return TableCellElement.BackgroundColor; 
			}
			set { 
				VerifyElement();
				TableCellElement.BackgroundColor = value; 
			}
		}
		#endregion

		#region BorderColor
        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        /// <value>The border color.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public Color BorderColor {
			get { 
				VerifyElement();
				return TableCellElement.BorderColor; 
			}
			set { 
                VerifyElement();
                TableCellElement.BorderColor = value; 
			}
		}

		#endregion
		#region HorizontalAlignment
        /// <summary>
        /// Gets or sets the horizontal alignment.
        /// </summary>
        /// <value>The horizontal alignment.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		public HorizontalAlignment HorizontalAlignment {
			get {
				VerifyElement();
				return TableCellElement.HorizontalAlignment; 
			}
			set { 
				VerifyElement();
				TableCellElement.HorizontalAlignment = value; 
			}
		}
		#endregion
		#region VerticalAlignment
        /// <summary>
        /// Gets or sets the vertical alignment.
        /// </summary>
        /// <value>The vertical alignment.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public VerticalAlignment VerticalAlignment {
			get {
				VerifyElement();
				return TableCellElement.VerticalAlignment; 
			}
			set { 
				VerifyElement();
				TableCellElement.VerticalAlignment = value; 
			}
		}
		#endregion
		#region Index
		/// <summary>
		/// Indicates the index of the cell within its row.
		/// </summary>
		[Description("Indicates the index of the cell within its row.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int Index {
			get {
				VerifyElement();
				// Read-only; the position comes from the element, and this class offers no way to
				// move the cell.
				return TableCellElement.Index;
			}
		}
		#endregion

		#region Width
		/// <summary>
		/// Gets the width of the element.
		/// </summary>
		/// <remarks><see cref="WidthUnit"/></remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int Width {
			get {
				VerifyElement();
				// Width and WidthUnit are read separately and only make sense as a pair; to change
				// them, use SetWidth, which passes both in one call.
				return TableCellElement.Width;
			}
		}
        #endregion
        #region WidthUnit
        /// <summary>
		/// Gets the <see cref="SizeUnit" /> for the <see cref="Width"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public SizeUnit WidthUnit {
			get {
				VerifyElement();
				return TableCellElement.WidthUnit;
			}
		}
		#endregion
		#region Height
		/// <summary>
		/// Gets the Height of the element.
		/// </summary>
		/// <remarks><see cref="HeightUnit"/></remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int Height {
			get {
				VerifyElement();
				return TableCellElement.Height;
			}
		}
        #endregion
        #region HeightUnit
        /// <summary>
		/// Gets the <see cref="SizeUnit" /> for the <see cref="Height"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public SizeUnit HeightUnit {
			get {
				VerifyElement();
				return TableCellElement.HeightUnit;
			}
		}
        #endregion
        #region CellSchemaId
        /// <summary>
        /// Backing store for the schema link. It is the only part of that link that is persisted,
        /// because CellSchemaId is serialized as visible while CellSchema is hidden.
        /// </summary>
        private Guid mCellSchemaId;
		/// <summary>
		/// Holds the <see cref="ISchemaPart.Id" /> reference to the <see cref="TableSchemaCell" />
		/// currently backing this <see cref="TableCell" />.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public Guid CellSchemaId {
			get {return mCellSchemaId;}
			set {mCellSchemaId = value;}
		}
		#endregion

        #region CellSchema
        /// <summary>
        /// Gets the <see cref="TableSchemaCell"/> associated to this <see cref="TableCell" />
        /// via its parent <see cref="Table"/>.
        /// </summary>
        /// <returns></returns>
        /// <value></value>
        [Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		public TableSchemaCell CellSchema {
			get { 
				// Looked up again on every read from the nearest ancestor Table's schema. The as
				// cast yields null when the id matches no part, or matches a part that is not a
				// TableSchemaCell.
				return ParentTable.Schema.GetPartById(mCellSchemaId) as TableSchemaCell;
			}
			// Only the Id is kept, so no reference to the passed object is held; a later read
			// finds it again through ParentTable.
			set { mCellSchemaId = value.Id; }
		}
		#endregion

        #region GetParentHtmlTableElement(IControl control)
        /// <summary>
        /// Returns the parent <see cref="IControl" /> whose <see cref="IControl.Target"/>
        /// is an <see cref="HtmlTableElement" />.
        /// </summary>
        /// <param name="control">The starting point in the chain.</param>
        /// <returns></returns>
        public IControl GetParentHtmlTableElement(IControl control) {
			// The walk starts at the parent, so the passed control itself is never tested, and it
			// returns null once a control with no Parent is reached. Example: for a cell under a
			// row under a table, the row is tested first; if its Target is not an
			// HtmlTableElement, the call recurses and returns the table control when the table's
			// Target is one.
			if(control.Parent == null) return null;
			if(control.Parent.Target is HtmlTableElement) return control.Parent;
			return GetParentHtmlTableElement(control.Parent);
		}
		#endregion

        #region Detach()
        /// <summary>
        /// Detaches the <see cref="IControl" /> from its operational target.
        /// </summary>
        public override void Detach() {
			// The table-level ancestor's ForwardObjectExplorerEvent is copied onto this cell
			// before base.Detach runs, so the base sees the table's setting; with no such
			// ancestor, the cell keeps its own value.
			IControl parentTableElement = GetParentHtmlTableElement(this);
			if(parentTableElement != null) {
				((TableCell)this).ForwardObjectExplorerEvent = parentTableElement.ForwardObjectExplorerEvent;
			}
			base.Detach();
		}
        #endregion

        #region GetAllowedTargetType()
        /// <summary>
        /// Gets the valid <see cref="MSHTML.IHTMLElement" />-derived Type that
        /// this IControl supports.
        /// </summary>
        protected override System.Type GetAllowedTargetType() {
			// TableHeadCell inherits this override, so head cells accept the same
			// HtmlTableCellElement target type as plain cells.
			return typeof(HtmlTableCellElement);
		}
		#endregion

		#region Methods
		#region SetWidth(int width, SizeUnit unit)
		/// <summary>
		/// Sets the <see cref="Width"/> and <see cref="WidthUnit"/> properties.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="unit">The unit.</param>
		/// <remarks>
		/// <para>If the unit is SizeUnit.Default, then only the width will be set. 
		/// </para>
		/// <para>
		/// Please use the <see cref="V:RaltaRix.Drawing.Sizing" /> class and Loci-based helpers
		/// as a more convenient way to perform this operation.
		/// </para>
		/// </remarks>
		[MemberVisibility(MemberVisibilityLevel.Standard)]
        public void SetWidth(int width, SizeUnit unit) {
			VerifyElement();
			// Width and unit go to the element in one call, so this method cannot leave Width and
			// WidthUnit out of step.
			TableCellElement.SetWidth(width, unit);
		}
		#endregion
		#region SetHeight(int height, SizeUnit unit)
		/// <summary>
		/// Sets the <see cref="Height"/> and <see cref="HeightUnit"/> properties.
		/// </summary>
		/// <param name="height">The height to set.</param>
		/// <param name="unit">The unit to set.</param>
		/// <remarks>
		/// <para>If the unit is SizeUnit.Default, then only the height will be set. 
		/// </para>
		/// <para><see cref="V:RaltaRix.Drawing.Sizing" /> for additional information.
		/// </para>
		/// <para>
		/// Please use the <see cref="V:RaltaRix.Drawing.Sizing" /> class and Loci-based helpers
		/// </para>
		/// </remarks>
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public void SetHeight(int height, SizeUnit unit) {
			VerifyElement();
			// The vertical counterpart of SetWidth: height and unit reach the element together.
			TableCellElement.SetHeight(height, unit);
		}
		#endregion
		#endregion

        #region ParentTable
        private Table mParentTable;
        private Table ParentTable {
			get {
				// Found lazily and cached: the loop follows Parent links up to the first Table
				// ancestor. Once found, the reference is kept for the life of this control; if
				// none is found, the field stays null and the walk repeats on the next read.
				if(mParentTable == null) {
					// And find the root
					for(IControl parent = Parent; parent != null; parent=parent.Parent) {
						mParentTable = parent as Table;
						if(mParentTable != null) break;
					}
				}
				return mParentTable;
			}
		}
        #endregion
        #endregion

        #region StaticChildren
        // The base returns false by default.  But in Tables, the cells
        // do not support adding/removing children.  So by default they should be static children.
        /// <summary>
        /// Gets a value indicating whether this <see cref="IControl{T}"/> has a fixed set of children.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if it has a fixed number of children; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>By default, this value is <c>false</c>, meaning the children can be added to
        /// or removed from this <see cref="IControl{T}"/>. Ansomething that is not a container should 
        /// return <c>true</c>.</remarks>
        /// <seealso cref="IControl{T}.IsContainer"/>
        public override bool StaticChildren {
            get {return true;}
        }
        #endregion
        #region IsContainer
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a container or not.
        /// </summary>
        /// <returns></returns>
        /// <value>
        /// <c>true</c> if this instance is a container; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
		[DefaultValue(false)]
		public override bool IsContainer {
			get { return false; }
			// The setter discards its value, so IsContainer is always false for cells, whatever
			// the designer or serializer tries to assign.
			set {}
		}
        #endregion

        #region CanModifyIsContainer
        /// <summary>
        /// Gets a value indicating whether [can modify is container].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [can modify is container]; otherwise, <c>false</c>.
        /// </value>
        /// <returns>If so, the <see cref="IsContainer"/> value will not be explicitly serialized.</returns>
        [Browsable(false)]
		public override bool CanModifyIsContainer {
			// Always false, which matches IsContainer having a fixed value and a setter that does
			// nothing.
			get { return false; }
		}
		#endregion
	}
	#region TableHeadCell
	/// <summary>
	/// This <see cref="TableHeadCell"/> ensures it is a child to a 
	/// <see cref="HtmlTableElement"/>.
	/// </summary>
	[System.ComponentModel.Designer("RaltaRix.Adapters.Web.Design.TableCellControlDesigner,RaltaRix.Adapters.Web.Design", typeof(System.ComponentModel.Design.IDesigner))]
    [System.Drawing.ToolboxBitmapAttribute(typeof(TableCell), "TableCell.bmp")]
    [System.ComponentModel.DesignerCategory("Code")]
    [System.ComponentModel.ToolboxItem(false)]
    public class TableHeadCell : TableCell {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TableHeadCell"/> class.
        /// </summary>
        /// <param name="isTemporary">if set to <c>true</c> [is temporary].</param>
        public TableHeadCell(bool isTemporary) : base(isTemporary) {
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="TableHeadCell"/> class.
		/// </summary>
		public TableHeadCell() {
		}
		#endregion
    }
	#endregion
}
