using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Moq;
using RaltaRix.Design;
using Torrovio.Controls.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.MessageManifest.Models;
using Torrovio.MessageManifest.ViewModels;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.Services;
using Torrovio.ProjectOverview.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The view models of the studio's automation overview window and message definition window, as the windows get
    /// them. The message manifest window's and the analysis selector's view models do not load under Mono (they hold
    /// WPF's CollectionViewSource), nor can the dialog service that opens the windows (it names WPF's Window).
    /// </summary>
    public class ProjectWindowsTests
    {
        // An automation designer's "Open Automation Overview" reaches the studio's IAutomationOverviewBridge, which opens the
        // overview window with AutomationOverviewWindowArgs; the window's view model, made by the container, builds the
        // automation's overview and closes the window with the automation's designer.
        [Fact]
        public void OverviewWindowShowsTheAutomationFromItsEntryPointAndClosesWithItsDesigner()
        {
            var folder = Path.Combine(Path.GetTempPath(), "overviewWindow" + Guid.NewGuid().ToString("N"));
            try
            {
                var project = SampleProject.Create(folder);
                var path = Path.Combine(Path.GetDirectoryName(project), SampleProject.MainAutomation + SampleProject.AutomationExtension);
                var document = XDocument.Load(path);
                var automator = document.Descendants("RaltaRix.Automation.Automator").Single();
                var id = automator.Attribute("Id").Value;
                var entryPoint = document.Descendants("RaltaRix.Automation.EntryPoint").Single().Attribute("Id").Value;
                automator.Add(new XElement("AutomationDocument", new XElement("Objects", ProjectOverviewTests.Block(id, entryPoint, 1))));
                document.Save(path);
                var designers = new Mock<IDesignerIndexService>();
                var container = ProjectOverviewTests.Studio(c =>
                {
                    c.AddSingleton(() => designers.Object);
                    c.AddSingleton<IDialogService>(() => null, false);
                }, new FileInformation(path, id, DesignerType.Design));

                Assert.IsType<AutomationOverviewBridge>(container.GetInstance<IAutomationOverviewBridge>());
                var overview = container.GetInstance<AutomationOverviewViewModel>();
                overview.InitializeDialog(new AutomationOverviewWindowArgs(new ComponentIdentity(id), true));

                Assert.Equal(SampleProject.MainAutomation, overview.Overview.Name);
                Assert.Equal(OperationType.EntryPoint, Assert.Single(overview.Overview.StartingOperations).OperationType);
                designers.Raise(d => d.DesignerClosed += null, new DesignerClosedFileInformationEventArgs(new FileInformation("Other", "Automator-OTHER", DesignerType.Design), false));
                Assert.False(overview.CloseWindow);
                designers.Raise(d => d.DesignerClosed += null, new DesignerClosedFileInformationEventArgs(new FileInformation(path, id, DesignerType.Design), false));
                Assert.True(overview.CloseWindow);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The manifest window's Edit opens the definition window with the codes in use (the definition's own among them) and a
        // copy of the definition: another definition's code is refused and the window stays; its own code is kept.
        [Fact]
        public void EditedDefinitionRefusesAnotherDefinitionsCodeAndKeepsItsOwn()
        {
            var logger = Mock.Of<ILogger>();
            var definition = new MessageDefinitionViewModel(new CommandFactory(Mock.Of<IMessageService>(), logger), Mock.Of<IMessageManifestService>());
            var copy = new MessageDefinitionModel { Code = "E1", Caption = "Error", Message = "Failed" };
            definition.InitializeDialog(new object[] { new[] { "E1", "E2" }, copy });

            copy.Code = "E2";
            definition.SubmitCommand.Execute(null);
            Assert.False(definition.CloseWindow);
            Assert.Null(definition.Result);
            Assert.Contains("Code already exists.", definition.GetErrors("Code").Cast<string>());

            copy.Code = "E1";
            copy.Message = "Failed again";
            definition.SubmitCommand.Execute(null);
            Assert.True(definition.CloseWindow);
            Assert.Equal("Failed again", definition.Result.ToMessageDefinition().Message);
        }
    }
}
