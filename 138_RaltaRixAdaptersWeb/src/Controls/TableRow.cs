/*
 * Wraps an HTML table row element as a control and forwards its alignment, colours, index and
 * height to the HtmlTableRowElement obtained by casting Element. Each forwarding accessor calls
 * VerifyElement before it dereferences that element. Cells are reached through a
 * TableCellCollection built over the element's own cell list and this control's Adapter, and that
 * collection is the route for adding or removing cells. Unlike a cell, a row exposes only height
 * sizing and no width members.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;

using System.ComponentModel.Design;
using System.ComponentModel;

using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.WebBase;

using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace RaltaRix.Adapters.Web.Controls {
    /// <summary>
    /// Represents a row - &lt;TR&gt; within a <see cref="Table" />. 
    /// </summary>
    [System.Drawing.ToolboxBitmapAttribute(typeof(TableRow), "TableRow.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class TableRow : WebControl {
		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TableRow"/> class.
		/// </summary>
		/// <param name="isTemporary">if set to <c>true</c> the <see cref="TableRow"/> is temporary.</param>
		public TableRow(bool isTemporary) : base(isTemporary) {
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="TableRow"/> class.
		/// </summary>
		public TableRow() {
		}

		#region Protected Properties
		#region TableRowElement
		/// <summary>
		/// Reference to the <see cref="HtmlTableRowElement"/> element.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		protected HtmlTableRowElement TableRowElement {
			// The as cast gives null when Element is absent or is not a row element; the accessors
			// below call VerifyElement before they use it.
			get { return Element as HtmlTableRowElement; }
		}
		#endregion
		#region TableElement
		/// <summary>
		/// Gets the <see cref="HtmlTableElement"/> that this <see cref="TableRow"/> is on.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Indirect)]
		protected HtmlTableElement TableElement {
			get {
				HtmlTableElement retVal = null; 
				// Null when there is no row element; otherwise the table comes from the row
				// element, not from the control tree.
				if(TableRowElement != null) retVal = TableRowElement.TableElement;
				return retVal;
			}
		}
		#endregion

		#endregion
		#region Public Properties
		#region Cells
		/// <summary>
		/// Gets the table cell collection.
		/// </summary>
		/// <returns>Use this object to add or remove cells.</returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public TableCellCollection Cells {
			get { 
				VerifyElement();
				// A new collection wrapper is built on every read, so two reads give distinct
				// wrapper objects over the same element cell list; keep one instance when making
				// several changes.
				return new TableCellCollection(TableRowElement.Cells, Adapter); 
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
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public HorizontalAlignment HorizontalAlignment {
			get {
				VerifyElement();
				return TableRowElement.HorizontalAlignment; }
			set { VerifyElement();
				// Setters write straight to the element, with no validation or change notification
				// in this class.
				TableRowElement.HorizontalAlignment = value; }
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
				return TableRowElement.VerticalAlignment; }
			set { VerifyElement();
				TableRowElement.VerticalAlignment = value; }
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
				return TableRowElement.BackgroundColor; }
			set { VerifyElement();
				TableRowElement.BackgroundColor = value; }
		}
		#endregion

		#region BorderColor
		/// <summary>
		/// Gets or sets the border color.
		/// </summary>
		/// <value>The border color.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Color BorderColor {
			get { 
				VerifyElement();
				return TableRowElement.BorderColor; }
			set { VerifyElement();
				TableRowElement.BorderColor = value; }
		}
		#endregion

		#region Index
		/// <summary>
		/// Gets the index.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Standard)]
		public int Index {
			get {
				VerifyElement();
				// Read-only; the row's position comes from the element, and this class offers no
				// way to set it.
				return TableRowElement.Index; }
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
				// Height and HeightUnit are read separately and only make sense as a pair; use
				// SetHeight to change both together.
				return TableRowElement.Height; }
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
				return TableRowElement.HeightUnit; }
		}
		#endregion
		#endregion
		#endregion
		#region GetAllowedTargetType()
		protected override System.Type GetAllowedTargetType() {
			// Declares the element type a row accepts as its target, the row counterpart of
			// TableCell returning HtmlTableCellElement.
			return typeof(HtmlTableRowElement);
		}
        #endregion

        #region Methods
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
			// Height and unit go to the element in one call, so this method cannot leave the two
			// out of step.
			TableRowElement.SetHeight(height, unit);
		}
		#endregion
		#endregion
	}
}
