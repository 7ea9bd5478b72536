/*
 * Workstation kinds for the IclHllapi adapter: the 7561 member or the VT320 member.
 */
namespace RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion

   public enum EmulatorType
   {
      WORKSTATION_7561,
      WORKSTATION_VT320
   }
}
