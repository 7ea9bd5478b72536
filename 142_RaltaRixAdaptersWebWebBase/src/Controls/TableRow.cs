/*
 * Wraps an HTML table row element as an automation control. Every public member calls
 * VerifyElement before reaching the row target, then reads or writes the matching property on that
 * target. The control binds only to row targets, and its cells are exposed as a collection of
 * controls.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Security.Permissions;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Represents an automatable table row element in a web browser.
    /// </summary>
    [DesignerCategory("Code")]
    [System.Drawing.ToolboxBitmap(typeof(TableRow), "TableRow.bmp")]
    [ToolboxItem(false)]
    public class TableRow : WebControl
    {
        /// <summary>
        /// Restricts binding to row elements, so the cast in TableRowElement matches the bound
        /// element.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlTableRowElementTarget);
        }

        #region Properties

        /// <summary>
        /// Gets this TableRow's row element in an environment specific form.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        protected IHtmlTableRowElementTarget TableRowElement
        {
            // Null when no element is bound or the element is not a row target.
            get { return Element as IHtmlTableRowElementTarget; }
        }
        #endregion Properties
        #region Methods

        /// <summary>
        /// Allows the user to set the row's height.
        /// </summary>
        /// <param name="height">The desired height.</param>
        /// <param name="unit">The <see cref="SizeUnit">SizeUnit</see> to use.</param>
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public void SetHeight(int height, SizeUnit unit)
        {
            // VerifyElement comes before the call because TableRowElement would otherwise be null
            // for an unbound control.
            VerifyElement();
            TableRowElement.SetHeight(height, unit);
        }

        #endregion Methods
        #region Cells

        /// <summary>
        /// Gets this TableRow's cells in an environment specific form.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public TableCellCollection Cells
        {
            get
            {
                VerifyElement();
                // Builds a new collection from the row's current cells on every read, so the
                // result reflects the cells present at that moment.
                return new TableCellCollection(TableRowElement.Cells);
            }
        }

        #endregion Cells
        #region HorizontalAlign

        /// <summary>
        /// Gets/sets the HorizontalAlign of this TableRow.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                VerifyElement();
                // Read from the live element on each call, with nothing cached in the control.
                return TableRowElement.HorizontalAlignment;
            }
            set
            {
                VerifyElement();
                TableRowElement.HorizontalAlignment = value;
            }
        }
        #endregion HorizontalAlign
        #region VerticalAlign

        /// <summary>
        /// Gets/sets the VerticalAlign of this TableRow.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                VerifyElement();
                // Like the horizontal alignment, this reads and writes the element directly after
                // verifying it.
                return TableRowElement.VerticalAlignment;
            }
            set
            {
                VerifyElement();
                TableRowElement.VerticalAlignment = value;
            }
        }
        #endregion VerticalAlign
        #region Attributes

        /// <summary>
        /// Gets/sets this TableRow's BackgroundColor.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public Color BackgroundColor
        {
            get
            {
                VerifyElement();
                // Colour is read from and written to the row element, not stored in the control.
                return TableRowElement.BackgroundColor;
            }
            set
            {
                VerifyElement();
                TableRowElement.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets/sets this TableRow's BorderColor.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Color BorderColor
        {
            get
            {
                VerifyElement();
                return TableRowElement.BorderColor;
            }
            set
            {
                VerifyElement();
                TableRowElement.BorderColor = value;
            }
        }

        #endregion Attributes
        #region Dimensions

        /// <summary>
        /// Gets this TableRow's Index.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public int Index
        {
            get
            {
                VerifyElement();
                // Index comes from the element itself.
                return TableRowElement.Index;
            }
        }

        /// <summary>
        /// Gets this TableRow's Height.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public override int Height
        {
            // Overrides the base Height with a read-only value taken from the row element; use
            // SetHeight to change it.
            get
            {
                VerifyElement();
                return TableRowElement.Height;
            }
        }

        /// <summary>
        /// Gets this TableRow's HeightUnit.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DocumentedDynamic)]
        public SizeUnit HeightUnit
        {
            get
            {
                VerifyElement();
                // The unit that applies to the value returned by Height.
                return TableRowElement.HeightUnit;
            }
        }
        #endregion Dimensions

        /// <summary>
        /// Gets this TableRow's table element in an environment specific form.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.NeverShown)]
        protected IHtmlTableElementTarget TableElement
        {
            // Does not verify the element; it returns null instead of failing when no row element
            // is bound.
            get
            {
                IHtmlTableElementTarget retVal = null;
                if (TableRowElement != null)
                {
                    retVal = TableRowElement.TableElement;
                }
                return retVal;
            }
        }
    }
}
