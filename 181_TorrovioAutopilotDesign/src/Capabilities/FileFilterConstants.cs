/*
 * Filter strings for file-browse dialogs in the Windows "description|pattern" form, in pairs
 * separated by pipes; every filter ends with an "All files" option so any file can still be
 * chosen.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    internal static class FileFilterConstants
    {
        public const string DLL_FILE_FILTER = "DLL Files (*.dll)|*.dll|All files (*.*)|*.*";
        public const string EXE_FILE_FILTER = "Executable Files (*.exe)|*.exe|All files (*.*)|*.*";
        public const string EXCEL_FILE_FILTER = "Excel Files (*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt)|*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt|Csv File (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt|OpenDocument File (*.ods;*.ots)|*.ods;*.ots|All files (*.*)|*.*";
        public const string SHORTCUT_FILE_FILTER = "Shortcut Files (*.lnk)|*.lnk|All files (*.*)|*.*";
    }
}
