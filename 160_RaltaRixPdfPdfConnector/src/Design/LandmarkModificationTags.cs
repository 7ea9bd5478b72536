/*
 * Declares one plain enumeration; its first member, Fixed, is zero and so the default.
 */
using RaltaRix;
using RaltaRix.Pdf;
using RaltaRix.Pdf.PdfConnector.Design;

namespace RaltaRix.Pdf.PdfConnector.Design
{
   public enum LandmarkModificationTags
   {
      Fixed,
      BeforeWS,
      AfterWS,
      BetweenLinesWS,
   }
}
