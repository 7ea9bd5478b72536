/*
 * The HostExplorer COM adapter supports only the UNIX host kind.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion
   public enum HostExplorerCOMHostType
   {
      UNIX
   }
}
