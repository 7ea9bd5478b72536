/*
 * Drift COM sessions offer four TN3270 variants and UNIX.
 */
namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion
   public enum DriftCOMHostType
   {
      TN3270m2, 
      TN3270m3,
      TN3270m4,
      TN3270m5,
      UNIX
   }
}
