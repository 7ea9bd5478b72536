/*
 * Checks configuration key/value pairs and converts them to typed results, logging a warning and
 * returning false when a value is rejected. Output type and format are parsed case-insensitively
 * into their enums, and other arguments are routed by key to a directory check or a string check.
 * Each method reports success through its bool return and hands back the converted value through
 * an out parameter, so callers should read that value only after a true result.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System;
using System.IO;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(IEnvironmentValidationService))]
    public class EnvironmentValidationService : ValidationServiceBase, IEnvironmentValidationService
    {
        /// <summary>
        /// The class name 
        /// </summary>
        public new const string CLASS_NAME = "EnvironmentValidationService";

        /// <summary>
        /// Constructor - injects dependencies
        /// </summary>
        public EnvironmentValidationService(IFileSystemService fileSystemService, IPathService pathService, IFileLoggerService fileLoggerService) : base(fileSystemService, pathService, fileLoggerService)
        {
        }

        /// <summary>
        /// Validates the output type is valid
        /// </summary>
        public bool ValidateOutputType(string key, string value, out OutputType validOutputType)
        {
            validOutputType = OutputType.File;

            // Parsing ignores case, so "file" and "FILE" both succeed; TryParse overwrites the
            // earlier assignment, so on failure the out parameter holds the enum's default value.
            if(!Enum.TryParse(value, true, out validOutputType))
            {
                mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(ValidateOutputType)}: {value} is not a valid value for key: {key}.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the output format is valid
        /// </summary>
        public bool ValidateOutputFormat(string key, string value, out OutputFormat validOutputFormat)
        {
            validOutputFormat = OutputFormat.TEXT;

            // This is the same case-insensitive parse as ValidateOutputType, and the key is used
            // only to name the setting in the warning.
            if(!Enum.TryParse(value, true, out validOutputFormat))
            {
                mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(ValidateOutputFormat)}: {value} is not a valid value for key: {key}.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the given argument is valid.
        /// </summary>
        public bool ValidateArg(string key, string value, out string validArg)
        {
            validArg = String.Empty;

            // Directory keys are checked before string keys, so a key listed in both arrays is
            // validated as a directory.
            if(Array.IndexOf(EnvironmentConstants.DirKeys, key) > -1)
            {
                string validDir;

                if(ValidateDirectory(key, value, out validDir))
                {
                    validArg = validDir;              
                    return true;
                }

                return false;
            }else if(Array.IndexOf(EnvironmentConstants.StringKeys, key) > -1)
            {
                string validString;

                if(ValidateString(key, value, out validString))
                {
                    validArg = validString;
                    return true;
                }

                return false;
                
            }
            else
            {
                // An unrecognised key throws instead of returning false, so callers must pass only
                // keys from DirKeys or StringKeys; on any false return validArg stays empty.
                throw new ApplicationException("Unexpected key '" + key + "'");
            }
        }
    }
}
