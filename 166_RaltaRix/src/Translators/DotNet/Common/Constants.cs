/*
 * Holds the framework moniker that Interop.GetFileLocation passes with every lookup.
 */
namespace Translators.DotNet.Common
{
    /// <summary>
    /// Constants for the shims themselves
    /// </summary>
    internal class Constants
    {
        public const string TFM_NETFRAMEWORK = "net35";
    }
}
