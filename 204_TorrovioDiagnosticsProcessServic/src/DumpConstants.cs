/*
 * Holds the string names of the process service's dump settings in two spellings. One spelling is
 * the key under which a setting is stored and configured; the other is the short command-line
 * flag. It also holds a group of osDump.bat flags that are recognised but unsupported. The arrays
 * at the end group these keys by the kind of value each one carries. Each name is const, so its
 * text is copied into every assembly that uses it at compile time, and renaming one means those
 * callers must be rebuilt too.
 */
using System.Collections.Generic;

namespace Torrovio.Diagnostics.ProcessService;

/// <summary>
/// ProcessService Dump Options constants and translation keys to their Command Line and other process service keys.
/// </summary>
public static class DumpConstants
{
    #region Process Service On Disk Settings Keys

    /// <summary>
    /// Setting name for the dump mode. It is the only entry of ModeKeys; the older Mode key is kept
    /// apart in LegacyModeKeys.
    /// </summary>
    public const string DUMP_MODE_KEY = "DumpMode";

    /// <summary>
    /// Listed in both AllKeys and DirKeys, so it belongs to the directory-valued group.
    /// </summary>
    public const string OUTPUT_DIR_KEY = "OutputDirectory";

    /// <summary>
    /// Like OUTPUT_DIR_KEY, this key and the updater and RPA log directory keys below are members
    /// of both AllKeys and DirKeys.
    /// </summary>
    public const string ROBOTICS_DIR_KEY = "RoboticsLogDirectory";

    public const string UPDATER_SERVICE_DIR_KEY = "UpdaterServiceLogDirectory";

    public const string RPA_SERVICE_DIR_KEY = "RPAServiceLogDirectory";

    /// <summary>
    /// Member of AllKeys and BoolKeys. The constant DEFAULT_CAPTURE_SCREENSHOT further down is
    /// true.
    /// </summary>
    public const string CAPTURE_SCREENSHOT_KEY = "CaptureScreenshot";

    /// <summary>
    /// ProcessService key to specify process id to capture memory dump.
    /// </summary>
    public const string PROCESS_ID_KEY = "ProcessId";

    /// <summary>
    /// CaptureRuntime and CaptureStudio are on-disk boolean settings. They appear in BoolKeys next
    /// to the command-line flags Dumprt and Dumpst.
    /// </summary>
    public const string CAPTURE_RUNTIME_KEY = "CaptureRuntime";

    public const string CAPTURE_STUDIO_KEY = "CaptureStudio";

    /// <summary>
    /// ProcessService key to specify comma separated process names to capture memory dump.
    /// </summary>
    public const string DUMP_PROCESS_LIST_KEY = "DumpProcessList";

    /// <summary>
    /// Listed in both AllKeys and BoolKeys, so PauseOnExit carries a true/false value.
    /// </summary>
    public const string PAUSE_ON_EXIT_KEY = "PauseOnExit";

    /// <summary>
    /// Boolean setting, and a member of both AllKeys and BoolKeys.
    /// </summary>
    public const string DUMP_INJECTED_KEY = "DumpInjected";

    /// <summary>
    /// ProcessService key to specify utility type.
    /// </summary>
    public const string PROCESS_UTILITY_NAME_KEY = "utilityName";

    public const string MODE_KEY = "Mode"; //deprecated. Replaced by DumpMode


    /// <summary>
    /// ProcessService Command Line Argument for the process to dump. Using key 'PID' since its the same as used in Torrovio SupportDiagnosticUtils.exe.
    /// </summary>
    public const string PID_KEY = "PID";

    /// <summary>
    /// Command Line Argument for dumping the Torrovio Tomcat instance. Using this key since its the same as used in Torrovio SupportDiagnosticUtils.exe.
    /// </summary>
    public const string DUMP_RT_KEY = "Dumprt";

    /// <summary>
    /// Command Line Argument for dumping the Torrovio Studio instance. Using key 'Dumpst' since its the same as used in Torrovio SupportDiagnosticUtils.exe.
    /// </summary>
    public const string DUMP_ST_KEY = "Dumpst";

    /// <summary>
    /// Command Line Argument for dumping the Torrovio specified processes. Using key 'Dumpproc' since its the same as used in Torrovio SupportDiagnosticUtils.exe.
    /// </summary>
    public const string DUMP_PROC_KEY = "Dumpproc";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: jmap.
    /// </summary>
    public const string UNSUPPORTED_JMAP_KEY = "jmap";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: javaconsolepath.
    /// </summary>
    public const string UNSUPPORTED_JAVA_CONSOLE_PATH_KEY = "javaconsolepath";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: osdir.
    /// </summary>
    public const string UNSUPPORTED_OS_DIR_KEY = "osdir";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: stdir.
    /// </summary>
    public const string UNSUPPORTED_ST_DIR_KEY = "stdir";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: email.
    /// </summary>
    public const string UNSUPPORTED_EMAIL_KEY = "email";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: maxwait.
    /// </summary>
    public const string UNSUPPORTED_MAX_WAIT_KEY = "maxwait";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: onlydump.
    /// </summary>
    public const string UNSUPPORTED_ONLY_DUMP_KEY = "onlydump";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: includedir.
    /// </summary>
    public const string UNSUPPORTED_INCLUDE_DIR_KEY = "includedir";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: includedirfilepattern.
    /// </summary>
    public const string UNSUPPORTED_INCLUDE_DIR_FILE_PATTERN_KEY = "includedirfilepattern";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: msg.
    /// </summary>
    public const string UNSUPPORTED_MESSAGE_KEY = "msg";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: nogui.
    /// </summary>
    public const string UNSUPPORTED_NO_GUI_KEY = "nogui";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: singleprocess.
    /// </summary>
    public const string UNSUPPORTED_SINGLE_PROCESS_KEY = "singleprocess";

