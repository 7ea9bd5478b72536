using System;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents a collection of HTML <c>TD</c> elements.
	/// </summary>
	[RaltaRix.Design.ListTypeAttribute(typeof(RaltaRix.Adapters.Web.Controls.TableCell))]
	public class TableCellCollection : RaltaRix.Adapters.Web.Controls.BaseWebControlCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TableCellCollection"/> class.
		/// </summary>
		/// <param name="elements">A collection of <see cref="HtmlElement"/> objects.</param>
		/// <param name="automationAdapter">The <see cref="WebAutomationAdapter"/> instance to use.</param>
		public TableCellCollection(HtmlElementCollection elements, IAdapter automationAdapter):base(elements,automationAdapter)
		{
		}

		/// <summary>
		/// Provides an indexer to directly retrieve a single element (TD).
		/// </summary>
		public new TableCell this[int index]
		{
			get
			{
				// This hides the base indexer, so callers holding the base collection type get the
				// untyped result. A null control passes the cast; any other non-TableCell throws
				// InvalidCastException.
				return (TableCell) this.GetControlAtIndex(index);
			}
		}

		/// <summary>
		/// Checkes that the element on which the current <see cref="TableCell"/>
		/// is based is an <c>HtmlTabelCellElement</c>.
		/// </summary>
		/// <param name="element">The element to check.</param>
		/// <param name="index">The index of the element in the 
		/// containing collection.</param>
		/// <exception cref="BaseApplicationException">In case of an invalid element type.</exception>
		protected override void VerifyElement(HtmlElement element, int index)
		{
			// The base checks run before the type test, so their failure is the one reported for
			// an element that breaks both.
			base.VerifyElement (element, index);
			// A null element also fails this test, so a missing element is rejected here with the
			// same message unless the base check throws first.
			if(!(element is HtmlTableCellElement))
			{
				throw new BaseApplicationException(String.Format("Element at index {0} is not an HtmlTableCellElement.", index));
			}
		}

		/// <summary>
		/// Checkes that the control is a <see cref="TableCell"/>.
		/// </summary>
		/// <param name="control">The control to check.</param>
		/// <param name="index">The index of the element in the 
		/// containing collection.</param>
		/// <exception cref="BaseApplicationException">In case of an invalid control type.</exception>
		protected override void VerifyControl(WebControl control, int index)
		{
			base.VerifyControl (control, index);
			if(!(control is TableCell))
			{
				throw new BaseApplicationException(String.Format("Control at index {0} is not a TableCell.", index));
			}
		}
	
	}
}
