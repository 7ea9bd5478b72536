using System;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents a collection of HTML <c>TR</c> elements.
	/// </summary>
	[RaltaRix.Design.ListTypeAttribute(typeof(RaltaRix.Adapters.Web.Controls.TableRow))]
	public class TableRowCollection : RaltaRix.Adapters.Web.Controls.BaseWebControlCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TableRowCollection"/> class.
		/// </summary>
		/// <param name="elements">A collection of <see cref="HtmlElement"/> objects.</param>
		/// <param name="automationAdapter">The <see cref="WebAutomationAdapter"/> instance to use.</param>
		public TableRowCollection(HtmlElementCollection elements, IAdapter automationAdapter):base(elements,automationAdapter)
		{
		}

		/// <summary>
		/// Provides an indexer to directly retrieve a single element (TR).
		/// </summary>
		/// <param name="index">Index to a <see cref="TableRow"/> instance.</param>
		public new TableRow this[int index]
		{
			get
			{
				// This indexer hides the base one, so code typed as the base collection gets no
				// TableRow cast. A null result passes the cast; another control type throws
				// InvalidCastException.
				return (TableRow) this.GetControlAtIndex(index);
			}
		}

		/// <summary>
		/// Checkes that the element on which the current <see cref="TableRow"/>
		/// is based is an <c>HtmlTableRowElement</c>.
		/// </summary>
		/// <param name="element">The element to check.</param>
		/// <param name="index">The index of the element in the 
		/// containing collection.</param>
		/// <exception cref="BaseApplicationException">In case of an invalid element type.</exception>
		protected override void VerifyElement(HtmlElement element, int index)
		{
			base.VerifyElement (element, index);
			// Null fails this test too, so a missing element throws here unless the base check
			// throws first; only table row elements pass.
			if(!(element is HtmlTableRowElement))
			{
				throw new BaseApplicationException(String.Format("Element at index {0} is not an HtmlTableRowElement.", index));
			}
		}

		/// <summary>
		/// Checkes that the control is a <see cref="TableRow"/>.
		/// </summary>
		/// <param name="control">The control to check.</param>
		/// <param name="index">The index of the element in the 
		/// containing collection.</param>
		/// <exception cref="BaseApplicationException">In case of an invalid control type.</exception>
		protected override void VerifyControl(WebControl control, int index)
		{
			base.VerifyControl (control, index);
			// A TableCell or any other control type fails this test, and so does a null control.
			if(!(control is TableRow))
			{
				throw new BaseApplicationException(String.Format("Control at index {0} is not a TableRow.", index));
			}
		}

	}
}
