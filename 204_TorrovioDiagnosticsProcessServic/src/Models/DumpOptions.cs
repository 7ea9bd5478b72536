/*
 * Command-line option model that the CommandLine library parses for a diagnostics run: which
 * processes to dump, in which DumpMode, and which utility to show at startup. Legacy option names
 * are accepted through hidden properties that forward to the current ones, so both spellings land
 * in the same backing properties. The Usage examples supply the samples for the generated help
 * text.
 */
using CommandLine;
using CommandLine.Text;
using Torrovio.Diagnostics.ProcessService;
using Torrovio.Diagnostics.ProcessService.Legacy;
using System.Collections.Generic;

namespace Torrovio.Diagnostics.ProcessService.Models
{
    public enum UtilityName
    {
        /// <summary>
        /// As the first member, this is the value ProcessUtilityName holds when the utilityName
        /// option is absent.
        /// </summary>
        Undefined, // Default
        ReportProblem
    }

    public class DumpOptions
    {
        [Option("CaptureStudio", Required = false, HelpText = "Flag to determine if Torrovio Diagnostics will capture a dump for studio.")]
        public bool DumpStudio { get; set; }

        /// <summary>
        /// Default = true keeps runtime dumps on unless the option is explicitly set to false.
        /// </summary>
        [Option("CaptureRuntime", Default = true, HelpText = "Flag to determine if Torrovio Diagnostics will capture a dump for runtime.")]
        public bool DumpRuntime { get; set; }

        [Option("PauseOnExit", Required = false, HelpText = "Flag to determine if Torrovio Diagnostics will wait for user input before exiting in headless mode. The default is false.")]
        public bool PauseOnExit { get; set; }

        [Option("DumpInjected", Required = false, HelpText = "Flag to to determine to capture a dump for all processes injected by Torrovio.")]
        public bool DumpInjected { get; set; }

        [Option("DumpProcessList", HelpText = "A comma separated list of process names that Torrovio Diagnostics should capture dumps for.")]
        public string DumpProcessList { get; set; }

        /// <summary>
        /// Without this option the value stays at the enum's first member, DumpNow.
        /// </summary>
        [Option("DumpMode", HelpText = "Sort of dump to grab (Ex. DumpNow, DumpOnCrash). DumpNow is the default.")]
        public DumpMode DumpMode { get; set; }

        [Option("utilityName", HelpText = "Name of the utility to display on startup.")]
        public UtilityName ProcessUtilityName { get; set; }

        /// <summary>
        /// Zero when not supplied; the legacy PID option writes through to this same value.
        /// </summary>
        [Option("ProcessId", HelpText = "Process Id that Torrovio Diagnostics should capture dumps for.")]
        public int ProcessId { get; set; }

        //Legacy Arguments
        [Option("Mode", Required = false, Hidden = true)]
        public LegacyMode Mode
        {
            get
            {
                // The getter always reports Hang; this option's only effect is the DumpMode
                // assignment in the setter.
                return LegacyMode.Hang;

            }
            set
            {
                // Maps each legacy mode to its current equivalent; for example, Mode Crash sets
                // DumpMode to DumpOnCrash. A value outside the three members leaves DumpMode
                // unchanged.
                switch(value)
                {
                    case LegacyMode.Hang:
                        DumpMode = DumpMode.DumpNow;
                        break;
                    case LegacyMode.Crash:
                        DumpMode = DumpMode.DumpOnCrash;
                        break;
                    case LegacyMode.Log:
                        DumpMode = DumpMode.OnlyCaptureLogs;
                        break;
                }
            }
        }

        [Option("PID", Required = false, Hidden = true)]
        public int PID
        {
            get { return ProcessId; }
            set { ProcessId = value; }
        }

        [Option("Dumprt", Required = false, Hidden = true)]
        public bool DumpRt
        {
            get { return DumpRuntime; }
            set { DumpRuntime = value; }
        }

        [Option("Dumpst", Required = false, Hidden = true)]
        public bool DumpSt
        {
            get { return DumpStudio; }
            set { DumpStudio = value; }
        }

        [Option("Dumpproc", Required = false, Hidden = true)]
        public string DumpProc
        {
            get { return DumpProcessList; }
            // Legacy lists used semicolons, which are rewritten to commas; for example,
            // "notepad;chrome" becomes "notepad,chrome".
            set { DumpProcessList = value.Replace(';', ','); }
        }


        /// <summary>
        /// Each example builds a DumpOptions that the library renders as a sample command line in
        /// the help output.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples
        {
            get
            {
                yield return new Example("Example on how to use with a list of process name and dump runtime in DumpNow mode", new DumpOptions { DumpRuntime = true, DumpInjected = false, DumpProcessList = "notepad,chrome", DumpMode = DumpMode.DumpNow });

                yield return new Example("Example on how to use with a process id in DumpOnCrash mode", new DumpOptions { ProcessId = 1234, DumpMode = DumpMode.DumpOnCrash });

                yield return new Example("Example on how to run 'Report Problem'", new DumpOptions { ProcessUtilityName = UtilityName.ReportProblem });
            }
        }
    }
}
