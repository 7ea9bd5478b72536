/*
 * Checks dump-related key/value settings and hands back a value ready to use. ValidateArg looks up
 * which DumpConstants key list holds the key and sends the value to the matching check. The enum
 * checks are defined here. The bool, int, sequence, directory and string checks come from
 * ValidationServiceBase, which is built from the injected file system, path and logger services. A
 * bad value gives false and an empty result, while an unknown key throws.
 */
using System;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Legacy;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    [Service(typeof(IProcessValidationService))]
    public class ProcessValidationService : ValidationServiceBase, IProcessValidationService
    {
        private const string CLASS_NAME = nameof(ProcessValidationService);

        public ProcessValidationService(IFileSystemService fileSystemService, IPathService pathService, IFileLoggerService fileLoggerService)
            : base(fileSystemService, pathService, fileLoggerService) { }

        public bool ValidateDumpMode(string key, string value, out DumpMode validDumpMode)
        {
            const string FUNCTION_NAME = $"{CLASS_NAME}.{nameof(ValidateDumpMode)}";
            // Parsing ignores case, so "x" and "X" match the same member; on failure the out value
            // is the enum's default and a warning is logged under the Validation category.
            if (!Enum.TryParse(value, true, out validDumpMode))
            {
                mFileLoggerService.Warn($"{FUNCTION_NAME}: {value} is not a valid value for key: {key}.", LogCategories.Validation);
                return false;
            }

            return true;
        }

        public bool ValidateLegacyMode(string key, string value, out LegacyMode validLegacyMode)
        {
            const string FUNCTION_NAME = $"{CLASS_NAME}.{nameof(ValidateLegacyMode)}";
            // Same case-insensitive parse and warning as ValidateDumpMode, applied to LegacyMode.
            if (!Enum.TryParse(value, true, out validLegacyMode))
            {
                mFileLoggerService.Warn($"{FUNCTION_NAME}: {value} is not a valid value for key: {key}.", LogCategories.Validation);
                return false;
            }

            return true;
        }

        public bool ValidateArg(string key, string value, out string validArg)
        {
            // Set up front so the out value is assigned on every false path; callers get an empty
            // string, not null, when validation fails.
            validArg = string.Empty;

            // The lists are checked in this order and the first one holding the key wins, so a key
            // listed twice is only validated by the earlier check. Key matching uses the current
            // culture and ignores case.
            if (DumpConstants.BoolKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateBool(key, value))
                {
                    // Bool, int and int-sequence keys pass the original text through unchanged
                    // once it validates; the directory, string and enum branches instead return
                    // the value produced by their check.
                    validArg = value;
                    return true;
                }

                return false;
            }

            if (DumpConstants.IntKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateInt(key, value))
                {
                    validArg = value;
                    return true;
                }

                return false;
            }

            if (DumpConstants.IntSequenceKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateSequenceInt(key, value))
                {
                    validArg = value;
                    return true;
                }

                return false;
            }

            if (DumpConstants.DirSequenceKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateDirectoryList(key, value, out string validDirList))
                {
                    validArg = validDirList;
                    return true;
                }

                return false;
            }

            if (DumpConstants.DirKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateDirectory(key, value, out string validDir))
                {
                    validArg = validDir;
                    return true;
                }

                return false;
            }

            if (DumpConstants.StringKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateString(key, value, out string validString))
                {
                    validArg = validString;
                    return true;
                } 

                return false;
            }

            if (DumpConstants.ModeKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateDumpMode(key, value, out DumpMode dumpMode))
                {
                    // Returns the member name rather than the raw input, so a value typed in any
                    // casing comes back in the enum's declared casing.
                    validArg = dumpMode.ToString();
                    return true;
                }

                return false;
            }

            if (DumpConstants.LegacyModeKeys.Contains(key, StringComparer.CurrentCultureIgnoreCase))
            {
                if (ValidateLegacyMode(key, value, out LegacyMode validLegacyMode))
                {
                    validArg = validLegacyMode.ToString();
                    return true;
                }

                return false;
            }

            // An unlisted key is treated as a programming error rather than bad input, so callers
            // must only pass keys from the DumpConstants lists.
            throw new ApplicationException($"Unexpected key '{key}'");
        }
    }
}
