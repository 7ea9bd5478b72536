using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CommandLine;
using Torrovio.Diagnostics.Common.IPC;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Legacy;
using Torrovio.Diagnostics.ProcessService.Models;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The process services of the diagnostics (Torrovio.Diagnostics.ProcessService), in the container the diagnostics set up: their startup
    /// services, then what [Registration] and [Service] name for the process service. ProcessService and its tasks
    /// themselves do not load under Mono (their bases hold WPF's UserControl and DrawingImage), nor does the window
    /// service (it names WPF's Window); what they call does.
    /// The diagnostics' configuration is CommonConfig.xml (in the common application data folder), naming the folder
    /// of RobotDiagnostics.config; the test writes both and puts back the CommonConfig.xml it found.
    /// </summary>
    public class DiagnosticsProcessTests : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "DiagnosticsProcessTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mCommonConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml");
        private readonly string mSavedCommonConfig;
        private readonly string mConfig;
        private readonly DIContainer mContainer = new DIContainer();
        private readonly List<Process> mChildren = new List<Process>();

        public DiagnosticsProcessTests()
        {
            mSavedCommonConfig = File.Exists(mCommonConfig) ? File.ReadAllText(mCommonConfig) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(mCommonConfig));
            Directory.CreateDirectory(mTemp);
            new XElement("manifest", new XElement("ConfigurationLocation", mTemp)).Save(mCommonConfig);
            mConfig = Path.Combine(mTemp, "RobotDiagnostics.config");
            new XElement("configuration", new XElement("serviceSettings", new XElement("ProcessService",
                Setting("OutputDirectory", ""), Setting("DumpMode", ""), Setting("CaptureScreenshot", "false")))).Save(mConfig);

            new RegistrationService(mContainer).RegisterStartupServices(new string[0]);
            mContainer.AddSingleton<IApplicationProcessService, ApplicationProcessService>();
            mContainer.AddTransient<IIpcPipeServer, IpcPipeServer>();
            mContainer.AddSingleton<IProcessValidationService, ProcessValidationService>();
            mContainer.AddSingleton<IProcessServiceSettingsService, ProcessServiceSettingsService>();
            mContainer.AddSingleton<IDumpModeOptionsLoaderService, DumpModeOptionsLoaderService>();
            mContainer.AddTransient<ITorrovioDebuggerService, TorrovioDebuggerService>();
        }

        public void Dispose()
        {
            foreach (var child in mChildren)
            {
                if (!child.HasExited)
                    child.Kill();
                child.Dispose();
            }
            mContainer.Dispose();
            if (mSavedCommonConfig != null)
                File.WriteAllText(mCommonConfig, mSavedCommonConfig);
            else
                File.Delete(mCommonConfig);
            try { Directory.Delete(mTemp, true); } catch (IOException) { }
        }

        [Fact]
        public void DumpOfARunningChildFindsItsProcessAndBitnessAndStopsWhereTheNativeDebuggerIsMissing()
        {
            Process child = Start("sleep", "30");
            var process = new DumpTaskProcess { DumpMode = DumpMode.DumpNow, Id = child.Id, Name = child.ProcessName, DumpPaths = new List<string>() };

            // what each ProcessTask asks the container for; the native debugger of a 64-bit process is looked for
            // beside the library, then in the current folder, and is in neither
            var debugger = mContainer.GetInstance<ITorrovioDebuggerService>();
            var missing = Assert.Throws<FileNotFoundException>(() => debugger.StartDebugger(process, mTemp));

            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "Torrovio.Diagnostics.Debugger64.exe") + " not found", missing.Message);
            Assert.False(debugger.IsDebuggerRunning);
            Assert.Empty(process.DumpPaths);
        }

        [Fact]
        public void GoneProcessIsNotDebuggedAndLogCollectionStartsNoDebugger()
        {
            Process child = Start("true", "");
            child.WaitForExit();
            var debugger = mContainer.GetInstance<ITorrovioDebuggerService>();

            Assert.False(debugger.StartDebugger(new DumpTaskProcess { DumpMode = DumpMode.DumpOnCrash, Id = child.Id, Name = "true", DumpPaths = new List<string>() }, mTemp));
            var logsOnly = new DumpTaskProcess { DumpMode = DumpMode.OnlyCaptureLogs, Id = Process.GetCurrentProcess().Id, Name = "self", DumpPaths = new List<string>() };
            Assert.Equal("Cannot start TorrovioDebugger. Unrecognized mode OnlyCaptureLogs",
                Assert.Throws<ApplicationException>(() => debugger.StartDebugger(logsOnly, mTemp)).Message);
        }

        [Fact]
        public void CommandLineKeepsLegacyOsDumpFlagsApartAndItsOptionsGoIntoTheSettings()
        {
            var loader = mContainer.GetInstance<IDumpModeOptionsLoaderService>();

            // a value without its flag is dropped; --help ends the list
            loader.FilterLegacyArgs(new[] { "--Mode", "Crash", "--jmap", "x", "--PID", "42", "--email", "a@b", "--Dumpproc", "notepad;chrome", "stray" },
                out string[] legacy, out string[] options);
            Assert.Equal(new[] { "--jmap", "x", "--email", "a@b" }, legacy);
            Assert.Equal(new[] { "--Mode", "Crash", "--PID", "42", "--Dumpproc", "notepad;chrome" }, options);
            loader.FilterLegacyArgs(new[] { "--jmap", "x", "--help", "--email", "y" }, out string[] beforeHelp, out string[] help);
            Assert.Equal(new[] { "--jmap", "x" }, beforeHelp);
            Assert.Equal(new[] { "--help" }, help);

            // parsed as the headless mode parses them: the legacy names stand for today's options (the command line
            // service's window service names WPF's Window, which Mono lacks; parsing does not use it)
            Parser parser = new CommandLineService(null, mContainer.GetInstance<IFileLoggerService>()).UtilityCommandParserSettings();
            var deprecated = ((Parsed<DeprecatedLegacyDumpOptions>)parser.ParseArguments<DeprecatedLegacyDumpOptions>(legacy)).Value;
            Assert.Equal(new[] { "email", "jmap" }, loader.GetDeprecatedLegacyOptions(deprecated));
            loader.Load(((Parsed<DumpOptions>)parser.ParseArguments<DumpOptions>(options)).Value);

            DumpOptions loaded = loader.GetDumpOptions();
            Assert.Equal(new object[] { DumpMode.DumpOnCrash, 42, "notepad,chrome", true }, new object[] { loaded.DumpMode, loaded.ProcessId, loaded.DumpProcessList, loaded.DumpRuntime });
            var settings = mContainer.GetInstance<IProcessServiceSettingsService>().GetAppSettings();
            Assert.Subset(new HashSet<string>(settings), new HashSet<string> { "DumpMode = dumponcrash", "ProcessId = 42", "DumpProcessList = notepad,chrome", "CaptureStudio = false" });
        }

        [Fact]
        public void SettingsDefaultWhatTheConfigLeavesEmptyWriteItBackAndMakeTheDumpFolder()
        {
            var settings = mContainer.GetInstance<IProcessServiceSettingsService>();
            settings.AddSetting("CaptureScreenshot", "false");

            settings.EnsureRequiredDefaults();

            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalrera"), settings.OutputDirectory);
            Assert.Equal(DumpMode.DumpNow, settings.DumpMode);
            Assert.False(settings.CaptureScreenshot);
            Assert.Equal(new[] { "TorrovioApplicationData", "DumpNow", "false" }, ConfigValues());

            string output = Path.Combine(mTemp, "output");
            settings.OutputDirectory = output;
            settings.ApplyProcessServiceSettingsUpdate();
            Assert.Equal(new[] { output, "DumpNow", "false" }, ConfigValues());
            Assert.True(Directory.Exists(settings.DiagnosticsDumpLocation));
            Assert.Equal(Path.Combine(output, "Robot Diagnostics"), settings.DiagnosticsDumpLocation);
        }

        [Fact]
        public void ValidationGivesModesTheirOwnSpellingAndRefusesBadValuesAndThrowsOnUnknownKeys()
        {
            var validation = mContainer.GetInstance<IProcessValidationService>();

            Assert.True(validation.ValidateArg("dumpmode", "dumponcrash", out string mode));
            Assert.True(validation.ValidateArg("Mode", "log", out string legacyMode));
            Assert.True(validation.ValidateArg("RoboticsLogDirectory", mTemp, out string directory));
            Assert.Equal(new[] { "DumpOnCrash", "Log", mTemp }, new[] { mode, legacyMode, directory });

            Assert.False(validation.ValidateArg("CaptureStudio", "maybe", out string notBool));
            Assert.False(validation.ValidateArg("PID", "4x", out _));
            Assert.False(validation.ValidateArg("OutputDirectory", Path.Combine(mTemp, "missing"), out _));
            Assert.Equal("", notBool);
            Assert.Equal("Unexpected key 'Colour'", Assert.Throws<ApplicationException>(() => validation.ValidateArg("Colour", "red", out _)).Message);
        }

        private Process Start(string fileName, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            mChildren.Add(process);
            return process;
        }

        private string[] ConfigValues()
        {
            return XDocument.Load(mConfig).Descendants("setting").Select(s => (string)s.Attribute("value")).ToArray();
        }

        private static XElement Setting(string name, string value)
        {
            return new XElement("setting", new XAttribute("name", name), new XAttribute("value", value));
        }
    }
}
