using System;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The index of the open workspace's component files and the open project's information, which the
    /// command-line tools (Deploy, ProjectAnalyzer) and the studio's design services read.
    /// </summary>
    public class WorkspaceIndexTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "index-" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();
        private readonly SubscriberService<IWorkspaceEvents> mSubscription = new SubscriberService<IWorkspaceEvents>();
        private readonly WorkspaceService mWorkspace;
        private readonly WorkspaceIndexService mIndex;

        public WorkspaceIndexTests()
        {
            mContainer.RegisterCoreServices();
            // each automation file holds the component named as the file
            var capabilities = new Mock<ICapabilitiesService>();
            capabilities.Setup(c => c.GetFileInfo(It.Is<string>(p => p.EndsWith(".pAutomation"))))
                .Returns((string p) => new FileInformation(p, Path.GetFileNameWithoutExtension(p), DesignerType.Automation));
            mContainer.AddSingleton(() => capabilities.Object);
            var files = mContainer.GetInstance<IFileService>();
            var directories = mContainer.GetInstance<IDirectoryService>();
            var loader = new WorkspaceLoaderService(mContainer.GetInstance<IPersistenceService>(), directories, new FileMatcher());
            mWorkspace = new WorkspaceService(mSubscription, new SubscriberService<IWorkspaceSelectionEvents>(), loader, new WorkspaceMonitorService(),
                files, directories, Mock.Of<IMessageService>(), Mock.Of<ILogger>(), mContainer);
            mIndex = new WorkspaceIndexService(mSubscription, mWorkspace, loader, files, mContainer);
        }

        public void Dispose()
        {
            mWorkspace.Close();
            Directory.Delete(mFolder, true);
        }

        // Opened, the sample project's two automations are indexed by path and id; a deleted file leaves the index
        // and is told; closed, the index is empty. The project's information is read from its file.
        [Fact]
        public void OpenedWorkspaceIndexesItsComponentFilesAndFollowsTheirChanges()
        {
            string project = SampleProject.Create(mFolder);
            string main = Path.Combine(Path.GetDirectoryName(project), "Main.pAutomation");
            string opened = null, removed = null;
            mIndex.Opened += (s, e) => opened = project;
            mIndex.FileRemoved += (s, e) => removed = e.FileInfo.Path;
            var information = new ProjectInformationService(mWorkspace,
                new WorkspaceFileInformationService(mContainer.GetInstance<IPersistenceService>(), new WorkspaceMonitorService(), mContainer));

            Assert.Null(information.ProjectId);
            Assert.True(mWorkspace.Open(project));

            Assert.True(mIndex.IsOpen());
            Assert.Equal(project, opened);
            Assert.Equal(new[] { "Main", "MainTest" }, mIndex.GetAllFiles().Select(f => f.Id).OrderBy(i => i));
            Assert.Equal(main, mIndex.GetFileById("main").Path);
            Assert.True(mIndex.FileNameExists(project) && !mIndex.FileExists(project));
            Assert.Equal(("SampleProject", project), (information.ProjectName, information.ProjectPath));
            Assert.False(string.IsNullOrEmpty(information.ProjectId));

            Assert.True(mWorkspace.RemoveItem(mWorkspace.Model.GetItem(main), false));
            Assert.Equal(main, removed);
            Assert.Equal("MainTest", mIndex.GetAllFiles().Single().Id);

            Assert.True(mWorkspace.Close());
            Assert.False(mIndex.IsOpen());
            Assert.Empty(mIndex.GetAllFiles());
        }

        // A design file added whose name is not the name of the component it holds: the studio's workspace monitor (the studio plug-in's
        // WorkspaceMonitor) renames the component after the file, in the file and in the component names the studio keeps.
        [Fact]
        public void ADesignFileAddedUnderAnotherNameRenamesItsComponentInTheFileAndInTheStudio()
        {
            string project = SampleProject.Create(mFolder);
            string design = Path.Combine(Path.GetDirectoryName(project), "Orders.pDesign");
            Mock.Get(mContainer.GetInstance<ICapabilitiesService>()).Setup(c => c.GetFileInfo(design)).Returns(new FileInformation(design, "orders-id", DesignerType.Design));
            var names = new Mock<Torrovio.Core.ComponentServices.IComponentInfoService>();
            names.Setup(n => n.GetName(It.Is<global::RaltaRix.Design.ComponentIdentity>(i => i.ToString() == "orders-id"))).Returns("Customers");
            var files = new Mock<Torrovio.Core.ComponentServices.IDesignComponentHelperService>();
            new Torrovio.Studio.Plugin.Services.WorkspaceMonitor(mIndex, Mock.Of<IMessageService>(), Mock.Of<Torrovio.Core.ComponentServices.IComponentDictionaryService>(),
                names.Object, Mock.Of<Torrovio.Design.Services.IAutomationDependencyService>(), Mock.Of<IDesignerIndexService>(), files.Object,
                Mock.Of<Torrovio.Design.Services.IDesignComponentDependenciesService>(), Mock.Of<Torrovio.Design.Services.IFileSupportService>(),
                Mock.Of<Torrovio.Core.Services.IEnumService>(), Mock.Of<Torrovio.Design.Services.IProjectModelCacheBridge>());
            Assert.True(mWorkspace.Open(project));

            File.WriteAllText(design, "");
            mWorkspace.AddItem(design, ItemType.File);

            files.Verify(f => f.UpdateDesignComponentName(design, "Orders"));
            names.Verify(n => n.SetName(It.Is<global::RaltaRix.Design.ComponentIdentity>(i => i.ToString() == "orders-id"), "Orders"));
        }

        // A listener of ContinueOpening that cancels closes the workspace again, and Opened is not raised.
        [Fact]
        public void CancelledOpenIsClosedAgain()
        {
            string project = SampleProject.Create(mFolder);
            bool opened = false;
            mIndex.ContinueOpening += (s, e) => e.Cancel = mIndex.GetAllFiles().Any();
            mIndex.Opened += (s, e) => opened = true;

            mWorkspace.Open(project);

            Assert.False(opened);
            Assert.Equal(WorkspaceState.Closed, mWorkspace.State);
            Assert.False(mIndex.IsOpen());
        }
    }
}
