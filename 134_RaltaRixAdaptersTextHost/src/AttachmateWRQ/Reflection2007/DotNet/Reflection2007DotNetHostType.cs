/*
 * Host session kinds for the Reflection2007 .NET adapter: the six TN3270 and TN5250 variants, plus
 * Custom and UNIX.
 */
namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{
   #region Using Directives

   using RaltaRix.Adapters.Text.WinHllapi;

   #endregion

   public enum Reflection2007DotNetHostType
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
