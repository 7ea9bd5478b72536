/*
 * The wIntegrate COM adapter supports only the UNIX host kind.
 */
namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion
   public enum wIntegrateCOMHostType
   {
      UNIX
   }
}
