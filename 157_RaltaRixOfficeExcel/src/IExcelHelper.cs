/*
 * Contract to list a workbook's sheets and create a new workbook, each with an optional password.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix;

namespace RaltaRix.Office.Excel
{
	public interface IExcelHelper
	{
		List<string>		GetAllSheets			(string fileName, SensitiveData password = null);
		void				NewWorkbook				(string fileName, string sheetName, string password = null);
    }
}
