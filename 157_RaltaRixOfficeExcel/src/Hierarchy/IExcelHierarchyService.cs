/*
 * Contract returning a workbook hierarchy as JSON for a path and optional password.
 */
namespace RaltaRix.Office.Excel.Hierarchy
{
	public interface IExcelHierarchyService
	{
		string	GetHierarchyJson(string filePath, string password = null);
	}
}
