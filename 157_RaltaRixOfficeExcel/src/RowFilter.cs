/*
 * Holds one filter condition (a column, a filter type and its text), checked once in the
 * constructor and read-only afterwards.
 */
using System;
using System.Diagnostics;
using Math = System.Math;

namespace RaltaRix.Office.Excel
{
	[DebuggerDisplay("Column: {Column}, FilterType: {FilterType}, FilterText: {FilterText}")]
	public class RowFilter
	{
		/// <summary>
		/// Columns start at 1, so 0 throws. Text is required only for types whose enum value lies
		/// between Exact and EndsWith inclusive; other types accept null or empty text.
		/// </summary>
		internal RowFilter(int column, FilterType filterType, string filterText) {
			if(column <= 0)
				throw new ArgumentException($"Invalid column {column}");

			if(String.IsNullOrEmpty(filterText) &&
				filterType >= FilterType.Exact && filterType<=FilterType.EndsWith)
				throw new ArgumentException($"The text for the filter {filterType} cannot be blank.");
			
			this.Column=column;
			this.FilterType=filterType;
			this.FilterText = filterText;
		}

		public int Column { get; }
		
		public FilterType FilterType { get; }

		public string FilterText { get; }
	}
}
