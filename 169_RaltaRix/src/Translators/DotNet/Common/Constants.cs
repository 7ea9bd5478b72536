/*
 * Holds the framework target that Interop.GetFileLocation passes with each lookup.
 */
namespace Translators.DotNet.Common
{
    class Constants
    {
        public const string TFM_NETFRAMEWORK = "net8.0-windows";
    }
}
