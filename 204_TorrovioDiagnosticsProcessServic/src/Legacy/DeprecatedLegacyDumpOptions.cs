/*
 * Declares old command-line options for the CommandLine parser so they are still recognized. All
 * of them are optional and hidden from the help output. Every value is taken as a raw string, and
 * nothing in this class reads or converts them.
 */
using CommandLine;

namespace Torrovio.Diagnostics.ProcessService.Legacy
{
    /// <summary>
    /// Arguments that are no longer used by Torrovio Diagnostics but remain for backwards compatibility
    /// </summary>
    public class DeprecatedLegacyDumpOptions
    {
        /// <summary>
        /// Because each option is string-typed, it expects a value after its name on the command
        /// line, even the ones that read like switches, such as nogui or onlydump.
        /// </summary>
        [Option("jmap", Required = false, Hidden = true)]
        public string Jmap { get; set; }

        [Option("javaconsolepath", Required = false, Hidden = true)]
        public string JavaConsolePath { get; set; }

        [Option("osdir", Required = false, Hidden = true)]
        public string OsDir { get; set; }

        [Option("stdir", Required = false, Hidden = true)]
        public string StDir { get; set; }

        [Option("email", Required = false, Hidden = true)]
        public string Email { get; set; }

        [Option("maxwait", Required = false, Hidden = true)]
        public string MaxWait { get; set; }

        [Option("onlydump", Required = false, Hidden = true)]
        public string OnlyDump { get; set; }

        [Option("msg", Required = false, Hidden = true)]
        public string Message { get; set; }

        [Option("nogui", Required = false, Hidden = true)]
        public string NoGUI { get; set; }

        [Option("singleprocess", Required = false, Hidden = true)]
        public string SingleProcess { get; set; }

        [Option("includedir", Required = false, Hidden = true)]
        public string IncludeDir { get; set; }

        [Option("includedirfilepattern", Required = false, Hidden = true)]
        public string IncludeDirFilePattern { get; set; }

        [Option("includetempdir", Required = false, Hidden = true)]
        public string IncludeTempDir { get; set; }
    }
}
