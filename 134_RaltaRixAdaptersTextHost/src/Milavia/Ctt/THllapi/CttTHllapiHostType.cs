/*
 * Ctt THllapi host choices: the Tandem6530 member, or Other for any other host.
 */
namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion

   public enum CttTHllapiHostType
   {
      Tandem6530,
      Other
   }
}
