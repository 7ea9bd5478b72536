/*
 * Describes an Office installation through one contract, and defines the enums used to pick a save
 * format, filter items by read state, decide whether to save, reuse or start an Office instance,
 * and create or open a file. Any implementer must supply a default format for both Word and Excel.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System;
using System.ComponentModel;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;

namespace RaltaRix.Office;

public interface IOfficeInfo
{
    string OfficeName { get; }
    string OfficeSupportedShortName { get; }
    /// <summary>
    /// This is an array, so an implementer can report several versions; nothing here fixes their
    /// order or forbids an empty array.
    /// </summary>
    Version[] OfficeSupportedVersions { get; }
    WdSaveFormat WordDefaultFormat { get; }
    XlFileFormat ExcelDefaultFormat { get; }
}

/// <summary>
/// Members take implicit values from 0 upward in declaration order, so WorkbookXlsx is 0 and
/// InternationalMacro is 36. Inserting or reordering members changes every later number. The
/// Description text is display wording only and holds no format code.
/// </summary>
public enum SaveAsType : int
{
    [Description("Workbook default (*.xlsx)")] WorkbookXlsx,
    [Description("Workbook normal (*.xls)")] WorkbookXls,
    [Description("Excel version 2.0 (1987) (*.xls)")] Excel2,
    [Description("Excel version 2.0 far east (1987) (*.xls)")] Excel2FarEast,
    [Description("Excel version 3.0 (1990) (*.xls)")] Excel3,
    [Description("Excel version 4.0 (1992) (*.xls)")] Excel4,
    [Description("Excel version 4.0. Workbook format (1992) (*.xlw)")] Excel4Workbook,
    [Description("Excel version 5.0 (1994) (*.xls)")] Excel5,
    [Description("Excel 95 (version 7.0) (*.xls)")] Excel7,
    [Description("Excel 97-2003 Workbook (*.xls)")] Excel8,
    [Description("Excel version 95 and 97 (*.xls)")] Excel9795,
    [Description("Excel Binary Workbook (*.xlsb)")] ExcelBinary,
    [Description("Microsoft Excel 97-2003 Add-Inter (*.xla)")] ExcelAddIn,
    [Description("Excel Template format (*.xlt)")] ExcelTemplate,
    [Description("CSV (*.csv)")] Csv,
    [Description("Macintosh CSV (*.csv)")] CsvMac,
    [Description("MSDOS CSV (*.csv)")] CsvMsdos,
    [Description("Windows CSV (*.csv)")] CsvWindows,
    [Description("Current Platform Text (*.txt)")] CurrentPlatformText,
    [Description("Macintosh Text (*.txt)")] TextMac,
    [Description("MSDOS Text (*.txt)")] TextMsdos,
    [Description("Windows Text (*.txt)")] TextWindows,
    [Description("Unicode Text (No file extension; *.txt)")] UnicodeText,
    [Description("Printer Text (*.prn)")] TextPrinter,
    [Description("Data Interchange format (*.dif)")] DataInterchangeFormat,
    [Description("HTML format (*.htm; *.html)")] Html,
    [Description("Web Archive (*.mht; *.mhtml)")] WebArchive,
    [Description("XML Spreadsheet (*.xml)")] XmlSpreadsheet,
    [Description("Open XML Add-In (*.xlam)")] OpenXmlAddIn,
    [Description("Open XML Template (*.xltx)")] OpenXmlTemplate,
    [Description("Open XML Template Macro Enabled (*.xltm)")] OpenXmlTemplateMacroEnabled,
    [Description("Open XML Workbook (*.xlsx)")] OpenXmlWorkbook,
    [Description("Open XML Workbook Macro Enabled (*.xlsm)")] OpenXmlWorkbookMacroEnabled,
    [Description("Symbolic Link format (*.slk)")] SymbolicLink,
    [Description("Microsoft Works 2.0 far east format (*.wks)")] Works2FarEast,
    [Description("International Add-In (No file extension)")] InternationalAddIn,
    [Description("International Macro (No file extension)")] InternationalMacro
}

/// <summary>
/// The implicit values are All 0, Read 1 and Unread 2.
/// </summary>
public enum ReadType : int { All, Read, Unread }
public enum OfficeSaveMode { Save, DoNotSave }
/// <summary>
/// New is 0, so it is this enum's default value.
/// </summary>
public enum OfficeInstanceBehavior { New, Reuse }
public enum OfficeFileMode { Create, Open }
