/*
 * Exposes the read-only text, page number and edge coordinates of an item on a page.
 */
namespace RaltaRix.Pdf.PdfConnector
{
    public interface IPdfItem
    {
        string Text { get; }
        int PageNumber { get; }
        float Left { get; }
        float Right { get; }
        float Top { get; }
        float Bottom { get; }
    }
}
