/*
 * Contract that builds a workbook hierarchy from a path and optional password.
 */
using RaltaRix.Office.Excel.Hierarchy.Models;

namespace RaltaRix.Office.Excel.Hierarchy
{
	public interface IExcelHierarchyBuilder
	{
		ExcelWorkbookHierarchy	BuildHierarchy(string filePath, string password = null);
	}
}
