/*
 * Lists where a value aligns against its landmark; each Description attribute carries the display
 * label for that option.
 */
using System.ComponentModel;

namespace RaltaRix.Pdf.PdfConnector
{
    public enum LandmarkValueAlignment
    {
        [Description("Start of landmark")]
        Left = 0,

        [Description("Center of landmark")]
        Center = 1,

        [Description("End of landmark")]
        Right = 2,
    }
}
