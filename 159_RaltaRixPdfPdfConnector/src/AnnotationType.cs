/*
 * Enumerates annotation kinds, with Unknown first as the zero default.
 */
using PdfSharp.Pdf.Annotations;

namespace RaltaRix.Pdf.PdfConnector
{
    public enum AnnotationType { Unknown, Text, Highlight, Link };
}
