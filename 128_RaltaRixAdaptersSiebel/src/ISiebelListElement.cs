/*
 * Describes a Siebel list applet as a grid addressed by row and column index, with calls to read
 * cell text and headings, select rows, scroll, and click or edit cells. Most actions have a
 * matching cancelable event, so a handler can block sorting, row changes, cell clicks and
 * scrolling before they happen.
 */
using System.Collections.Generic;
using System.ComponentModel;
namespace RaltaRix.Adapters.Siebel
{
	public interface ISiebelListElement
	{
		int ActiveRow { get; set; }
		int DisplayRows { get; }
		string AppletName { get; }
		int Rows { get; }
		int Columns { get; }
		// Table cell values.
		string GetCellValue(int row, int column);
		string GetCellEditValue(int row, int column);
		string GetHeading(int column);
		List<string> GetHeadings();
		/// <summary>
		/// Maps a heading text back to a column index, the reverse direction of GetHeading.
		/// </summary>
		int GetColumnFromHeading(string Heading);
		// Table row access.
		List<int> GetSelectedRows();
		/// <summary>
		/// Takes the same list-of-row-indexes form that GetSelectedRows returns.
		/// </summary>
		void SetSelectedRows(List<int> rows);
		// Paging and scrolling controls.
		void LineUp();
		void LineDown();
		void PageUp();
		void PageDown();
		void SetActiveCell(int row, int column);
		// Clicking the control at specific table cells.
		void CellPerformClick(int row, int column);
		void CellLinkPerformClick(int row, int column);
		void CellExpandCollapseRow(int row, int column);
		void CellShowPopup(int row, int column);
		// Setting cell values.
		void SetCellValue(int row, int column, string value);
		/// <summary>
		/// The sort, row and cell events use list-specific cancel args; the Before scrolling events
		/// below use the standard CancelEventArgs, which carries only a Cancel flag.
		/// </summary>
		event SiebelListColumnSortCancelEventHandler SortingColumn;
		event SiebelListRowCancelEventHandler ActiveRowChanging;
		event SiebelListCellCancelEventHandler ClickingCell;
		event SiebelListCellCancelEventHandler ClickingCellLink;
		event SiebelListCellCancelEventHandler CellControlFocusing;
		event SiebelListCellCancelEventHandler CellControlLosingFocus;
		event SiebelListCellCancelEventHandler CellControlDisplayingPopup;
		event CancelEventHandler BeforeLineUp;
		event CancelEventHandler BeforeLineDown;
		event CancelEventHandler BeforePageUp;
		event CancelEventHandler BeforePageDown;
		event CancelEventHandler BeforeFirstLine;
		event CancelEventHandler BeforeLastLine;
	}
}
