namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Marks a component as a PDF connector: the PDF control's connector selector offers only the components
    /// implementing it.
    /// </summary>
    public interface IPdfConnector
    {
    }
}
