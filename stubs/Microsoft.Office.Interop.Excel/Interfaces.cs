// Stands in for Microsoft.Office.Interop.Excel.dll: the COM interop interfaces of Microsoft Excel.
// Excel implements them through COM, which this machine does not have; here they are plain interfaces with
// the members the product calls.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Range ActiveCell { get; }
        object ActiveSheet { get; }
        Workbook ActiveWorkbook { get; }
        bool AskToUpdateLinks { get; set; }
        object Build { get; }
        Range Cells { get; }
        bool DisplayAlerts { get; set; }
        bool EnableEvents { get; set; }
        double Height { get; set; }
        int Hwnd { get; }
        double Left { get; set; }
        void Quit();
        RangeIndexer Range { get; }
        object Run(string p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16, object p17, object p18, object p19, object p20, object p21, object p22, object p23, object p24, object p25, object p26, object p27, object p28, object p29, object p30);
        bool ScreenUpdating { get; set; }
        double Top { get; set; }
        object Version { get; }
        bool Visible { get; set; }
        double Width { get; set; }
        Windows Windows { get; }
        Workbooks Workbooks { get; }
        Sheets Worksheets { get; }
    }

    public interface Application : _Application, AppEvents_Event
    {
        bool Interactive { get; set; }
    }

    public interface AppEvents_Event
    {
    }

    public interface Workbooks : IEnumerable
    {
        _Workbook Add(XlSheetType p0);
        int Count { get; }
        _Workbook Open(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14);
    }

    public interface _Workbook
    {
        void Activate();
        object ActiveSheet { get; }
        _Application Application { get; }
        void Close(object p0, object p1, object p2);
        string FullName { get; }
        string Name { get; }
        void Save();
        void SaveAs(object p0, XlFileFormat p1, object p2, object p3, object p4, object p5, XlSaveAsAccessMode p6, object p7, object p8, object p9, object p10, object p11);
        void SaveAs(string p0, XlFileFormat p1, object p2, object p3, object p4, object p5, XlSaveAsAccessMode p6, object p7, object p8, object p9, object p10, object p11);
        void SaveAs(string p0, object p1, object p2, object p3, object p4, object p5, XlSaveAsAccessMode p6, object p7, object p8, object p9, object p10, object p11);
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(_Worksheet p0, object p1, int p2, object p3);
        object Add(_Worksheet p0, object p1, object p2, object p3);
        object Add(object p0, _Worksheet p1, int p2, object p3);
        object Add(object p0, _Worksheet p1, object p2, object p3);
    }

    public interface _Worksheet
    {
        void Activate();
        Application Application { get; }
        Range Cells { get; }
        void Delete();
        string Name { get; set; }
        RangeIndexer Range { get; }
        Range Rows { get; }
        Range UsedRange { get; }
        XlSheetVisibility Visible { get; set; }
    }

    public interface Worksheet : _Worksheet
    {
        object ChartObjects(object p0);
        bool AutoFilterMode { get; set; }
    }

    public interface Range : IEnumerable
    {
        object Application { get; }
        void AutoFilter(int p0, string p1, XlAutoFilterOperator p2, object p3, bool p4);
        void ClearFormats();
        Range Columns { get; }
        double ColumnWidth { get; set; }
        void Copy(object p0);
        void Delete(XlDeleteShiftDirection p0);
        Range EntireColumn { get; }
        Font Font { get; }
        object FormulaLocal { get; }
        string get_Address(bool p0, bool p1, XlReferenceStyle p2, bool p3, object p4);
        object HasFormula { get; }
        void Insert(XlInsertShiftDirection p0, XlInsertFormatOrigin p1);
        Interior Interior { get; }
        void PasteSpecial(XlPasteType p0, XlPasteSpecialOperation p1, object p2, object p3);
        double RowHeight { get; set; }
        Range Rows { get; }
        void Sort(Range p0, XlSortOrder p1, Range p2, object p3, XlSortOrder p4, Range p5, XlSortOrder p6, XlYesNoGuess p7, object p8, bool p9, XlSortOrientation p10, XlSortMethod p11, XlSortDataOption p12, XlSortDataOption p13, XlSortDataOption p14);
        Range SpecialCells(XlCellType p0, XlSpecialCellsValue p1);
        object Text { get; }
        RangeValue Value { get; }
        object Value2 { get; }
        Worksheet Worksheet { get; }
        int Column { get; }
        int Row { get; }
        int Count { get; }
        bool Hidden { get; set; }
        object this[object rowIndex, object columnIndex] { get; set; }
    }

    public interface Window
    {
        object Caption { get; }
        bool Visible { get; set; }
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    /// <summary>The indexed property Range[Cell1, Cell2] (get_Range) of the application and of a worksheet.</summary>
    public interface RangeIndexer
    {
        Range this[object Cell1, object Cell2] { get; }
    }

    /// <summary>The indexed property Value[RangeValueDataType] (get_Value/set_Value) of a range.</summary>
    public interface RangeValue
    {
        object this[object RangeValueDataType] { get; set; }
    }

    public interface Font
    {
        object Name { get; set; }
        object Size { get; set; }
        object Bold { get; set; }
        object Color { get; set; }
    }

    public interface Interior
    {
        object Color { get; set; }
    }

    public interface ChartObject
    {
        void Copy();
    }

    public interface ChartObjects
    {
        object Item(object Index);
    }

}
