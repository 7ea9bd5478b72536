/*
 * Declares the value kinds and the key names for a landmark row's fields: its label, original and
 * modified values, landmark and search rectangles, and alignment.
 */
namespace RaltaRix.Pdf.PdfConnector
{
    public enum ValueType { Text, OpticalMark } 

    public enum DataRowKeys
    {
        LandmarkLabel,
        OriginalValue,
        ModifiedValue,
        LandmarkPageNumber,
        LandmarkRectLeft,
        LandmarkRectRight,
        LandmarkRectTop,
        LandmarkRectBottom,
        ValueRectSearchX,
        ValueRectSearchWidth,
        ValueRectSearchY,
        ValueRectSearchHeight,
        ValueAlignment,
        IsValueModified,
        
    }
}
