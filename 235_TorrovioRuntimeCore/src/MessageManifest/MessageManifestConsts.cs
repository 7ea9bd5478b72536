/*
 * Holds the manifest file name used for both project and scoped lookups.
 */
namespace Torrovio.Runtime.Core.MessageManifest
{
    public static class MessageManifestConsts
    {
        public static readonly string DEPLOYMENT_FILE_NAME = "MessageManifest.json";
    }
}
