/*
 * Declares two plain enumerations whose members take implicit values from zero, so each first
 * member is the default.
 */
using RaltaRix;

namespace RaltaRix.Pdf.PdfConnector.Design
{
   public enum FormResult
   {
      None, Cancel, Back, Ok
   }

   public enum TextInputType
   {
      Default,
      PositiveIntOnly,
      IntOnly,
      PositiveNumberOnly,
      NumberOnly,
      IntListOnly
   }
}
