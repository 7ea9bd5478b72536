/*
 * Selects among four HLLAPI call conventions, labelled by their Description attributes as 16- or
 * 32-bit WinHllapi or EHllapi.
 */
namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
   #region Using Directives

   using System.ComponentModel;

   #endregion

   /// <summary>
   /// ApiTypeConverter is attached for designers, and the explicit values 0 to 3 stay fixed even if
   /// members are reordered.
   /// </summary>
   [TypeConverter(typeof(ApiTypeConverter))]
   public enum ApiType
   {
      [Description("16-bit WinHllapi")]
      StandardWinHllapi = 0,
      [Description("32-bit WinHllapi")]
      EnhancedWinHllapi = 1,
      [Description("16-bit EHllapi")]
      StandardEHllapi = 2,
      [Description("32-bit EHllapi")]
      EnhancedEHllapi = 3
   }
}
