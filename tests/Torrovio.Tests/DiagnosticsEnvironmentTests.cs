using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Moq;
using Newtonsoft.Json.Linq;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.EnvironmentService.Models;
using Torrovio.Diagnostics.EnvironmentService.Services;
using Torrovio.Diagnostics.EnvironmentService.ViewModels;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The environment diagnostics (Torrovio.Diagnostics.EnvironmentService): the Image Analyzer's facts of this machine and of a runtime installation made
    /// here, the Assembly Analyzer's check of where injected processes load Torrovio modules from, and the settings the
    /// results are saved by.
    /// </summary>
    public class DiagnosticsEnvironmentTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "DiagnosticsEnvironmentTests-" + Guid.NewGuid().ToString("N"));
        private readonly IFileLoggerService mLogger = new Mock<IFileLoggerService>().Object;
        private readonly FileSystemService mFileSystem;
        private readonly PathService mPath;
        private readonly Mock<IEnvVarService> mEnvVars = new Mock<IEnvVarService>();

        public DiagnosticsEnvironmentTests()
        {
            Directory.CreateDirectory(mFolder);
            mFileSystem = new FileSystemService(mLogger);
            mPath = new PathService(mFileSystem, mLogger);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private string Make(string relativePath, string content = "x")
        {
            string path = Path.Combine(mFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private ImageAnalysisService ImageAnalysis(IEnvVarService envVars)
        {
            var cacheUtilities = new CacheUtilitiesService(envVars, mFileSystem, mPath, mLogger);
            return new ImageAnalysisService(cacheUtilities, envVars, mPath, mLogger, mFileSystem);
        }

        private (ImageAnalyzerViewModel, EnvironmentServiceSettings) ImageAnalyzer(IEnvVarService envVars, string outputFolder)
        {
            var config = new Mock<IConfigService>();
            config.Setup(c => c.ConfigurationLocation).Returns(outputFolder);
            var settings = new EnvironmentServiceSettings(mLogger, config.Object);
            var viewModel = new ImageAnalyzerViewModel(ImageAnalysis(envVars), new CacheFolderResultService(), settings, new InlineWpfService(), mLogger);
            return (viewModel, settings);
        }

        [Fact]
        public void ImageAnalyzer_ChecksTheRuntimeCacheFolders_ShowsTheirReport_AndSavesTheResults()
        {
            // A runtime installation: its executable, its manifest and three cache folders, the newest one executing
            string runtime = Path.Combine(mFolder, "Runtime3");
            Make("Runtime3/Torrovio.RobotRuntime.exe");
            Make("Runtime3/version.manifest", "<?xml version=\"1.0\"?>{\"Product\":\"Runtime3\",\"Version\":\"1.0.0.0\",\"Files\":[{\"FileName\":\"a.dll\",\"Version\":\"1.0.0.0\",\"AlwaysCopy\":true}]}");
            Make("Runtime3/cache/2.0.0.0/version.ready");
            Make("Runtime3/cache/2.0.0.0/a.dll");
            Make("Runtime3/cache/2.0.0.0/sub/b.dll");
            Make("Runtime3/cache/1.5.0.0/c.dll");
            Make("Runtime3/cache/old-build/d.txt");
            mEnvVars.Setup(e => e.GetRuntimeInstallFolder()).Returns(runtime);
            string output = Directory.CreateDirectory(Path.Combine(mFolder, "out")).FullName;
            var (viewModel, settings) = ImageAnalyzer(mEnvVars.Object, output);
            settings.AddSetting(EnvironmentConstants.FORMAT_KEY, "text");
            settings.AddSetting(EnvironmentConstants.OUTPUT_KEY, "file");
            settings.AddSetting(EnvironmentConstants.OUTPUT_FILE_KEY, "results.txt");
            settings.EnsureRequiredDefaults();

            viewModel.AnalyzeCommand.Execute(null);

            // No updater configuration here: no version is known to the server, so every folder is an extra one
            Assert.Equal(new[] { "old-build", "1.5.0.0", "2.0.0.0" }, viewModel.CacheFolders.Select(c => c.Version));
            Assert.All(viewModel.CacheFolders, c => Assert.Equal(CacheFolderResult.FolderStatusEnum.Extra, c.FolderStatus));
            Assert.StartsWith("Found ", viewModel.StatusBarText);
            Assert.True(viewModel.ExportResultsCommand.CanExecute(null));

            viewModel.SelectedCacheFolderIndex = 2;
            Assert.Equal("2.0.0.0", viewModel.CacheReport.CacheVersion);
            Assert.Equal(new[] { "a.dll", Path.Combine("sub", "b.dll") }, viewModel.CacheReport.ReportGrid.Select(r => r.FileName).OrderBy(f => f));
            Assert.All(viewModel.CacheReport.ReportGrid, r => Assert.Equal("Extra File", r.ErrorType));
            viewModel.CacheReport.CheckCommand.Execute("Raw Files");
            Assert.All(viewModel.CacheReport.ReportGrid, r => Assert.Equal("Unexpected File", r.ErrorType));
            Assert.Throws<ApplicationException>(() => viewModel.CacheReport.CheckCommand.Execute("No Such Filter"));

            viewModel.ExportResultsCommand.Execute(null);
            string saved = File.ReadAllText(Path.Combine(output, "results.txt"));
            Assert.Contains("Cache Folder: 2.0.0.0", saved);
            Assert.Contains("File Name: " + Path.Combine("sub", "b.dll"), saved);
        }

        [Fact]
        public void ImageAnalysis_SavesJsonToAFile_OrWritesToTheLog_AndSaysWhenNothingWasFound()
        {
            var logger = new Mock<IFileLoggerService>();
            var cacheUtilities = new CacheUtilitiesService(mEnvVars.Object, mFileSystem, mPath, logger.Object);
            var analysis = new ImageAnalysisService(cacheUtilities, mEnvVars.Object, mPath, logger.Object, mFileSystem);

            analysis.GetResults(OutputType.StdOut, OutputFormat.TEXT, mFolder, "unused");
            logger.Verify(l => l.Info("Image Analysis did not yield any results!", LogCategories.ENVIRONMENT, false));
            Assert.False(File.Exists(Path.Combine(mFolder, "unused")));

            mEnvVars.Setup(e => e.GetRuntimeInstallFolder()).Returns(Path.Combine(mFolder, "Runtime3"));
            Make("Runtime3/cache/3.1.0.0/e.dll");
            Assert.Single(analysis.AnalyzeCacheFolderContents());
            analysis.GetResults(OutputType.File, OutputFormat.JSON, mFolder, "results.json");
            JArray saved = JArray.Parse(File.ReadAllText(Path.Combine(mFolder, "results.json")));
            Assert.Equal("3.1.0.0", (string)saved.Single()["Version"]);
            Assert.Equal((int)CacheFolderResult.FolderStatusEnum.Extra, (int)saved.Single()["FolderStatus"]);
            Assert.NotNull(saved.Single()["ExistingFiles"]["e.dll"]);

            // A folder that cannot be written to is logged, not thrown
            analysis.GetResults(OutputType.File, OutputFormat.JSON, Path.Combine(mFolder, "missing"), "results.json");
            logger.Verify(l => l.Error(It.Is<string>(m => m.Contains("exporting results")), It.IsAny<Exception>(), LogCategories.ENVIRONMENT, false));
        }

        [Fact]
        public void OnThisMachine_TheMachineWideSourcesAreMissing_AndTheAnalyzerNamesWhatItCouldNotRead()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return; // the machine environment and the registry are this machine's only outside Windows
            }

            // Mono keeps no machine environment: a process variable is not a machine one
            Environment.SetEnvironmentVariable("TORROVIO_STUDIO3_PATH", mFolder);
            try
            {
                var envVars = new EnvVarService();
                Assert.Null(envVars.GetRuntimeInstallFolder());
                Assert.Null(envVars.GetStudioInstallFolder());
                Assert.Null(envVars.GetPnfInstallFolder());

                ImageAnalysisService analysis = ImageAnalysis(envVars);
                Assert.Empty(analysis.GetTorrovioEnvironmentVariables());
                // The Uninstall key is not in Mono's registry: the service does not check for it
                Assert.Throws<NullReferenceException>(() => analysis.GetTorrovioInstalledSoftware());
                // Without a runtime folder the runtime's path cannot be made
                Assert.Throws<ArgumentNullException>(() => analysis.AnalyzeCacheFolderContents());

                var (viewModel, _) = ImageAnalyzer(envVars, mFolder);
                viewModel.AnalyzeCommand.Execute(null);
                Assert.StartsWith("Found 0 environment variables, 0 installed products and 0 cache folders; the installed Torrovio products could not be read", viewModel.StatusBarText);
                Assert.Contains("the runtime's cache folders could not be read", viewModel.StatusBarText);
                Assert.True(viewModel.AnalyzeCommand.CanExecute(null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORROVIO_STUDIO3_PATH", null);
            }
        }

        [Fact]
        public void CacheFolders_AreSortedNewestFirst_UnparsableLast_AndStepBackToOlderOnes()
        {
            string cache = Path.Combine(mFolder, "cache");
            var cacheUtilities = new CacheUtilitiesService(mEnvVars.Object, mFileSystem, mPath, mLogger);
            Assert.Equal(mFolder, cacheUtilities.GetLatestCacheLocation(cache));
            mEnvVars.Setup(e => e.GetRuntimeInstallFolder()).Returns(mFolder);
            Assert.Equal("Cache Not Used", cacheUtilities.GetLatestRuntimeVersion());
            Assert.Equal("0.0.0.0", cacheUtilities.GetBaseRuntimeVersion());

            foreach (string folder in new[] { "1.10.0.0", "draft", "1.9.0.0" })
            {
                Directory.CreateDirectory(Path.Combine(cache, folder));
            }

            Assert.Equal(new[] { "1.10.0.0", "1.9.0.0", "draft" }, cacheUtilities.GetSortedCacheFolderNames(cache));
            Assert.Equal("1.10.0.0", cacheUtilities.GetLatestRuntimeVersion());
            Assert.Equal(Path.Combine(cache, "1.10.0.0"), cacheUtilities.GetLatestCacheLocation(cache));
            Assert.Equal(Path.Combine(cache, "1.9.0.0"), cacheUtilities.DecrementCacheFolder(Path.Combine(cache, "1.10.0.0"), cache));
            Assert.Equal(string.Empty, cacheUtilities.DecrementCacheFolder(Path.Combine(cache, "1.9.0.0"), cache));
            Assert.Equal(string.Empty, cacheUtilities.DecrementCacheFolder(Path.Combine(cache, "draft"), cache));
            Assert.Equal(string.Empty, cacheUtilities.DecrementCacheFolder(mFolder, cache));
        }

        [Fact]
        public void CacheFolderResult_FindsVersionErrors_MissingAndExtraFiles()
        {
            string folder = Path.GetDirectoryName(Make("2.0.0.0/a.dll"));
            Make("2.0.0.0/b.dll");
            Make("2.0.0.0/version.ready");
            var result = new CacheFolderResult(mPath, mFileSystem, folder, true, CacheFolderResult.FolderStatusEnum.Valid);
            result.ExistingFiles["a.dll"] = "1.0.0.0";
            result.ExpectedFiles["a.dll"] = "2.0.0.0";
            result.ExpectedFiles["c.dll"] = "2.0.0.0";

            result.FindErrors();

            Assert.Equal("2.0.0.0", result.Version);
            Assert.Equal("1.0.0.0", result.VersionErrors["a.dll"]);
            Assert.Equal(new[] { "c.dll" }, result.MissingFiles.Keys);
            Assert.Equal(new[] { "b.dll" }, result.ExtraFiles.Keys);
            Assert.DoesNotContain("version.ready", result.ExistingFiles.Keys);

            var missing = new CacheFolderResult(mPath, mFileSystem, Path.Combine(mFolder, "9.0.0.0"), false, CacheFolderResult.FolderStatusEnum.Missing);
            Assert.Empty(missing.ExistingFiles);
        }

        [Fact]
        public void AssemblyAnalysis_ChecksWhereInjectedProcessesLoadTorrovioModulesFrom()
        {
            string runtime = Path.Combine(mFolder, "Studio");
            string pnf = Path.Combine(mFolder, "Pnf");
            Make("Studio/cache/2.0.0.0/version.ready");
            string newest = Make("Studio/cache/2.0.0.0/a.dll");
            Make("Studio/cache/1.0.0.0/version.ready");
            string older = Make("Studio/cache/1.0.0.0/b.dll");
            Make("Studio/cache/2.0.0.0/b.dll");
            string pnfModule = Make("Pnf/Torrovio.Windows.Broker.x64.dll");
            mEnvVars.Setup(e => e.GetStudioInstallFolder()).Returns(runtime);
            mEnvVars.Setup(e => e.GetPnfInstallFolder()).Returns(pnf);
            var processes = new Mock<IApplicationProcessService>();
            Process self = Process.GetCurrentProcess();
            processes.Setup(p => p.GetInjectedProcesses()).Returns(new List<IInjectedProcess> { Injected("robot", newest), Injected("editor", string.Empty) });
            processes.Setup(p => p.ProcessModulesList(self)).Returns(new List<Module>
            {
                new Module { Name = "a.dll", Path = newest },
                new Module { Name = "b.dll", Path = older },
                new Module { Name = "Torrovio.Windows.Broker.x64.dll", Path = pnfModule },
                new Module { Name = "libc.so.6", Path = "/lib/libc.so.6" },
                new Module { Name = "nameless", Path = null },
            });
            var analysis = new AnalysisService(new CacheUtilitiesService(mEnvVars.Object, mFileSystem, mPath, mLogger), mEnvVars.Object,
                processes.Object, mLogger, mFileSystem, mPath);

            List<ProcessAnalysis> found = analysis.FindInjectedProcesses();

            Assert.Equal(new[] { "editor", "robot" }, found.Select(p => p.ProcessName));
            foreach (ProcessAnalysis process in found)
            {
                Assert.Equal(new[] { "Torrovio.Windows.Broker.x64.dll" }, process.TorrovioModules.Select(m => m.Name));
                Assert.Equal(new[] { "a.dll", "b.dll" }, process.RaltaRixModules.Select(m => m.Name));
                var valid = process.AnalysisResults.ToDictionary(r => r.ModuleName, r => r.Valid);
                Assert.True(valid["Torrovio.Windows.Broker.x64.dll"]);
                Assert.True(valid["a.dll"]);
                // b.dll stands in the newest ready cache folder, yet was loaded from an older one
                Assert.False(valid["b.dll"]);
            }

            // This machine: no process has Torrovio's broker loaded
            var machine = new AnalysisService(new CacheUtilitiesService(mEnvVars.Object, mFileSystem, mPath, mLogger), mEnvVars.Object,
                new ApplicationProcessService(mLogger), mLogger, mFileSystem, mPath);
            Assert.Empty(machine.FindInjectedProcesses());

            IInjectedProcess Injected(string name, string mainModule)
            {
                var injected = new Mock<IInjectedProcess>();
                injected.Setup(i => i.Process).Returns(self);
                injected.Setup(i => i.ProcessName).Returns(name);
                injected.Setup(i => i.MainModuleFileName).Returns(mainModule);
                return injected.Object;
            }
        }

        [Fact]
        public void Settings_TakeValidValuesOnly_AndAlwaysHaveAnOutputFolder()
        {
            var validation = new EnvironmentValidationService(mFileSystem, mPath, mLogger);
            Assert.True(validation.ValidateArg(EnvironmentConstants.OUTPUT_FOLDER_KEY, mFolder, out string folder));
            Assert.Equal(mFolder, folder);
            Assert.False(validation.ValidateArg(EnvironmentConstants.OUTPUT_FOLDER_KEY, Path.Combine(mFolder, "missing"), out folder));
            Assert.True(validation.ValidateArg(EnvironmentConstants.OUTPUT_FILE_KEY, " results ", out string file));
            Assert.Equal("results", file);
            Assert.False(validation.ValidateArg(EnvironmentConstants.FORMAT_KEY, " ", out _));
            Assert.Throws<ApplicationException>(() => validation.ValidateArg("colour", "red", out _));
            Assert.True(validation.ValidateOutputFormat("format", "text", out OutputFormat format));
            Assert.Equal(OutputFormat.TEXT, format);
            Assert.False(validation.ValidateOutputType("output", "printer", out _));

            var config = new Mock<IConfigService>();
            config.Setup(c => c.ConfigurationLocation).Returns(mFolder);
            var settings = new EnvironmentServiceSettings(mLogger, config.Object);
            var loader = new ImageAnalyzerOptionsLoaderService(settings, validation, mLogger);
            loader.Load(new ImageAnalyzerOptions { Format = OutputFormat.TEXT, Output = OutputType.StdOut, OutputFolder = Path.Combine(mFolder, "missing"), OutputFile = "  " });
            settings.EnsureRequiredDefaults();

            Assert.Equal("text", settings.GetSetting("FORMAT"));
            Assert.Equal("stdout", settings.GetSetting("output"));
            Assert.Equal(mFolder, settings.GetSetting("outputFolder"));
            Assert.Null(settings.GetSetting("outputFile"));
            Assert.Equal(string.Empty, loader.GetOptions().OutputFile);
        }

        /// <summary>
        /// Runs the work and the update at once, on the calling thread.
        /// </summary>
        private class InlineWpfService : IWpfService
        {
            public void AsyncWorkAndUIThreadUpdate<T>(Dispatcher currentDispatcher, Func<T> threadWork, Action<T> guiUpdate) => guiUpdate(threadWork());

            public Dispatcher GetUIDispatcher() => null;

            public void BeginInvoke(Action action) => action?.Invoke();

            public void Invoke(Action action) => action?.Invoke();
        }
    }
}