    /// <summary>
    /// Command Line Argument for dumping Torrovio osDump.bat unsupported flag: includetempdir.
    /// </summary>
    public const string UNSUPPORTED_INCLUDE_TEMP_DIR_KEY = "includetempdir";

    /// <summary>
    /// This section name and the key name below are plain strings here. No key array includes them,
    /// so none of the typed groupings contain them.
    /// </summary>
    public const string INI_EXCEPTION_HANDLER_SECTION = "ExceptionHandling";

    public const string INI_FOLDER_KEY = "DumpFolder";

    /// <summary>
    /// Relative folder name. ProcessService.GenerateTempDirName passes it to
    /// Environment.ExpandEnvironmentVariables when it builds a diagnostics folder path.
    /// </summary>
    public const string OUTPUT_DIR = "TorrovioApplicationData";

    /// <summary>
    /// Verbatim literals keep the backslash as a path separator rather than an escape, so each of
    /// these two values is a relative path of two folder segments.
    /// </summary>
    public const string UPDATER_LOG_DIR = @"TorrovioCommonApplicationData\Updater";

    public const string RPA_SERVICE_LOG_DIR = @"TorrovioCommonApplicationData\RPAService";

    public const bool DEFAULT_CAPTURE_SCREENSHOT = true;

    private const string TRACE_FILE_NAME = @"DalreraTrace.etl";
    #endregion Process Service On Disk Settings Keys

    /// <summary>
    /// Lists the twelve on-disk setting keys. The deprecated Mode key, the utility name key and all
    /// command-line flags are left out.
    /// </summary>
    public static List<string> AllKeys = new() { DUMP_MODE_KEY, OUTPUT_DIR_KEY, ROBOTICS_DIR_KEY, UPDATER_SERVICE_DIR_KEY, RPA_SERVICE_DIR_KEY, CAPTURE_SCREENSHOT_KEY, PROCESS_ID_KEY, CAPTURE_RUNTIME_KEY, CAPTURE_STUDIO_KEY, DUMP_PROCESS_LIST_KEY, PAUSE_ON_EXIT_KEY, DUMP_INJECTED_KEY };

    /// <summary>
    /// The type groups mix both spellings. BoolKeys adds Dumprt and Dumpst, IntKeys adds PID, and
    /// IntSequenceKeys adds Dumpproc beside the on-disk keys, so the setting names and the flags
    /// fall into the same type groups.
    /// </summary>
    public static string[] BoolKeys = new[] { CAPTURE_SCREENSHOT_KEY, CAPTURE_RUNTIME_KEY, CAPTURE_STUDIO_KEY, DUMP_INJECTED_KEY, PAUSE_ON_EXIT_KEY, DUMP_RT_KEY, DUMP_ST_KEY };
    public static string[] IntKeys = new[] { PROCESS_ID_KEY, PID_KEY };
    public static string[] IntSequenceKeys = new[] { DUMP_PROCESS_LIST_KEY, DUMP_PROC_KEY };
    /// <summary>
    /// DirSequenceKeys and StringKeys are empty collection expressions, so no key belongs to either
    /// group.
    /// </summary>
    public static string[] DirSequenceKeys = [];
    public static string[] DirKeys = new[] { OUTPUT_DIR_KEY, ROBOTICS_DIR_KEY, UPDATER_SERVICE_DIR_KEY, RPA_SERVICE_DIR_KEY };
    public static string[] StringKeys = [];

    /// <summary>
    /// ProcessService keys for dump mode.
    /// </summary>
    public static string[] ModeKeys = new[] { DUMP_MODE_KEY };
    /// <summary>
    /// Holds only the deprecated Mode key, kept separate from ModeKeys so the two dump mode
    /// spellings sit in different arrays.
    /// </summary>
    public static string[] LegacyModeKeys = new[] { MODE_KEY };

    /// <summary>
    /// Keys for Torrovio osDump.bat dump options.
    /// </summary>
    public static string[] OsDumpKeys = new[] { UNSUPPORTED_JMAP_KEY, UNSUPPORTED_JAVA_CONSOLE_PATH_KEY, UNSUPPORTED_OS_DIR_KEY, UNSUPPORTED_ST_DIR_KEY, UNSUPPORTED_EMAIL_KEY, UNSUPPORTED_MAX_WAIT_KEY, UNSUPPORTED_ONLY_DUMP_KEY, UNSUPPORTED_INCLUDE_DIR_KEY, UNSUPPORTED_INCLUDE_DIR_FILE_PATTERN_KEY, UNSUPPORTED_MESSAGE_KEY, UNSUPPORTED_NO_GUI_KEY, UNSUPPORTED_SINGLE_PROCESS_KEY, UNSUPPORTED_INCLUDE_TEMP_DIR_KEY };
}
