/*
 * Wraps an annotation read from a PDF page as an immutable item that carries its type, text, page,
 * bounding box and color, together with the PDFsharp annotation it came from. It also defines a
 * highlight annotation type for writing. That type marks itself as a printable yellow highlight
 * when constructed. SetQuadPoints then fills in the quadrilateral that tells a viewer which area
 * to shade.
 */
using System.ComponentModel;

using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf;

using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    public class PdfAnnotation : IPdfItem
    {
        /// <summary>
        /// Internal, so only code in this assembly creates these. Every value is stored exactly as
        /// given and no property has a setter, so an instance never changes afterwards.
        /// </summary>
        internal PdfAnnotation(PdfSharp.Pdf.Annotations.PdfAnnotation baseAnnotation, AnnotationType annotationType, string text, int pageNumber, float left, float right, float top, float bottom, System.Drawing.Color color)
        {
            BaseAnnotation = baseAnnotation;
            AnnotationType = annotationType;
            Text = text;
            PageNumber = pageNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Color = color;
        }

        /// <summary>
        /// Keeps the PDFsharp object itself, so entries that were not copied into the properties
        /// below can still be reached.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Cloned)]
        public PdfSharp.Pdf.Annotations.PdfAnnotation BaseAnnotation { get; }

        #region Public properties

        [Description("The type of this annotation.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public AnnotationType AnnotationType { get; }

        [Description("Text body of the annotation.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text { get; }

        [Description("Page where annimation is located.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        [Description("Left coordinate of annotation bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Left { get; }

        [Description("Right coordinate of annotation bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Right { get; }

        [Description("Top coordinate of annotation bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Top { get; }

        [Description("Bottom coordinate of annotation bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Bottom { get; }

        [Description("Color of annotation.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public System.Drawing.Color Color { get; }

        #endregion
    }

    public sealed class PdfHighlightAnnotation : PdfSharp.Pdf.Annotations.PdfAnnotation
    {
        public PdfHighlightAnnotation()
        { Initialize(); }

        public PdfHighlightAnnotation(PdfDocument document) : base(document)
        { Initialize(); }

        /// <summary>
        /// Both constructors call this. It sets the subtype to /Highlight and sets the flags entry
        /// to the Print flag alone, so the highlight appears when printed. It also defaults the
        /// color to yellow, which a caller may overwrite later.
        /// </summary>
        void Initialize()
        {
            Elements.SetName(PdfSharp.Pdf.Annotations.PdfAnnotation.Keys.Subtype, "/Highlight");
            Elements.SetInteger(PdfSharp.Pdf.Annotations.PdfAnnotation.Keys.F, (int)PdfAnnotationFlags.Print);
            Color = PdfSharp.Drawing.XColors.Yellow;
        }

        /// <summary>
        /// Writes the rectangle's four corners as one quadrilateral: first the two corners at Y2
        /// (X1 then X2), then the two at Y1. For X1=10, Y1=20, X2=110, Y2=40 the array is 10 40 110
        /// 40 10 20 110 20. Any earlier /QuadPoints entry is replaced.
        /// </summary>
        public void SetQuadPoints(PdfRectangle rect)
        {
            PdfArray array = new PdfArray();
            array.Elements.Add(new PdfReal(rect.X1));
            array.Elements.Add(new PdfReal(rect.Y2));
            array.Elements.Add(new PdfReal(rect.X2));
            array.Elements.Add(new PdfReal(rect.Y2));
            array.Elements.Add(new PdfReal(rect.X1));
            array.Elements.Add(new PdfReal(rect.Y1));
            array.Elements.Add(new PdfReal(rect.X2));
            array.Elements.Add(new PdfReal(rect.Y1));
            Elements["/QuadPoints"] = array;
        }
    }
}
