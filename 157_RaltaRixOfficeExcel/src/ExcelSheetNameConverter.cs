namespace RaltaRix.Office.Excel
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Offers the sheet names of the connector's workbook as the values of its SheetName property;
    /// any other name may still be typed in.
    /// </summary>
    public class ExcelSheetNameConverter : StringConverter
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
            if (context?.Instance is ExcelConnector connector && !connector.FileName.IsEmpty)
                names.AddRange(new ExcelHelper().GetAllSheets(connector.FileName.FilePath, connector.Password));

            return new StandardValuesCollection(names);
        }
    }
}
