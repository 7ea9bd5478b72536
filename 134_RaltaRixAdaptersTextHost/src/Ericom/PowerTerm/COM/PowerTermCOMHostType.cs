/*
 * The PowerTerm COM adapter offers a single host kind, UNIX.
 */
namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion
   public enum PowerTermCOMHostType
   {
      UNIX
   }
}
