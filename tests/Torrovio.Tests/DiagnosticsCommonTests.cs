using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommandLine;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Moq;
using Torrovio.Diagnostics.Common.IPC;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    public class DiagnosticsCommonTests
    {
        public class DumpArguments
        {
            [Option("DumpMode", Required = true)]
            public FileAccess DumpMode { get; set; }

            [Option("ProcessId")]
            public int ProcessId { get; set; }
        }

        [Fact]
        public void StartupServicesAndThoseMarkedForRegistrationAreInTheContainer()
        {
            var container = new DIContainer();
            var registration = new RegistrationService(container);

            registration.RegisterStartupServices(new[] { "Headless", "ProcessService" });
            registration.RegisterRequiredServices();

            Assert.Equal(new[] { "Headless", "ProcessService" }, container.GetInstance<IArgumentsService>().Arguments);
            Assert.True(container.IsAdded<ICommandLineService>() && container.IsAdded<IApplicationWindowService>());
            Assert.Same(container.GetInstance<IApplicationProcessService>(), container.GetInstance<IApplicationProcessService>());
            Assert.NotSame(container.GetInstance<IIpcPipeServer>(), container.GetInstance<IIpcPipeServer>());
        }

        [Fact]
        public void ServicesOfALoadedAssemblyAreRegisteredByTheirKindAndStartedOnce()
        {
            const string source = @"
namespace Plugin
{
    public interface IMainService { int Starts { get; } }
    public interface ITaskService { }

    [Torrovio.RaltaRix.Service(typeof(IMainService), Torrovio.RaltaRix.ServiceType.Utility)]
    public class MainService : IMainService, Torrovio.RaltaRix.IStartupInitialization
    {
        public int Starts { get; private set; }
        public void Initialize() { Starts++; }
    }

    [Torrovio.RaltaRix.Service(typeof(ITaskService), Torrovio.RaltaRix.ServiceType.Transient)]
    public class TaskService : ITaskService { }
}";
            string path = Path.Combine(Path.GetTempPath(), $"DiagnosticsPlugin{Guid.NewGuid():N}.dll");
            IEnumerable<MetadataReference> references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .GroupBy(a => a.GetName().Name).Select(g => MetadataReference.CreateFromFile(g.First().Location));
            var compilation = CSharpCompilation.Create(Path.GetFileNameWithoutExtension(path), new[] { CSharpSyntaxTree.ParseText(source) },
                references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var emitted = compilation.Emit(path);
            Assert.True(emitted.Success, string.Join("\n", emitted.Diagnostics));

            var container = new DIContainer();
            var service = new AssemblyLoadedService(container);
            service.Start();
            try
            {
                Assembly plugin = Assembly.LoadFrom(path);

                Type mainType = plugin.GetType("Plugin.IMainService");
                object main = container.GetInstance(mainType);
                Assert.Same(main, container.GetInstance(mainType));
                Assert.Equal(1, mainType.GetProperty("Starts").GetValue(main));
                Type taskType = plugin.GetType("Plugin.ITaskService");
                Assert.NotSame(container.GetInstance(taskType), container.GetInstance(taskType));
            }
            finally
            {
                // the service watches for good once started: the test host's later loads are not for it
                MethodInfo handler = typeof(AssemblyLoadedService).GetMethod("OnAssemblyLoad", BindingFlags.Instance | BindingFlags.NonPublic);
                AppDomain.CurrentDomain.AssemblyLoad -= (AssemblyLoadEventHandler)Delegate.CreateDelegate(typeof(AssemblyLoadEventHandler), service, handler);
                try
                {
                    File.Delete(path);
                }
                catch (UnauthorizedAccessException)
                {
                    // Windows keeps a loaded assembly's file
                }
            }
        }

        [Fact]
        public void UtilityCommandLinesIgnoreCaseAndRejectWhatTheyDoNotKnow()
        {
            var commandLine = new CommandLineService(null, new FileLoggerService(new DIContainer()));
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Null);
            try
            {
                Parser parser = commandLine.UtilityCommandParserSettings();
                DumpArguments parsed = null;
                parser.ParseArguments<DumpArguments>(new[] { "--dumpmode", "READWRITE", "--PROCESSID", "42" }).WithParsed(a => parsed = a);
                Assert.Equal(FileAccess.ReadWrite, parsed.DumpMode);
                Assert.Equal(42, parsed.ProcessId);

                IEnumerable<Error> errors = null;
                parser.ParseArguments<DumpArguments>(new[] { "--processid", "1", "--colour", "red" }).WithNotParsed(e => errors = e);
                Assert.Equal(new[] { "MissingRequiredOptionError", "UnknownOptionError" }, errors.Select(e => e.Tag.ToString()).OrderBy(t => t));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void ProcessesAreFoundByIdNameAndParentAndThoseNotRunningAreNot()
        {
            var service = new ApplicationProcessService(new Mock<IFileLoggerService>().Object);
            Process child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
            // the child has its name once it has executed sleep, a moment after it starts
            System.Threading.SpinWait.SpinUntil(() => Process.GetProcessById(child.Id).ProcessName == "sleep", 10000);
            try
            {
                Assert.True(service.IsProcessRunning(child.Id, "sleep"));
                Assert.False(service.IsProcessRunning(child.Id, "other"));
                Assert.Contains(service.GetProcessesByName("sleep.exe"), p => p.Id == child.Id);
                Assert.Equal(Process.GetCurrentProcess().Id, service.GetParentProcess(child).Id);
                Assert.DoesNotContain(service.GetInjectedProcesses(), p => p.ProcessId == child.Id);
            }
            finally
            {
                child.Kill();
                child.WaitForExit();
            }

            Assert.False(service.IsProcessRunning(child.Id, "sleep"));
            Assert.Null(service.GetProcessById(child.Id));
            Assert.True(service.IsAccessDeniedException(new Win32Exception(5)));
            Assert.True(service.IsAccessDeniedException(new UnauthorizedAccessException()));
            Assert.False(service.IsAccessDeniedException(new Win32Exception(2)));
        }

        [Fact]
        public void CollectedFilesAreZippedAndAMissingFolderOrCancelLeavesNoArchive()
        {
            string folder = Path.Combine(Path.GetTempPath(), $"DiagnosticsZip{Guid.NewGuid():N}");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.log"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.log"), "b");
            var fileSystem = new FileSystemService(new Mock<IFileLoggerService>().Object);
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            try
            {
                Assert.True(fileSystem.ZipDirectory(folder, folder + ".zip"));
                using (ZipArchive archive = new ZipArchive(File.OpenRead(folder + ".zip")))
                {
                    Assert.Equal(new[] { "a.log", "sub/b.log" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                }

                Assert.False(fileSystem.ZipDirectory(folder, folder + "-cancelled.zip", cancelled.Token));
                Assert.False(File.Exists(folder + "-cancelled.zip"));
                Assert.False(fileSystem.ZipDirectory(Path.Combine(folder, "missing"), folder + "-missing.zip"));
                Assert.False(File.Exists(folder + "-missing.zip"));
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(folder + ".zip");
            }
        }

        [Fact]
        public void PathsAreCombinedFromRelativePartsAndABlankOneIsGivenBack()
        {
            var paths = new PathService(new Mock<IFileSystemService>().Object, new Mock<IFileLoggerService>().Object);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "logs", "run"), paths.CombinePath("logs", "run"));
            Assert.Equal(" ", paths.NormalizePath(" "));
        }
    }
}
