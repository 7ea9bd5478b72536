/*
 * Holds fixed string values shared across the namespace: a file extension, a default context name,
 * a remote service prefix and an automation name.
 */
namespace Torrovio.Citrix
{
    public static class CitrixConsts
    {
        public static readonly string FILE_EXTENSION = ".pCitrix";
        public static readonly string DEFAULT_CONTEXT_NAME = "default-context";
        public static readonly string REMOTE_SERVICE_PREFIX = "[service]";
        public static readonly string ICA_DOWNLOAD_AUTOMATION_NAME = "DownloadICA";
    }
}
