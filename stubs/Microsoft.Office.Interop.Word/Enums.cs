// Stands in for Microsoft.Office.Interop.Word.dll: the enumerations the product uses, with the values of the Word type library.
namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatTemplate = 1,
        wdFormatText = 2,
        wdFormatRTF = 6,
        wdFormatHTML = 8,
        wdFormatXMLDocument = 12,
        wdFormatDocumentDefault = 16,
        wdFormatPDF = 17,
        wdFormatXPS = 18,
    }

}
