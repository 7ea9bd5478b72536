using System;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.TypeManagement;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Plugin.Imports;
using Torrovio.Studio.Plugin.Services;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The designer tabs (the Studio's <see cref="DesignerService"/>) on the sample project, joined as the studio joins them:
    /// the workspace explorer's open command opens a file's tab, the tab's view model tells the service its designer
    /// loaded, and the tabs follow the workspace's renames and close with it. The WPF views do not load here (Mono):
    /// a mock stands for the document tabs' view model (TabsViewModel, an <see cref="IDesignerEvents"/> subscriber)
    /// and for the view model <see cref="ContentProvider"/> makes for a tab.
    /// </summary>
    public class StudioDesignerTabsTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "tabs-" + Guid.NewGuid().ToString("N"));
        private readonly Mock<IMessageService> mMessages = new Mock<IMessageService>();
        private readonly Mock<IDesignerEvents> mTabs = new Mock<IDesignerEvents>();
        private readonly WorkspaceService mWorkspace;
        private readonly WorkspaceIndexService mIndex;
        private readonly DesignerService mDesigners;
        private readonly WorkspaceCommandService mCommands;
        private readonly WorkspaceItemModel mMain;
        private readonly WorkspaceItemModel mTest;

        public StudioDesignerTabsTests()
        {
            string project = SampleProject.Create(mFolder);
            var container = StudioServicesTests.NewContainer();
            var files = container.GetInstance<IFileService>();
            // The automation's designer view (the automation designer's AutomationView) is WPF: its file type is read from a class here.
            var types = Mock.Of<ITypeAttributeDiscoveryService>(t => t.GetAttributedTypes(It.IsAny<string>(), "Torrovio.Product.dll", typeof(DesignerViewAttribute), false) == new[] { typeof(AutomationViewType) });
            var capabilities = new CapabilitiesService(new FileSupportService(types, Mock.Of<ILogger>()), container);
            container.AddSingleton<ICapabilitiesService>(() => capabilities);
            container.AddSingleton(() => Mock.Of<IAssetManager>());
            mWorkspace = StudioServicesTests.NewWorkspaceService(container, mMessages.Object, Mock.Of<IWorkspaceEvents>(e => e.NotifyWorkspaceClosing(It.IsAny<string>()) == true));
            mIndex = new WorkspaceIndexService(mWorkspace.Subscription, mWorkspace, new WorkspaceLoaderService(container.GetInstance<IPersistenceService>(), container.GetInstance<IDirectoryService>(), new FileMatcher()), files, container);
            mDesigners = new DesignerService(Mock.Of<ILogger>(), container, new SubscriberService<IDesignerEvents>(), mIndex,
                new ContentSerializer(mIndex, container.GetInstance<IPersistenceService>(), new LegacyContentSerializer()), mMessages.Object, Mock.Of<IUIThreadInvoker>(),
                Mock.Of<IApplicationUIService>(), new SafeInvoker(), files, mWorkspace, new WorkspaceAssetCapabilitiesService(container));
            // The dialog service (the rename window's) names WPF windows, which no mock can load here; opening needs none.
            mCommands = new WorkspaceCommandService(capabilities, mDesigners, mWorkspace, mIndex, Mock.Of<IDebuggerService>(), null, Mock.Of<IWorkspaceSpecialPathService>());
            mTabs.Setup(t => t.NotifyDesignerCanClose(It.IsAny<string>())).Returns(true);
            mDesigners.Subscription.SubscribeEvents(mTabs.Object);

            Assert.True(mWorkspace.Open(project));
            mMain = mWorkspace.Model.GetItem(Path.Combine(Path.GetDirectoryName(project), "Main.pAutomation"));
            mTest = mWorkspace.Model.GetItem(Path.Combine(Path.GetDirectoryName(project), "MainTest.pAutomation"));
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        // Two files opened from the explorer are two tabs, the last one active; the tab the user picks is followed,
        // and a file opened again only activates its tab. A tab opened in the background (the plug-in's OpenDesigner,
        // activate false) is active while it loads and gives the active tab back once loaded.
        [Fact]
        public void OpenedFilesAreTabs_TheActiveOneIsFollowed_ABackgroundOpenGivesTheActiveTabBack()
        {
            Assert.True(mCommands.CanOpen(mMain));
            Assert.True(mCommands.Open(mMain));
            Loaded(mMain.Path);
            Assert.True(mCommands.Open(mTest));
            Loaded(mTest.Path);
            Assert.Equal(new[] { mMain.Path, mTest.Path }, mDesigners.GetFiles());
            Assert.Equal(mTest.Path, mDesigners.GetActiveDesigner().Path);
            Assert.True(mDesigners.IsDesignerOpen(mIndex.GetFile(mMain.Path).Id));

            mDesigners.NotifyActivated(mMain.Path);
            Assert.Equal(mMain.Path, mDesigners.GetActiveFileName());
            mDesigners.NotifyActivated(mTest.Path);
            Assert.True(mCommands.Open(mMain));
            Assert.Equal(mMain.Path, mDesigners.GetActiveFileName());
            Assert.Equal(2, mDesigners.GetFiles().Count());
            mTabs.Verify(t => t.NotifyDesignerOpening(mMain.Path, false, true), Times.Once);

            Assert.True(mDesigners.Close(mTest.Path, true));
            Assert.False(mDesigners.IsDesignerOpen(mIndex.GetFile(mTest.Path).Id));
            Assert.True(mDesigners.OpenDesigner(mIndex.GetFile(mTest.Path).Id, false));
            mTabs.Verify(t => t.NotifyDesignerOpening(mTest.Path, false, false));
            Assert.Equal(mTest.Path, mDesigners.GetActiveFileName());
            Loaded(mTest.Path);
            Assert.Equal(mMain.Path, mDesigners.GetActiveFileName());
            Assert.Equal(new[] { mMain.Path, mTest.Path }, mDesigners.GetFiles());
        }

        // A copy of an open automation added to the project has its Id: its tab is refused with a message. An open file
        // renamed in the workspace keeps its tab under the new name. Closing the workspace with a modified tab asks once:
        // Cancel keeps the workspace and its tabs, No closes them all.
        [Fact]
        public void ASecondFileWithTheSameIdIsRefused_TabsFollowARenameAndCloseWithTheWorkspace()
        {
            mCommands.Open(mMain);
            Loaded(mMain.Path);
            mCommands.Open(mTest);
            Loaded(mTest.Path);
            string copy = Path.Combine(Path.GetDirectoryName(mMain.Path), "MainCopy.pAutomation");
            File.Copy(mMain.Path, copy);
            var copied = mWorkspace.AddItem(copy, ItemType.File);
            Assert.Equal(mIndex.GetFile(mMain.Path).Id, mIndex.GetFile(copy).Id);

            Assert.False(mCommands.Open(copied));
            mMessages.Verify(m => m.ShowMessage("A designer with the same Id is already open, path to open designer:\n\n" + mMain.Path));
            Assert.Equal(new[] { mMain.Path, mTest.Path }, mDesigners.GetFiles());

            mDesigners.NotifyActivated(mMain.Path);
            string renamed = Path.Combine(Path.GetDirectoryName(mMain.Path), "Checks.pAutomation");
            mWorkspace.RenameItem(mTest, renamed);
            Assert.Equal(new[] { mMain.Path, renamed }, mDesigners.GetFiles());
            Assert.Equal(new[] { renamed, mMain.Path }, mDesigners.GetOpenDesigners().Select(d => d.Path));

            mTabs.Setup(t => t.NotifyDesignerCanClose(mMain.Path)).Returns(false);
            bool cancel = true;
            mMessages.Setup(m => m.ShowMessageConfirmation("Save changes to 1 modified file(s)?", out cancel)).Returns(false);
            Assert.False(mWorkspace.Close());
            Assert.Equal(2, mDesigners.GetFiles().Count());

            cancel = false;
            mMessages.Setup(m => m.ShowMessageConfirmation("Save changes to 1 modified file(s)?", out cancel)).Returns(false);
            Assert.True(mWorkspace.Close());
            Assert.False(mDesigners.AnyOpenDesigners());
            Assert.Null(mDesigners.GetActiveFileName());
            mTabs.Verify(t => t.NotifyDesignerClosed(renamed));
            mTabs.Verify(t => t.NotifyDesignerClosed(mMain.Path));
        }

        // The active tab's file renamed in the workspace: the tab stays the active one, under its new name.
        [Fact]
        public void TheActiveTabRenamedStaysActiveUnderItsNewName()
        {
            mCommands.Open(mMain);
            Loaded(mMain.Path);
            string renamed = Path.Combine(Path.GetDirectoryName(mMain.Path), "Start.pAutomation");
            mWorkspace.RenameItem(mMain, renamed);
            Assert.Equal(renamed, mDesigners.GetActiveFileName());
        }

        // The plug-ins' designer shell (the studio plug-in's DesignerShell) on the tabs: a file's designer opened, closing and closed is
        // told by the file's id. Its constructor makes a UI invoke control, so it runs in a domain of its own.
        [Fact]
        public void ThePluginsDesignerShellTellsOfADesignerOpenedClosingAndClosed() => StudioStartTests.RunInOwnDomain(typeof(StudioDesignerTabsTests), nameof(DesignerShellFollowsTheTabs));

        public void DesignerShellFollowsTheTabs()
        {
            var shell = new Torrovio.Studio.Plugin.RaltaRixServices.DesignerShell(mDesigners, Mock.Of<Torrovio.Core.ComponentServices.IDesignComponentLoader>(),
                Mock.Of<IStateChangeService>(), Mock.Of<IUIThreadInvoker>(), null, Mock.Of<Torrovio.RaltaRix.Design.IGlobalComponentChangeService>(),
                Mock.Of<System.ComponentModel.Design.ITypeResolutionService>(), Mock.Of<Torrovio.Core.AssemblyServices.IAssemblyHelperService>());
            var events = new System.Collections.Generic.List<string>();
            shell.DesignerOpened += (s, e) => events.Add("opened " + e.Id);
            shell.DesignerClosing += (s, e) => events.Add("closing " + e.Id);
            shell.DesignerClosed += (s, e) => events.Add("closed " + e.Id);

            mCommands.Open(mMain);
            Loaded(mMain.Path);
            Assert.True(mDesigners.Close(mMain.Path, true));
            string id = mIndex.GetFile(mMain.Path).Id;
            Assert.Equal(new[] { "opened " + id, "closing " + id, "closed " + id }, events);
        }

        // What DesignerViewModel does once its view loaded: the view model ContentProvider made is handed to the service.
        private void Loaded(string path)
        {
            var id = mIndex.GetFile(path).Id;
            mDesigners.NotifyOpened(path, Mock.Of<IContentProviderViewModel>(v => v.Id == id && v.Data == (object)path));
        }

        [DesignerView(200, ".pAutomation", KnownFileType.Automation)]
        private class AutomationViewType
        {
        }
    }
}
