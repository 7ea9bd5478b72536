/*
 * Generic WinHllapi host kinds; the product-specific enums reuse these names, some of them as
 * subsets.
 */
namespace RaltaRix.Adapters.Text.WinHllapi
{
   public enum WinHllapiHostType
   {
      TN3270m2, 
      TN3270m3,
      TN3270m4,
      TN3270m5,
      TN5250m2,
      TN5250m5,
      Custom,
      UNIX
   }
}
