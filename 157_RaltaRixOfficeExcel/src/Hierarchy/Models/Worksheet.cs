/*
 * Describes one sheet in the hierarchy: its name, visibility and active flag, whether it is
 * tabular with a fill ratio, and its header row and bounds. It also carries lists of columns, data
 * regions, named ranges, tables, merged regions, validations and unlocked cells, plus feature
 * flags and hidden rows and columns.
 */
using System.Collections.Generic;

namespace RaltaRix.Office.Excel.Hierarchy.Models
{
	public class Worksheet
	{
		public string				SheetName			{ get; set; }
		public string				Visibility			{ get; set; }
		public bool					IsActive			{ get; set; }
		public bool					IsTabular			{ get; set; }
		public double				FillRatio			{ get; set; }

		public int					HeaderRowIndex		{ get; set; }
		public int					StartRow			{ get; set; }
		public int					StartColumn			{ get; set; }
		public int					LastRow				{ get; set; }
		public int					LastColumn			{ get; set; }
		public int					RowCount			{ get; set; }
		public int					ColumnCount			{ get; set; }

		public List<ExcelColumn>	Columns				{ get; set; }
		public List<ExcelDataRegion>	DataRegions		{ get; set; }
		public List<ExcelNamedRange>	NamedRanges		{ get; set; }
		public List<ExcelTable>			Tables			{ get; set; }
		public List<ExcelMergedRegion>	MergedRegions	{ get; set; }
		public List<ExcelCellValidation> DataValidations{ get; set; }
		public List<string>				UnlockedCells	{ get; set; }

		public bool					HasFormulas			{ get; set; }
		public bool					IsProtected			{ get; set; }
		public bool					HasPivotTable		{ get; set; }
		public bool					HasChart			{ get; set; }
		/// <summary>
		/// HiddenRows holds ints while HiddenColumns holds strings, so the two lists are not read
		/// the same way.
		/// </summary>
		public List<int>			HiddenRows			{ get; set; }
		public List<string>			HiddenColumns		{ get; set; }

		public Worksheet() { }
	}
}
