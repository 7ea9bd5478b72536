using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Office
{
    /// <summary>
    /// Offers the worksheet names of the workbook open in a MicrosoftExcel component as the values of
    /// its Worksheet property; with no workbook open the list is empty and any name may be typed in.
    /// </summary>
    public class WorksheetConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var names = new List<string>();
            var sheets = (context?.Instance as MicrosoftExcel)?.ExcelWorkbookWorksheets;
            if (sheets != null)
            {
                foreach (object sheet in sheets)
                {
                    if (sheet is Microsoft.Office.Interop.Excel._Worksheet worksheet)
                        names.Add(worksheet.Name);
                }
            }
            return new StandardValuesCollection(names);
        }
    }
}
