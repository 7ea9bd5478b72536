/*
 * Describes one optical mark region on a page together with the outcome of recognising it.
 */
namespace RaltaRix.OCR
{
    public class AbbyyOpticalMark
    {
        public int PageIndex { get; set; }

        /// <summary>
        /// The edges are stored with the page size they were measured against. Only PageIndex and
        /// Result can change after construction.
        /// </summary>
        public double ReferencePageWidth { get; }
        public double ReferencePageHeight { get; }

        public double Left { get; }
        public double Right { get; }
        public double Top { get; }
        public double Bottom { get; }

        public AbbyyOpticalMarkType MarkType { get; }
        public AbbyyOpticalMarkState Result { get; set; }

        /// <summary>
        /// The arguments come as left, top, right, bottom, which is not the order the properties
        /// are declared in.
        /// </summary>
        public AbbyyOpticalMark(int pageIndex, double pageWidth, double pageHeight, double left, double top, double right, double bottom, AbbyyOpticalMarkType markType)
        {
            PageIndex = pageIndex;
            ReferencePageWidth = pageWidth;
            ReferencePageHeight = pageHeight;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            MarkType = markType;
            // Every new mark starts as Unrecognized until a result is assigned.
            Result = AbbyyOpticalMarkState.Unrecognized;
        }
    }
}
