// Stands in for Microsoft.Office.Interop.Excel.dll: the enumerations the product uses, with the values of the Excel type library.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlAutoFilterOperator
    {
        xlAnd = 1,
        xlOr = 2,
    }

    public enum XlCellType
    {
        xlCellTypeFormulas = -4123,
        xlCellTypeConstants = 2,
        xlCellTypeBlanks = 4,
        xlCellTypeLastCell = 11,
        xlCellTypeVisible = 12,
    }

    public enum XlDeleteShiftDirection
    {
        xlShiftToLeft = -4159,
        xlShiftUp = -4162,
    }

    public enum XlFileFormat
    {
        xlAddIn = 18,
        xlCSV = 6,
        xlCSVMac = 22,
        xlCSVMSDOS = 24,
        xlCSVWindows = 23,
        xlCurrentPlatformText = -4158,
        xlDIF = 9,
        xlExcel12 = 50,
        xlExcel2 = 16,
        xlExcel2FarEast = 27,
        xlExcel3 = 29,
        xlExcel4 = 33,
        xlExcel4Workbook = 35,
        xlExcel5 = 39,
        xlExcel7 = 39,
        xlExcel8 = 56,
        xlExcel9795 = 43,
        xlHtml = 44,
        xlIntlAddIn = 26,
        xlIntlMacro = 25,
        xlOpenXMLAddIn = 55,
        xlOpenXMLTemplate = 54,
        xlOpenXMLTemplateMacroEnabled = 53,
        xlOpenXMLWorkbook = 51,
        xlOpenXMLWorkbookMacroEnabled = 52,
        xlSYLK = 2,
        xlTemplate = 17,
        xlTextMac = 19,
        xlTextMSDOS = 21,
        xlTextPrinter = 36,
        xlTextWindows = 20,
        xlUnicodeText = 42,
        xlWebArchive = 45,
        xlWorkbookDefault = 51,
        xlWorkbookNormal = -4143,
        xlWQ1 = 34,
        xlXMLSpreadsheet = 46,
    }

    public enum XlInsertFormatOrigin
    {
        xlFormatFromLeftOrAbove = 0,
        xlFormatFromRightOrBelow = 1,
    }

    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121,
        xlShiftToRight = -4161,
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone = -4142,
        xlPasteSpecialOperationAdd = 2,
        xlPasteSpecialOperationSubtract = 3,
        xlPasteSpecialOperationMultiply = 4,
        xlPasteSpecialOperationDivide = 5,
    }

    public enum XlPasteType
    {
        xlPasteAll = -4104,
        xlPasteValues = -4163,
        xlPasteFormats = -4122,
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150,
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3,
    }

    public enum XlSheetType
    {
        xlWorksheet = -4167,
        xlChart = -4109,
    }

    public enum XlSheetVisibility
    {
        xlSheetHidden = 0,
        xlSheetVisible = -1,
        xlSheetVeryHidden = 2,
    }

    public enum XlSortDataOption
    {
        xlSortNormal = 0,
        xlSortTextAsNumbers = 1,
    }

    public enum XlSortMethod
    {
        xlPinYin = 1,
        xlStroke = 2,
    }

    public enum XlSortOrder
    {
        xlAscending = 1,
        xlDescending = 2,
    }

    public enum XlSortOrientation
    {
        xlSortColumns = 1,
        xlSortRows = 2,
    }

    public enum XlSpecialCellsValue
    {
        xlNumbers = 1,
        xlTextValues = 2,
        xlLogical = 4,
        xlErrors = 16,
    }

    public enum XlYesNoGuess
    {
        xlGuess = 0,
        xlYes = 1,
        xlNo = 2,
    }

}
