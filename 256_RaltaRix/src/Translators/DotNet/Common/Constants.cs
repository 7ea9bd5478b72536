/*
 * Holds the target framework moniker that GetFileLocation passes to the broker's
 * GetFileLocationTFM.
 */
namespace Translators.DotNet.Common
{
    internal class Constants
    {
        /// <summary>
        /// Target framework moniker for .NET 8 on Windows, used when calling Interop.GetFileLocation.
        /// </summary>
        public const string TFM_NETFRAMEWORK = "net8.0-windows";
    }
}
