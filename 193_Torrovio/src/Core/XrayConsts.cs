/*
 * A folder name and file extensions, written without a leading dot. XRAY_DB_FILE_EXTENSION has two
 * parts, so Path.GetExtension on such a file returns only .gz.
 */
namespace Torrovio.Core
{
    public static class XrayConsts
    {
        public const string XRAY_FOLDER_NAME = @"_xray_";

        public const string XRAY_TAD_FILE_EXTENSION = @"xrayTad";
        public const string XRAY_CONFIG_FILE_EXTENSION = @"xrayConfig";
        public const string XRAY_DB_FILE_EXTENSION = @"xrayDb.gz";
        public const string XRAY_MASTER_FILE_EXTENSION = @"xray";
        public const string XRAY_MASTER_NAMES = @"XrayMasterNames";
        public const string XRAY_ADAPTER_CHECKSUM_FIELD = @"AdapterChecksums";
    }
}
