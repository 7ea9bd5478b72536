/*
 * Defines the fixed-layout request record sent to the native adapter side: which request type,
 * which item, and a file path.
 */
using System.Runtime.InteropServices;
namespace Torrovio.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct AdapterRequestMessage
    {
        [MarshalAs(UnmanagedType.U4)]
        public RequestType Request;

        [MarshalAs(UnmanagedType.U4)]
        public ItemName Item;

        /// <summary>
        /// Marshalled inline as a fixed 512-character Unicode buffer, so longer paths are
        /// truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string FilePath;

        // Create a string info about the message for debugging
        public override string ToString() => $"AdapterRequestMessage: RequestType: {Request}, ItemName: {Item}, FilePath: {FilePath}";

        /// <summary>
        /// Both enums number their values from zero in declaration order and send them as 32-bit
        /// unsigned values, so reordering members changes what the native side receives.
        /// </summary>
        public enum RequestType
        {
            AdapterProperty,
            AdapterPackageTextData,
            AdapterPackageManifestData,
            AdapterPackageBinaryData
        }

        public enum ItemName
        {
            WPFIdleTimeout,
            IeRematchEvents,
            JavaInvokeTimeout,
            AdvancedConfiguration,
            ExpressNativeTypes,
            XRayConfiguration,
            XRayPackgeInformation
        }
    }
}
