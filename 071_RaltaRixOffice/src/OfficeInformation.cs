using System;
using Microsoft.Office.Interop.Word;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;

namespace RaltaRix.Office;

/// <summary>
/// The Microsoft Office versions the Office components work with, and the file formats they save in by default.
/// A version is the number of the registry key Office installs under SOFTWARE\Microsoft\Office.
/// </summary>
public class OfficeInformation : IOfficeInfo
{
    public string OfficeName => "Microsoft Office";

    public string OfficeSupportedShortName => "2010, 2013, 2016 and later";

    public Version[] OfficeSupportedVersions => new[] { new Version(14, 0), new Version(15, 0), new Version(16, 0) };

    public WdSaveFormat WordDefaultFormat => WdSaveFormat.wdFormatDocumentDefault;

    public XlFileFormat ExcelDefaultFormat => XlFileFormat.xlOpenXMLWorkbook;
}
