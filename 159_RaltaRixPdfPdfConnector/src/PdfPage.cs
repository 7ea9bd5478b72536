using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;

using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// One parsed page of the PDF: its text as lines, segments and words, its form fields, annotations, images and
    /// drawn tables, in page units (points, origin at the bottom left).
    /// </summary>
    public class PdfPage
    {
        internal PdfPage(PdfConnector connector, int pageNumber, double width, double height)
        {
            Parent = connector;
            PageNumber = pageNumber;
            InternalWidth = width;
            InternalHeight = height;
            Text = string.Empty;
            PdfLines = new PdfLine[0];
            PdfSegments = new PdfSegment[0];
            PdfWords = new PdfWord[0];
            PdfFormFields = new List<FormField>();
            Annotations = new List<PdfAnnotation>();
            Images = new List<Image>();
            DrawnTables = new List<DrawnTable>();
        }

        /// <summary>The connector that parsed the page.</summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public PdfConnector Parent { get; }

        [Description("Page number (the first page is one).")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        [Description("All the text of the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text { get; internal set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public double InternalWidth { get; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public double InternalHeight { get; }

        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public PdfLine[] PdfLines { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public PdfSegment[] PdfSegments { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public PdfWord[] PdfWords { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public List<FormField> PdfFormFields { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public List<PdfAnnotation> Annotations { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public List<Image> Images { get; }

        internal List<DrawnTable> DrawnTables { get; }

        [Description("Number of lines on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int LineCount => PdfLines.Length;

        [Description("Number of segments on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int SegmentCount => PdfSegments.Length;

        [Description("Number of words on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int WordCount => PdfWords.Length;

        [Description("Number of images on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int ImageCount => Images.Count;

        [Description("Number of annotations on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int AnnotationCount => Annotations.Count;

        [Description("Number of tables on the page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int TableCount => DrawnTables.Count;

        /// <summary>The table with this number (the first is one), its cells filled.</summary>
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public DataTable GetTable(int tableNumber)
        {
            return Parent.DrawnTableToDataTable(DrawnTables[tableNumber - 1], PdfConnector.TableFill.Filled);
        }

        /// <summary>The bounds of the table with this number (the first is one).</summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Position GetTableBounds(int tableNumber)
        {
            return DrawnTables[tableNumber - 1].Bounds;
        }

        /// <summary>The first segment of the page that holds the text.</summary>
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public bool FindSegment(string searchFor, out PdfSegment segment)
        {
            segment = null;
            if (string.IsNullOrEmpty(searchFor))
                return false;
            foreach (PdfSegment candidate in PdfSegments)
            {
                if (Parent.FindString(candidate.Text, searchFor) >= 0)
                {
                    segment = candidate;
                    return true;
                }
            }
            return false;
        }

        public override string ToString() => "Page " + PageNumber;
    }
}
