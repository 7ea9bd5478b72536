/*
 * Thin wrappers that expose the mshtml table, row and cell interfaces through the adapter's
 * IHtmlTable hierarchy. A DomTable builds its row collection when it is constructed. Each row
 * builds its cell collection when it is wrapped. Cells read span, index, text and tag from the DOM
 * on every call.
 */
using System;
using System.Windows.Forms;
using mshtml;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class DomTable : IHtmlTable
	{
		private IHTMLTable mTable;
		private DomRowCollection mRows;

		public DomTable(object domTable)
		{
			// Throws InvalidCastException if the object is not an IHTMLTable. The row and cell
			// constructors cast the same way.
			mTable = (IHTMLTable)domTable;
			mRows = new DomRowCollection(mTable.rows);
		}

		public IIndexedCollection Rows
		{
			get { return mRows; } 
		}
	}

	public class DomRow : IHtmlTableRow
	{
		private IHTMLTableRow mRow;
		private DomCellCollection mCells;

		public DomRow(object domRow)
		{
			mRow = (IHTMLTableRow)domRow;
			mCells = new DomCellCollection(mRow.cells);
		}

		public IIndexedCollection Cells
		{
			get { return mCells; }
		}
	}

	public class DomCell : IHtmlTableCell
	{
		private IHTMLTableCell mCell;

		public DomCell(object domCell)
		{
			mCell = (IHTMLTableCell)domCell;
		}

		public int ColumnSpan
		{
			get { return mCell.colSpan; }
		}

		public int RowSpan
		{
			get { return mCell.rowSpan; }
		}

		public int Index
		{
			get { return mCell.cellIndex; }
		}

		public string InnerText
		{
			get { return ((IHTMLElement)mCell).innerText; }
		}

		public string TagName
		{
			get { return ((IHTMLElement)mCell).tagName; }
		}
	}
}
