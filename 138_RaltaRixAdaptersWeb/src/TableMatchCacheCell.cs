using System;
using System.Diagnostics;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Table Match Cache Cell
	/// </summary>
	[Serializable]
	public class TableMatchCacheCell
	{
		private IHtmlTableCell mCell;
		private TableMatchCacheRow mRowCache;
		private TableSchemaCell mSchema;
		private int mColumnSpan;
		private int mIndex;
		private int mRowSpan = -1;
		private int mStartRow = -1;
		private int mStartCol = -1;
		private string mInnerText;
		private string mTagName;
		private TableCellPosition mCellPosition;
		private TableMatchCacheCell mOriginatingCell;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cell">Html Table Cell</param>
		/// <param name="rowMatchingCache">Row Matching Cache</param>
		public TableMatchCacheCell(IHtmlTableCell cell, TableMatchCacheRow rowMatchingCache)
		{
			mCell = cell;
			mColumnSpan = cell.ColumnSpan;
			mIndex = cell.Index;
			mRowSpan = -1;
			mRowCache = rowMatchingCache;
			mTagName = cell.TagName;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cell">Html Table Cell</param>
		/// <param name="rowMatchingCache">Row Matching Cache</param>
		/// <param name="cellPosition">Table Cell Position</param>
		public TableMatchCacheCell(IHtmlTableCell cell, TableMatchCacheRow rowMatchingCache, TableCellPosition cellPosition)
			: this(cell, rowMatchingCache)
		{
			CellPosition = cellPosition;
		}

		/// <summary>
		/// Schema
		/// </summary>
		public TableSchemaCell Schema
		{
			get
			{
				if (this == OriginatingCell)
					return mSchema;
				else
					return OriginatingCell.Schema;
			}
			set
			{
				if (this == OriginatingCell)
					mSchema = value;
				else
					OriginatingCell.Schema = value;
			}
		}

		/// <summary>
		/// Originating Cell
		/// </summary>
		public TableMatchCacheCell OriginatingCell
		{
			[DebuggerStepThrough]
			get
			{
				if (mOriginatingCell == null)
					return this;
				else
					return mOriginatingCell;
			}
			[DebuggerStepThrough]
			set
			{
				mOriginatingCell = value;
			}
		}

		/// <summary>
		/// Cell Position.
		/// </summary>
		public TableCellPosition CellPosition
		{
			[DebuggerStepThrough]
			get { return mCellPosition; }
			[DebuggerStepThrough]
			set { mCellPosition = value; }
		}

		/// <summary>
		/// Index
		/// </summary>
		public int Index
		{
			[DebuggerStepThrough]
			get { return mIndex; }
		}

		/// <summary>
		/// Matched
		/// </summary>
		public bool Matched
		{
			[DebuggerStepThrough]
			get
			{
				return mSchema != null;
			}
		}

		/// <summary>
		/// Inner Text
		/// </summary>
		public string InnerText
		{
			[DebuggerStepThrough]
			get { if (mInnerText == null) mInnerText = mCell.InnerText; return mInnerText; }
		}
		/// <summary>
		/// Tag Name
		/// </summary>
		public string TagName
		{
			[DebuggerStepThrough]
			get { return mTagName; }
		}
		/// <summary>
		/// Cell
		/// </summary>
		public IHtmlTableCell Cell
		{
			[DebuggerStepThrough]
			get { return mCell; }
		}

		/// <summary>
		/// Column Span
		/// </summary>
		public int ColumnSpan
		{
			[DebuggerStepThrough]
			get { return mColumnSpan; }
		}

		/// <summary>
		/// Row Span
		/// </summary>
		public int RowSpan
		{
			[DebuggerStepThrough]
			get { if (mRowSpan == -1) mRowSpan = mCell.RowSpan; return mRowSpan; }
		}

		/// <summary>
		/// Start Row
		/// </summary>
		public int StartRow
		{
			[DebuggerStepThrough]
			get { if (mStartRow == -1) mStartRow = mRowCache.Index; return mStartRow; }
		}

		/// <summary>
		/// End Row
		/// </summary>
		public int EndRow
		{
			[DebuggerStepThrough]
			get
			{
				return StartRow + RowSpan - 1;
			}
		}

		/// <summary>
		/// Start Column
		/// </summary>
		public int StartColumn
		{
			[DebuggerStepThrough]
			get { return mStartCol; }
			[DebuggerStepThrough]
			set { mStartCol = value; }
		}

		/// <summary>
		/// End Column.
		/// </summary>
		public int EndColumn
		{
			[DebuggerStepThrough]
			get
			{
				return StartColumn + ColumnSpan - 1;
			}
		}

		/// <summary>
		/// Row
		/// </summary>
		public TableMatchCacheRow Row
		{
			[DebuggerStepThrough]
			get
			{
				return mRowCache;
			}
		}

		/// <summary>
		/// UnMatch
		/// </summary>
		public void UnMatch()
		{
			if (this == OriginatingCell)
				mSchema = null;
		}

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns>String</returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			return "TableMatchCacheCell: InnerText: " + InnerText + ", Matched: " + Matched.ToString();
		}
	}
}
