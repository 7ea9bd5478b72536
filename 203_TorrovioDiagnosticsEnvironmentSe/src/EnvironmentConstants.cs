/*
 * Names the settings keys used for output configuration and groups them by kind: StringKeys holds
 * the plain-text keys, and DirKeys holds the folder key, which belongs to no other group.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Diagnostics.EnvironmentService
{
    [ExcludeFromCodeCoverage]
    public class EnvironmentConstants
    {
        public const string FORMAT_KEY = "format";
        public const string OUTPUT_KEY = "output";
        public const string OUTPUT_FOLDER_KEY = "outputFolder";
        public const string OUTPUT_FILE_KEY = "outputFile";

        public static string[] StringKeys = { FORMAT_KEY, OUTPUT_KEY, OUTPUT_FILE_KEY };

        public static string[] DirKeys = { OUTPUT_FOLDER_KEY };
    }
}
