/*
 * Defines the package downloader's command-line settings, which the CommandLine library fills from
 * the Option attribute on each property, mapping a short and long switch to a value. The
 * Usage-tagged Examples property gives a sample instance that the library turns into help text.
 */
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;

namespace Torrovio.PackageDownloader
{
    public sealed class PackageDownloaderOptions
    {
        /// <summary>
        /// None of the options is marked Required, so strings left off the command line stay null
        /// and switches stay false.
        /// </summary>
        [Option('f',"file", HelpText = "Output manifest file name.")]
        public string FileName { get; set; }
        [Option('d', "debugger", HelpText = "Displays attach to debugger message. Defaults to false.")]
        public bool AttachToDebugger { get; set; }
        [Option('t',"testDir", HelpText = "If specified, app will load manifest from packages in directory instead or Robot Manager.")]
        public string TestDirectory { get; set; }
        [Option('h', "hideMutex", HelpText = "Mutex to hide splash screen.")]
        public string HideSplashMutex { get; set; }
        [Option('s', "showMutex", HelpText = "Mutex to show splash screen.")]
        public string ShowSplashMutex { get; set; }
        [Option('r', "runtime", HelpText = "Indicates Runtime will be started after Package Downloader completes.")]
        public bool StartingRuntime { get; set; }
        [Option('w', "workgroup", HelpText = "RPA Robot workgroup.")]
        public string Workgroup { get; set; }
        [Option('o', "operatorId", HelpText = "RPA Robot Operator ID (Robot Name).")]
        public string OperatorId { get; set; }
        [Option('p', "package", HelpText = "Local package.")]
        public string Package { get; set; }


        /// <summary>
        /// The library reads this static property when it builds usage output.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples
        {
            get
            {
                var parserSettings = UnParserSettings.WithGroupSwitchesOnly();
                // With short names preferred, the sample prints AttachToDebugger as -d and
                // FileName as -f rather than the long names.
                parserSettings.PreferShortName = true;
                // Only three options are set here.
                yield return new Example("Example on how to use options",
                    parserSettings,
                    new PackageDownloaderOptions
                    {
                        FileName = "OutputManifestFileName",
                        AttachToDebugger = true,
                        TestDirectory = @"Path\To\Test\Directory"
                    });
            }
        }
    }
}
