using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.ViewModels;
using Torrovio.Deployment.Services;
using Torrovio.LegacyUpgrade.Shared.ViewModels;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Workspace;
using Torrovio.Upgrade.ViewModels;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The view models of the studio's dialogs that load without WPF, made by the container as the windows' locator makes
    /// them, given the arguments and read as the dialog service does.
    /// </summary>
    public class StudioDialogWindowsTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "DialogWindows-" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();

        public StudioDialogWindowsTests()
        {
            Directory.CreateDirectory(mFolder);
            mContainer.AddSingleton<ICommandFactory>(() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>()));
        }

        public void Dispose()
        {
            mContainer.Dispose();
            Directory.Delete(mFolder, true);
        }

        // Upgrade an old project (OldVersionUpgradeConfirmer's OldProjectUpgradeWindow): given the project's path, the
        // dialog proposes a folder of the project's name; Upgrade copies the project's folder there and the result
        // names the project in the copy, confirmed.
        [Fact]
        public void OldProjectUpgradeDialog_CopiesTheProjectsFolderAndNamesTheCopiedProject()
        {
            var project = Path.Combine(mFolder, "Old", "Bot.pProj");
            Directory.CreateDirectory(Path.GetDirectoryName(project));
            File.WriteAllText(project, "<project />");
            File.WriteAllText(Path.Combine(mFolder, "Old", "Main.automation"), "<automation />");
            var output = Path.Combine(mFolder, "Upgraded");
            mContainer.AddSingleton<ISelectionDialogService>(() => Mock.Of<ISelectionDialogService>(s => s.DefaultPath == output));
            mContainer.AddSingleton<ILogger>(() => Mock.Of<ILogger>());
            mContainer.AddSingleton<IFileService, FileService>();
            mContainer.AddSingleton<IDirectoryService, DirectoryService>();

            var dialog = mContainer.GetInstance<OldProjectUpgradeViewModel>();
            dialog.InitializeDialog(project);
            Assert.Equal(Path.Combine(output, "Bot"), dialog.OutputDirectory);
            dialog.UpgradeCommand.Execute(null);

            Assert.True(dialog.CloseWindow);
            Assert.True(dialog.Result.UpgradeConfirmed);
            Assert.Equal(Path.Combine(output, "Bot", "Bot.pProj"), dialog.Result.ProjectPath);
            Assert.True(File.Exists(Path.Combine(output, "Bot", "Main.automation")));
        }

        // Open a project whose assets an earlier version made (AssetsUpgradeMonitor's AssetsUpgradeWindow): the dialog
        // lists the root assets that do not load; one removed and one replaced through the workspace asset service leave
        // the list, and Continue then lets the project open.
        [Fact]
        public void AssetsUpgradeDialog_ListsTheAssetsThatDoNotLoadAndContinuesOnceEachIsUpdatedOrRemoved()
        {
            var valid = Path.Combine(mFolder, "Current.asset");
            var billing = Path.Combine(mFolder, "Billing.asset");
            var claims = Path.Combine(mFolder, "Claims.asset");
            var roots = new List<string> { valid, billing, claims };
            var assets = new Mock<IAssetManager>();
            assets.Setup(a => a.GetAllRootAssets()).Returns(() => roots.ToList());
            assets.Setup(a => a.GetAssetInfo(billing)).Returns(new AssetInformation { Id = "7", Name = "Billing", Version = new Version(1, 2) });
            var workspaceAssets = new Mock<IWorkspaceAssetService>();
            workspaceAssets.Setup(w => w.RemoveAsset(It.IsAny<string>())).Callback<string>(p => roots.Remove(p));
            workspaceAssets.Setup(w => w.UpdateAsset(It.IsAny<string>())).Callback<string>(p => roots.Remove(p));
            mContainer.AddSingleton(() => assets.Object);
            mContainer.AddSingleton(() => Mock.Of<IPackageLoader>(l => l.IsValidPackage(valid)));
            mContainer.AddSingleton(() => workspaceAssets.Object);

            var dialog = mContainer.GetInstance<AssetsUpgradeViewModel>();
            dialog.InitializeDialog(null);
            Assert.Equal(new[] { "Billing", "Claims" }, dialog.Assets.Select(a => a.Name));
            Assert.Equal(new Version(1, 2), dialog.Assets[0].Version);

            dialog.RemoveCommand.Execute(dialog.Assets[0]);
            workspaceAssets.Verify(w => w.RemoveAsset(billing));
            Assert.Equal(new[] { claims }, dialog.Assets.Select(a => a.Path));
            dialog.UpdateCommand.Execute(dialog.Assets[0]);
            workspaceAssets.Verify(w => w.UpdateAsset(claims));
            Assert.Empty(dialog.Assets);

            dialog.ContinueCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.True(dialog.Result);
        }

        // Upgrade a legacy solution with several main projects (LegacyUpgradeService's MainProjectSelectorWindow): the
        // dialog offers the projects' names and its result is the one picked.
        [Fact]
        public void MainProjectDialog_OffersTheMainProjectsNamesAndGivesThePickedOne()
        {
            var dialog = mContainer.GetInstance<MainProjectSelectorViewModel>();
            dialog.InitializeDialog(new List<string> { Path.Combine(mFolder, "Billing.csproj"), Path.Combine(mFolder, "Claims.csproj") });
            Assert.Equal(new[] { "Billing", "Claims" }, dialog.Projects.Select(p => p.ProjectName));

            dialog.SelectedProject = dialog.Projects[1];
            dialog.OkCommand.Execute(null);

            Assert.True(dialog.CloseWindow);
            Assert.Equal("Claims", dialog.Result);
        }
    }
}
