using System;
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
using Torrovio.Tools.Services;
using Torrovio.Upgrade.Services;
using Torrovio.Upgrade.Upgraders;
using Torrovio.Upgrade.Upgraders.Confirmer;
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
        public void LegacyBinder_RejectsMissingAssemblyName()
        {
            Assert.Throws<ArgumentNullException>(() => CreateBinder().BindToType(" ", "System.Version"));
        }


        [Fact]
        public void StartAtRuntimeStep_FlagsTheDesignFilesOfTheProjectAndReportsAFileItCannotRead()
        {
            var folder = Path.Combine(Path.GetTempPath(), "UpgradeTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Login.pWinForm"), "<Form><ComponentInfo /><ShowOnStartup Value=\"False\" /></Form>");
                File.WriteAllText(Path.Combine(folder, "Main.pAutomation"), "<Automation><ComponentInfo /><RaltaRix.Automation.PublicAutomation.PublicAutomator /><RaltaRix.Automation.ConnectableEvent /></Automation>");
                File.WriteAllText(Path.Combine(folder, "Broken.pGlobals"), "<Globals />");
                var info = new UpgradeInfoService();
                info.Initialize(folder);
                var persistence = new PersistenceService(new PersistorFactory(new SerializerService(), new FileService(new Mock<ILogger>().Object), new DirectoryService(new Mock<ILogger>().Object)));
                var step = new StartAtRuntimeStep(new ProjectHelper(info, new DirectoryService(new Mock<ILogger>().Object), new Mock<IApplicationInformation>().Object), persistence, new Mock<IConsoleLogger>().Object);
                step.Initialize(new UpgradeOptions { SolutionFile = Path.Combine(folder, "Legacy.sln"), ProjectDirectory = folder, StartAtRuntime = true });

                Assert.True(step.ShouldRun());
                Assert.Equal(StepResult.Error, step.Run());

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

        private static ProjectUpgradeService CreateUpgradeService(string projectFormat, bool userAccepts)
        {
            var workspace = new Mock<IWorkspaceFileInformationService>();
            workspace.Setup(w => w.GetModel("Old.torrovioProject")).Returns(new WorkspaceFileInfo { Upgrade = { ["Project"] = projectFormat } });
            var messages = new Mock<IMessageService>();
            messages.Setup(m => m.ShowMessageConfirmation(It.IsAny<string>())).Returns(userAccepts);
            var provider = new Mock<IProjectUpgraderProvider>();
            provider.Setup(p => p.GetUpgradeVerifiers()).Returns(new IUpgradeVerifier[] { new ProjectFormatVerifier() });
            provider.Setup(p => p.GetUpgradeConfirmers()).Returns(new IUpgradeConfirmer[] { new DefaultUpgradeConfirmer(messages.Object) });
            var application = new Mock<IApplicationInformation>();
            application.Setup(a => a.ProductVersion).Returns(new Version(25, 1));
            return new ProjectUpgradeService(new Mock<ILogger>().Object, provider.Object, null, new ProjectPropertiesUpgradeService(workspace.Object), application.Object, null);
        }

        [Fact]
        public void ProjectUpgrade_IsRequiredForAnOlderFormatAndRefusedWhenTheUserDeclines()
        {
            Assert.False(CreateUpgradeService("25.1.7", true).ProjectUpgradeRequired("Old.torrovioProject"));

            ProjectUpgradeService service = CreateUpgradeService("24.2.0", false);
            Assert.True(service.ProjectUpgradeRequired("Old.torrovioProject"));
            Assert.False(service.ProjectUpgradeConfirmed("Old.torrovioProject", out string newPath));
            Assert.Null(newPath);
            Assert.True(CreateUpgradeService("24.2.0", true).ProjectUpgradeConfirmed("Old.torrovioProject", out _));
        }
    }
}
