/*
 * BOSaNova EHllapi sessions support only the two TN5250 variants.
 */
namespace RaltaRix.Adapters.Text.Host.BOS.BOSaNova.EHllapi
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion

   public enum BOSaNovaEHllapiHostType
   {
      TN5250m2,
      TN5250m5
   }
}
