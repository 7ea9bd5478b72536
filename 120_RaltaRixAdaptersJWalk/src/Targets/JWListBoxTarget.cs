using System;
using System.Text;
using Torrovio.Exceptions;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.JWalk.Targets
{
	[System.ComponentModel.Designer( "RaltaRix.Adapters.JWalk.Design.JWListBoxDesigner, RaltaRix.Adapters.JWalk.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design" )]
	public class JWListBoxTarget : RaltaRix.Adapters.Windows.Targets.ListBox, IGridTarget 
	{
		private const int LB_ERR = -1;
		private const int LB_GETTEXT = 0x0189;
		private const int LB_GETTEXTLEN = 0x018A;

		/// <summary>
		/// Reported as true whatever style the window actually has.
		/// </summary>
		public override bool MultiSelect
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the number of columns in the list box	
		/// </summary>
		public int ColumnCount
		{
			get { throw new System.NotSupportedException();}
		}
		/// <summary>
		/// Gets the number of rows in the grid
		/// </summary>
		public int RowCount
		{
			get { throw new System.NotSupportedException(); }
		}
		/// <summary>
		/// Gets the selected column in the grid
		/// </summary>
		public int SelectedColumn
		{
			get { throw new System.NotSupportedException();}
		}
		/// <summary>
		/// Gets the selected row index in the grid
		/// </summary>
		public int SelectedRow
		{
			get { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Occurs when a cell in the grid is clicked
		/// </summary>
		public event GridTargetEventHandler GridCellClicked;

		/// <summary>
		/// Occurs when a cell in the grid is double clicked
		/// </summary>
		public event GridTargetEventHandler GridCellDoubleClicked;

		/// <summary>
		/// Occurs when a cell in the grid gets selected
		/// </summary>
		public event GridTargetEventHandler GridCellSelected;

		/// <summary>
		///  Clicks the cell at the given location
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		public void ClickCell(int row, int column)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Double clicks the cell at the given location
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		public void DoubleClickCell(int row, int column)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Ensures that the given cell is visible in the grid. Scrolls the grid if required
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		public void EnsureVisible(int row, int column)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets the value of the cell present in the given row and column index
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		public string GetCellValue(int row, int column)
		{
			return GetRealCellText(row, column);
		}

		/// <summary>
		/// Returns the column header given the index
		/// </summary>
		/// <param name="column">Column index</param>
		/// <returns>Header of the column as string</returns>
		public string GetColumnHeader(int column)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets the column index given the header
		/// </summary>
		/// <param name="header">Header of the column</param>
		/// <returns>Column index corresponding to the header</returns>
		public int GetColumnIndexByHeader(string header)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Selects the cell given the location
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		public void SelectCell(int row, int column)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Selects all the cells in the column
		/// </summary>
		/// <param name="column">column index</param>
		/// <param name="value">whether to select or unselect the column</param>
		public void SelectColumn(int column, bool value)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Selects all the cells in the row
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="value">whether to select or unselect the row</param>
		public void SelectRow(int row, bool value)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Sets the cell value in the given row and column indexes
		/// </summary>
		/// <param name="row">row index</param>
		/// <param name="column">column index</param>
		/// <param name="value">Value to be set</param>
		public void SetCellValue(int row, int column, string value)
		{
			SetCellText(row, column, value);
		}	
	
		/// <summary>
		/// Returns the raw cell, leaving any leading marker that FixCellText would strip. A column
		/// index past the last tab throws IndexOutOfRangeException.
		/// </summary>
		public string GetCellText(int nItem, int nColumn)
		{
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXTLEN, wParam: {1}, lParam: 0", 
				WindowHelper.HwndToString(this.Handle), 
				nItem));
			int nTextLen = SendMessage(LB_GETTEXTLEN, nItem, 0);
			// LB_ERR is -1, so it must be tested before the <= 0 check, or a failure would come
			// back as an empty string.
			if (nTextLen == LB_ERR)
				throw new BaseApplicationException("LB_GETTEXTLEN message failed.");
			if (nTextLen <= 0)
				return string.Empty;

			// Sized from the length reported by LB_GETTEXTLEN.
			StringBuilder sb = new StringBuilder(nTextLen);
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb));
			if (SendMessage(LB_GETTEXT, nItem, sb)==LB_ERR)
				throw new BaseApplicationException("LB_GETTEXT message failed.");
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1} returned {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb.ToString()));

			// Tabs split the cells and empty cells are kept: "A\t\tC" gives three cells, and
			// column 1 is "".
			string[] items = sb.ToString().Split('\t');
			return items[nColumn];
		}

		/// <summary>
		/// A cell starting with \x01 or \x02 loses its first three characters, or only that first
		/// character when shorter than three. "\x01xyName" becomes "Name", and "\x02a" becomes "a".
		/// Any other text is returned unchanged.
		/// </summary>
		private static string FixCellText( string cellText )
		{
			if (cellText.Length == 0)
				return cellText;

			if (cellText[0] == '\x01' || cellText[0] == '\x02')
			{
				if (cellText.Length >= 3)
					return cellText.Remove( 0, 3 );
				return cellText.Remove( 0, 1 );
			}
			return cellText;
		}

		/// <summary>
		/// Like GetCellText, but the cell passes through FixCellText. GetCellValue uses this
		/// method.
		/// </summary>
		private string GetRealCellText(int nItem, int nColumn)
		{
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXTLEN, wParam: {1}, lParam: 0", 
				WindowHelper.HwndToString(this.Handle), 
				nItem));
			int nTextLen = SendMessage(LB_GETTEXTLEN, nItem, 0);
			if (nTextLen == LB_ERR)
				throw new BaseApplicationException("LB_GETTEXTLEN message failed.");
			if (nTextLen <= 0)
				return string.Empty;

			StringBuilder sb = new StringBuilder(nTextLen);
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb));
			if (SendMessage(LB_GETTEXT, nItem, sb)==LB_ERR)
				throw new BaseApplicationException("LB_GETTEXT message failed.");

			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1} returned {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb.ToString()));
			
			string[] items = sb.ToString().Split('\t');
			return FixCellText( items[nColumn] );
		}

		/// <summary>
		/// Reads the whole row, replaces one cell, and writes the row back joined with tabs. A row
		/// of zero length is left as it is and nothing is sent.
		/// </summary>
		private void SetCellText(int nItem, int nColumn, string text)
		{
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXTLEN, wParam: {1}, lParam: 0", 
				WindowHelper.HwndToString(this.Handle), 
				nItem));
			int nTextLen = SendMessage(LB_GETTEXTLEN, nItem, 0);
			if (nTextLen == LB_ERR)
				throw new BaseApplicationException("LB_GETTEXTLEN message failed.");
			if (nTextLen <= 0)
				return;

			StringBuilder sb = new StringBuilder(nTextLen);
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb));
			if (SendMessage(LB_GETTEXT, nItem, sb)==LB_ERR)
				throw new BaseApplicationException("LB_GETTEXT message failed.");

			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
				string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_GETTEXT, wParam: {1} returned {2}", 
				WindowHelper.HwndToString(this.Handle), 
				nItem,sb.ToString()));

			string[] items = sb.ToString().Split('\t');
			// The new value replaces the cell exactly, including any marker prefix it had. A value
			// containing a tab becomes extra cells on the next read. A bad nColumn throws here,
			// before anything is written.
			items[nColumn] = text;

			string itemData = String.Join("\t", items);
			SetItemData(nItem, itemData);
		}

		private void SetItemData(int nItem, string text)
		{	
			// The row text goes into a SharedMemory block keyed to the target process id, and its
			// handle is sent as lParam. The block is disposed when the using block exits.
			using (SharedMemory sm = new SharedMemory(text,false, ((IProcessIdProvider)Process).Pid))
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,this.Adapter, null, 
					string.Format("JWListBoxTarget.SetText - SendMessage - {0}, msg: LB_SETITEMDATA, wParam: {1}, lParam: {2}", 
					WindowHelper.HwndToString(this.Handle), 
					nItem,text));
				// This is the broker's own message, not the standard LB_SETITEMDATA. The only
				// failure it detects is a result equal to LB_ERR.
				if(SendMessage(BrokersInterop.WM_OS_LBSETITEMDATA, nItem, sm.Handle)==LB_ERR)
					throw new BaseApplicationException("WM_OS_LBSETITEMDATA message failed.");
			}
		}
	}
}
