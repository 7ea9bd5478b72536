/*
 * Target framework moniker that LoadTranslator passes when it resolves translator DLL locations.
 */
namespace Translators.DotNet.Common
{
  //  This class provides constant values used by the broker.
  class Constants
  {
    public const string TFM_NETFRAMEWORK = "net35";
    public Constants()
    {
    }
  }
}
