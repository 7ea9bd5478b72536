/*
 * Holds table-cell controls over a virtual HTML element collection, checking that each element is
 * a cell target and each control a TableCell.
 */
#region Using Directives

using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.XPath;

using Torrovio.Exceptions;

using RaltaRix.Design;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;

using RaltaRix.Virtual.Web.Interfaces;
#endregion

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
	/// <summary>
	/// Represents all of the <see cref="TableCell"/> objects in the collection
	/// being iterated.
	/// </summary>
	[ListTypeAttribute(typeof(TableCell))]
	public class TableCellCollection : BaseWebControlCollection
	{
		public TableCellCollection(VirtualHtmlCollection elements)
			: base(elements)
		{
		}

		/// <summary>
		/// Gets the <see cref="TableCell"/> at the specified index in the collection.
		/// </summary>
		public new TableCell this[int index]
		{
			// The cast is expected to succeed because VerifyControl rejects anything but
			// TableCell.
			get { return (TableCell)GetControlAtIndex(index); }
		}

		/// <summary>
		/// Runs the base checks first, then rejects any element that is not a cell target,
		/// reporting its index.
		/// </summary>
		protected override void VerifyElement(VirtualHtmlElementTarget element, int index)
		{
			base.VerifyElement(element, index);
			if (!(element is IHtmlTargets.IHtmlTableCellElementTarget))
				throw new BaseApplicationException(string.Format("Element at index {0} is not a {1}.", index, "IHtmlTableCellElementTarget"));
		}

		/// <summary>
		/// Same pattern for controls: base checks, then a TableCell type check with the failing
		/// index in the message.
		/// </summary>
		protected override void VerifyControl(WebControl control, int index)
		{
			base.VerifyControl(control, index);
			if (!(control is TableCell))
				throw new BaseApplicationException(string.Format("Control at index {0} is not a {1}.", index, "TableCell"));
		}
	}
}
