namespace Translators.DotNet.Common
{
    /// <summary>
    /// Contains the constants used throughout the .NET broker files.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// The TFM for the .NET 3.5 series of translators (which includes potential support for 2.0 translators as well)
        /// </summary>
        public const string TFM_NETFRAMEWORK = "net35";
    }
}
