/*
 * Holds the details of one failed attempt to match a table schema part: the row and column where
 * matching stopped, the schema part being matched and a reason text. All of these can be changed
 * through plain properties that do no validation.
 */
using System.Diagnostics;
using RaltaRix;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents a <c>TableSchema</c> match failure.
	/// </summary>
	public class TableSchemaMatchFailure
	{
		private int mRow;
		private int mColumn;
		private string mMessage;
		private ITableSchemaPart mSchemaPart;

		public TableSchemaMatchFailure(int row, int column, ITableSchemaPart schemaPart, string reason)
		{
			mRow = row;
			mMessage = reason;
			mColumn = column;
			mSchemaPart = schemaPart;
		}

		/// <summary>
		/// Failures that concern a whole row rather than one cell use this constructor, which
		/// stores -1 as the column to mark that no single column was given.
		/// </summary>
		public TableSchemaMatchFailure(int row, ITableSchemaPart schemaPart, string reason)
			:this(row, (int)-1, schemaPart, reason)
		{


		}

		/// <summary>
		/// The row on which the match failure occurred.
		/// </summary>
		public int Row
		{
			[DebuggerStepThrough]
			get
			{
				return mRow;
			}
			[DebuggerStepThrough]
			set
			{
				mRow = value;
			}
		}

		/// <summary>
		/// The column on which the match failure occurred.
		/// </summary>
		public int Column
		{
			[DebuggerStepThrough]
			get
			{
				return mColumn;
			}
			[DebuggerStepThrough]
			set
			{
				mColumn = value;
			}
		}

		/// <summary>
		/// The match failure message.
		/// </summary>
		public string Message
		{
			[DebuggerStepThrough]
			get
			{
				return mMessage;
			}
			[DebuggerStepThrough]
			set
			{
				mMessage = value;
			}
		}

		/// <summary>
		/// The <c>TableScehmaPart</c> being matched against.
		/// </summary>
		public ITableSchemaPart SchemaPart
		{
			[DebuggerStepThrough]
			get
			{
				return mSchemaPart;
			}
			[DebuggerStepThrough]
			set
			{
				mSchemaPart = value;
			}
		}



	}
}
