using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Moq;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Shared.Services;
using Torrovio.LegacyUpgrade.Shared;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Torrovio.Tools.Services;
using Torrovio.Upgrade.Services;
using Torrovio.Upgrade.Upgraders;
using Torrovio.Upgrade.Upgraders.Confirmer;
using Torrovio.Upgrade.Upgraders.Finalizer;
using Torrovio.Upgrade.Upgraders.Verifier;
using Xunit;

namespace Torrovio.Tests
{
    public class UpgradeTests
    {
        private static LegacySafeSerializationBinder CreateBinder() => new LegacySafeSerializationBinder(new AssemblyHelperService(null, null));

        [Fact]
        public void LegacyBinder_BindsFrameworkType()
        {
            Type type = CreateBinder().BindToType(typeof(Version).Assembly.FullName, typeof(Version).FullName);

            Assert.Equal(typeof(Version), type);
        }

        [Fact]
        public void LegacyBinder_BlocksThirdPartyAssembly()
        {
            Assert.Throws<SerializationException>(() => CreateBinder().BindToType("Evil.Payload, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "Evil.Payload.Gadget"));
        }

        [Fact]
        public void LegacyBinder_BlocksThirdPartyTypeArgumentOfAFrameworkGeneric()
        {
            string list = typeof(System.Collections.Generic.List<>).FullName;
            Assert.Equal(typeof(System.Collections.Generic.List<string>), CreateBinder().BindToType(typeof(string).Assembly.FullName, $"{list}[[{typeof(string).AssemblyQualifiedName}]]"));
            Assert.Throws<SerializationException>(() => CreateBinder().BindToType(typeof(string).Assembly.FullName, $"{list}[[{typeof(Newtonsoft.Json.Linq.JObject).AssemblyQualifiedName}]]"));
        }

        [Fact]
        public void LegacyBinder_RejectsMissingAssemblyName()
        {
            Assert.Throws<ArgumentNullException>(() => CreateBinder().BindToType(" ", "System.Version"));
        }


        // The legacy upgrade: the controller runs each step on the project in the folder and logs its result; the
        // Start at Runtime step flags the design files and reports the one file it cannot read.
        [Fact]
        public void UpgradeController_RunsTheStepsOnTheProjectAndLogsTheStepThatFails()
        {
            var folder = Path.Combine(Path.GetTempPath(), "UpgradeTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Login.pWinForm"), "<Form><ComponentInfo /><ShowOnStartup Value=\"False\" /></Form>");
                File.WriteAllText(Path.Combine(folder, "Main.pAutomation"), "<Automation><ComponentInfo /><RaltaRix.Automation.PublicAutomation.PublicAutomator /><RaltaRix.Automation.ConnectableEvent /></Automation>");
                File.WriteAllText(Path.Combine(folder, "Broken.pGlobals"), "<Globals />");
                var info = new UpgradeInfoService();
                var step = new StartAtRuntimeStep(new ProjectHelper(info, new DirectoryService(new Mock<ILogger>().Object), new Mock<IApplicationInformation>().Object), Persistence, new Mock<IConsoleLogger>().Object);
                var view = new Mock<IUpgradeViewLoggerService>();
                var logged = new System.Collections.Generic.List<string>();
                view.Setup(v => v.LogToUpgradeView(It.IsAny<string>())).Callback<string>(logged.Add);
                var controller = new UpgradeController(Mock.Of<IStepProvider>(p => p.GetSteps() == new ILegacyUpgradeStep[] { step }), info, Mock.Of<IConsoleLogger>(),
                    Mock.Of<IConfigurationLocationService>(l => l.GetApplicationLocation() == folder && l.GetUserLocation(ConfigurationLocation.Static) == folder),
                    Mock.Of<IFileService>(), Mock.Of<ILogFileLauncher>(), Mock.Of<IProcessingIndicator>(), view.Object, Mock.Of<IUpgradeCancellationService>());

                Assert.False(controller.Upgrade(new UpgradeOptions { SolutionFile = Path.Combine(folder, "Legacy.sln"), ProjectDirectory = folder, StartAtRuntime = true, NoUpgrade = true }, out _));
                Assert.Equal(new[] { "STEP 1: 'Start at Runtime' step failed", "UPGRADE COMPLETED WITH ERRORS" }, logged);

                XElement form = XElement.Load(Path.Combine(folder, "Login.pWinForm"));
                Assert.Equal("False", form.Element("ComponentInfo").Element("StartAtRuntime").Attribute("Value").Value);
                XElement automation = XElement.Load(Path.Combine(folder, "Main.pAutomation"));
                Assert.Equal("True", automation.Element("ComponentInfo").Element("StartAtRuntime").Attribute("Value").Value);
                Assert.Equal("True", automation.Element("RaltaRix.Automation.Automator").Element("IsExternal").Attribute("Value").Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // An upgrade where one step warns and a later step fails is reported as completed with errors, as its result says.
        [Fact]
        public void UpgradeController_AWarningAndAFailedStepAreReportedAsErrors()
        {
            var view = new Mock<IUpgradeViewLoggerService>();
            var logged = new System.Collections.Generic.List<string>();
            view.Setup(v => v.LogToUpgradeView(It.IsAny<string>())).Callback<string>(logged.Add);
            var steps = new[] { StepResult.Warning, StepResult.Error }.Select(r => Mock.Of<ILegacyUpgradeStep>(s => s.ShouldRun() == true && s.Run() == r && s.Name == r.ToString())).ToArray();
            var controller = new UpgradeController(Mock.Of<IStepProvider>(p => p.GetSteps() == steps), new UpgradeInfoService(), Mock.Of<IConsoleLogger>(),
                Mock.Of<IConfigurationLocationService>(l => l.GetApplicationLocation() == Path.GetTempPath() && l.GetUserLocation(ConfigurationLocation.Static) == Path.GetTempPath()),
                Mock.Of<IFileService>(), Mock.Of<ILogFileLauncher>(), Mock.Of<IProcessingIndicator>(), view.Object, Mock.Of<IUpgradeCancellationService>());

            Assert.False(controller.Upgrade(new UpgradeOptions { SolutionFile = Path.Combine(Path.GetTempPath(), "Legacy.sln"), ProjectDirectory = Path.GetTempPath(), NoUpgrade = true }, out _));
            Assert.Equal("UPGRADE COMPLETED WITH ERRORS", logged.Last());
        }

        // A user cancels one upgrade: once the cancellation completes, the next upgrade is not cancelled before its first step.
        [Fact]
        public void UpgradeCancellation_ACompletedCancellationLeavesTheNextUpgradeRunning()
        {
            var service = new UpgradeCancellationService(Mock.Of<IProcessingIndicator>(), Mock.Of<IExtendedApplicationUIService>(),
                Mock.Of<IMessageService>(m => m.ShowMessageConfirmation(It.IsAny<string>()) == true));
            Assert.False(service.IsCancellationRequested());
            Assert.True(service.RequestCancellation(() => Torrovio.LegacyUpgrade.Shared.ViewModels.UpgradeStatus.InProgress));
            Assert.True(service.IsCancellationRequested());

            service.CancellationComplete();
            Assert.False(service.IsCancellationRequested());
        }

        // An automation with a variable but no connectable members: the upgraded variable is saved.
        [Fact]
        public void VariablesStep_SavesTheVariablesOfAnAutomationWithoutConnectableMembers()
        {
            var file = Path.Combine(Path.GetTempPath(), "Main-" + Guid.NewGuid().ToString("N") + ".pAutomation");
            File.WriteAllText(file, "<Automation><RaltaRix.Automation.Automator Id=\"Automator-1\" /><RaltaRix.Controls.StringVariable Name=\"text\" Id=\"StringVariable-1\" /></Automation>");
            try
            {
                var step = new VariablesStep(Mock.Of<IProjectHelper>(p => p.GetDesignComponentProjectFiles() == new[] { file }), Persistence, Mock.Of<IUpgradeHelper>(), Mock.Of<IConsoleLogger>());

                Assert.Equal(StepResult.Success, step.Run());
                Assert.Equal("text", XElement.Load(file).Element("Torrovio.Controls.Variables.StringVariable").Attribute("Name").Value);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Two connections to the same DateTimeUtil method: both are moved to the date-time service.
        [Fact]
        public void ConvertToDateService_UpdatesEveryConnectionToTheSameMethod()
        {
            var file = Path.Combine(Path.GetTempPath(), "Main-" + Guid.NewGuid().ToString("N") + ".pAutomation");
            string connection = "<ConnectionBlock><ConnectableUniqueId Value=\"Automator-1\\ConnectableMethod-1\" /><DisplayName Value=\"Now\" /><InstanceName Value=\"dateTimeUtil1\" /></ConnectionBlock>";
            File.WriteAllText(file, "<Automation><RaltaRix.Automation.ConnectableMethod Id=\"ConnectableMethod-1\"><InstanceTypeName Value=\"RaltaRix.Controls.DateTimeUtil\" /><DisplayName Value=\"Now\" />" +
                "</RaltaRix.Automation.ConnectableMethod><RaltaRix.Automation.Automator Id=\"Automator-1\">" + connection + connection + "</RaltaRix.Automation.Automator></Automation>");
            try
            {
                var step = new ConvertToDateServiceStep(Mock.Of<IProjectHelper>(p => p.GetDesignComponentProjectFiles() == new[] { file }), Persistence, Mock.Of<IConsoleLogger>());

                Assert.Equal(StepResult.Success, step.Run());
                Assert.Equal(new[] { "IDateTimeService", "IDateTimeService" }, XElement.Load(file).Descendants("InstanceName").Select(n => n.Attribute("Value").Value));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Two connections to the same MessageManifest ResetState method: both point to its deprecated id.
        [Fact]
        public void ConvertToMessageManifest_UpdatesEveryConnectionToTheSameMethod()
        {
            var file = Path.Combine(Path.GetTempPath(), "Main-" + Guid.NewGuid().ToString("N") + ".pAutomation");
            string connection = "<ConnectionBlock><ConnectableUniqueId Value=\"Automator-1\\ConnectableMethod-1\" /><DisplayName Value=\"ResetState\" /></ConnectionBlock>";
            File.WriteAllText(file, "<Automation><RaltaRix.Automation.ConnectableMethod Id=\"ConnectableMethod-1\"><InstanceTypeName Value=\"RaltaRix.ApplicationFramework.MessageManifest.MessageManifest\" /><DisplayName Value=\"ResetState\" />" +
                "</RaltaRix.Automation.ConnectableMethod><RaltaRix.Automation.Automator Id=\"Automator-1\">" + connection + connection + "</RaltaRix.Automation.Automator></Automation>");
            try
            {
                var step = new ConvertToMessageManifestStep(Mock.Of<IProjectHelper>(p => p.GetDesignComponentProjectFiles() == new[] { file }), Persistence, Mock.Of<IConsoleLogger>());

                Assert.Equal(StepResult.Success, step.Run());
                Assert.Equal(new[] { "Automator-1\\Deprecated-1", "Automator-1\\Deprecated-1" }, XElement.Load(file).Descendants("ConnectableUniqueId").Select(n => n.Attribute("Value").Value));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // An application with a windows adapter: its xray master keeps the checksum of the application file as the step saved it.
        [Fact]
        public void UpdateAdapterProperties_StoresTheChecksumOfTheSavedApplication()
        {
            string master = Guid.NewGuid().ToString("N");
            var application = Path.Combine(Path.GetTempPath(), "App-" + Guid.NewGuid().ToString("N") + ".pApplication");
            var xray = Path.Combine(Path.GetTempPath(), master + ".app.xray");
            File.WriteAllText(application, "<Application><RaltaRix.Adapters.Windows.WindowsAdapter Id=\"WindowsAdapter-1\"><XrayMasterNames Value=\"" + master + ".app.xray\" /></RaltaRix.Adapters.Windows.WindowsAdapter></Application>");
            File.WriteAllText(xray, "{\"AdapterChecksums\":{\"WindowsAdapter-1\":\"OLD\"}}");
            try
            {
                var step = new UpdateAdapterPropertiesStep(Mock.Of<IProjectHelper>(p => p.GetProjectFiles() == new[] { application, xray }), Persistence, Mock.Of<IConsoleLogger>(),
                    new FileService(new Mock<ILogger>().Object), new ChecksumService());

                Assert.Equal(StepResult.Success, step.Run());
                Assert.Equal(new ChecksumService().GenerateFileChecksum(application), (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(xray))["AdapterChecksums"]["WindowsAdapter-1"]);
            }
            finally
            {
                File.Delete(application);
                File.Delete(xray);
            }
        }

        [Fact]
        public void Step_RunsOnlyWhenItsFlagOrRunAllIsSet()
        {
            var step = new StartAtRuntimeStep(null, null, null);

            step.Initialize(new UpgradeOptions { UpdateScripts = true });
            Assert.False(step.ShouldRun());
            step.Initialize(new UpgradeOptions { RunAll = true });
            Assert.True(step.ShouldRun());
            Assert.Throws<ApplicationException>(() => new StartAtRuntimeStep(null, null, null).ShouldRun());
        }

        // The Copy Files step lists a legacy resource file's screenshots: an item whose stored type no longer resolves
        // is listed like the others, and the items after it are not lost.
        [Fact]
        public void BinaryResources_AnItemOfAnUnresolvableTypeKeepsTheItemsAfterIt()
        {
            var file = Path.Combine(Path.GetTempPath(), "Legacy-" + Guid.NewGuid().ToString("N") + ".resources");
            var types = new Mock<ITypeResolutionService>();
            types.Setup(t => t.GetType(It.IsAny<string>(), false)).Returns((string name, bool throwOnError) => Type.GetType(name, false));
            var provider = Mock.Of<IDIProvider>(p => p.GetService(typeof(ITypeResolutionService)) == types.Object);
            try
            {
                global::RaltaRix.Services.BinaryResourceManager.CreateResourcesFile(file);
                using (var writer = new global::RaltaRix.Services.BinaryResourceManager(provider, file))
                {
                    writer.WriteValue("button1", new byte[] { 1 });
                    writer.WriteValue("legacy1", new byte[] { 2 });
                    writer.WriteValue("button2", new byte[] { 3 });
                    writer.Save();
                }
                // the second item's type is one of an older product, gone today
                byte[] bytes = File.ReadAllBytes(file);
                byte[] byteType = System.Text.Encoding.UTF8.GetBytes(typeof(byte[]).FullName);
                int first = IndexOf(bytes, byteType, 0);
                System.Text.Encoding.UTF8.GetBytes("Legacy.Blob[]").CopyTo(bytes, IndexOf(bytes, byteType, first + 1));
                File.WriteAllBytes(file, bytes);

                var service = new UpgradeBinaryResourceManagerService(null, null, provider);
                service.Initialize(file);
                Assert.Equal(new[] { "button1", "legacy1", "button2" }, service.GetControlNames());
                service.Dispose();
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static int IndexOf(byte[] bytes, byte[] part, int start)
        {
            for (int i = start; i <= bytes.Length - part.Length; i++)
                if (bytes.Skip(i).Take(part.Length).SequenceEqual(part))
                    return i;
            return -1;
        }

        private static readonly PersistenceService Persistence = new PersistenceService(new PersistorFactory(new SerializerService(),
            new FileService(new Mock<ILogger>().Object), new DirectoryService(new Mock<ILogger>().Object)));

        private static ProjectUpgradeService CreateUpgradeService(bool userAccepts)
        {
            var properties = new ProjectPropertiesUpgradeService(new WorkspaceFileInformationService(Persistence, new WorkspaceMonitorService(), null));
            var messages = new Mock<IMessageService>();
            messages.Setup(m => m.ShowMessageConfirmation(It.IsAny<string>())).Returns(userAccepts);
            var provider = new Mock<IProjectUpgraderProvider>();
            provider.Setup(p => p.GetUpgradeVerifiers()).Returns(new IUpgradeVerifier[] { new ProjectFormatVerifier() });
            provider.Setup(p => p.GetUpgradeConfirmers()).Returns(new IUpgradeConfirmer[] { new DefaultUpgradeConfirmer(messages.Object) });
            provider.Setup(p => p.GetUpgraders()).Returns(new IUpgrader[] { new ProjectPropertiesFinalizer(properties, provider.Object) });
            var application = new Mock<IApplicationInformation>();
            application.Setup(a => a.ProductVersion).Returns(new Version(25, 1));
            return new ProjectUpgradeService(new Mock<ILogger>().Object, provider.Object, Mock.Of<IDirectoryFileCollector>(), properties, application.Object, null);
        }

        // A project of an older format: refused while the user declines, upgraded (its format now the current one) once
        // the user accepts, and then no longer asked for.
        [Fact]
        public void ProjectUpgrade_AnOlderFormatIsRefusedWhenTheUserDeclinesAndUpgradedWhenTheUserAccepts()
        {
            var project = Path.Combine(Path.GetTempPath(), "Old-" + Guid.NewGuid().ToString("N") + ".torrovioProject");
            Assert.True(Persistence.Save(project, new WorkspaceFileInfo { Upgrade = { ["Project"] = "24.2.0" } }));
            try
            {
                ProjectUpgradeService declined = CreateUpgradeService(false);
                Assert.True(declined.ProjectUpgradeRequired(project));
                Assert.False(declined.ProjectUpgradeConfirmed(project, out string newPath));
                Assert.Null(newPath);

                ProjectUpgradeService service = CreateUpgradeService(true);
                Assert.True(service.ProjectUpgradeRequired(project) && service.ProjectUpgradeConfirmed(project, out _));
                Assert.True(service.UpgradeProject(project));
                Assert.Equal("25.1.7", Persistence.Load<WorkspaceFileInfo>(project).Upgrade["Project"]);
                Assert.False(CreateUpgradeService(true).ProjectUpgradeRequired(project));
            }
            finally
            {
                File.Delete(project);
            }
        }
    }
}
