/*
 * Holds the framework moniker that LoadTranslator passes when resolving translator assembly files.
 */
namespace Translators.DotNet.Common
{
    internal class Constants
    {
        #region string constants

        public const string TFM_NETFRAMEWORK = "net10.0-windows";

        #endregion string constants

    }
}
