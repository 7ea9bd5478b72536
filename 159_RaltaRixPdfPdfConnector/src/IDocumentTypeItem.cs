/*
 * Describes a page-positioned item whose page number and display name can be reassigned, unlike
 * its edges.
 */
namespace RaltaRix.Pdf.PdfConnector
{
    public interface IDocumentTypeItem
    {
        int PageNumber { get; set; }
        float Left { get; }
        float Right { get; }
        float Top { get; }
        float Bottom { get; }

        string FriendlyName { get; set;}
    }
}
