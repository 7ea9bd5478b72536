/*
 * Describes a row by a non-negative source row index and a bound flag.
 */
using System;
using System.Diagnostics;
using Math = System.Math;

namespace RaltaRix.Office.Excel
{
	[DebuggerDisplay("Row #{SourceRow}")]
	public class Row
	{
		/// <summary>
		/// Negative indexes throw, but zero is accepted. Bound is true unless the caller says
		/// otherwise.
		/// </summary>
		internal Row(int sourceRow, bool bound = true) {
			if(sourceRow < 0)
				throw new ArgumentException($"Invalid row source {sourceRow}");

			this.SourceRow = sourceRow;
			this.Bound = bound;
		}

		public int SourceRow { get; internal set;}

		public bool Bound { get; internal set;}
	}
}
