using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using Torrovio.Applications.Design.Services;
using Torrovio.Deployment;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Xunit;

namespace Torrovio.Tests
{
    public class StudioRecordingTests
    {
        [Fact]
        public void TargetDesignerVerbService_GivesTheVerbsOfTheTargetsDesignerOnceInitialized()
        {
            var target = Mock.Of<ITarget>();
            var verbs = new DesignerVerbCollection { new DesignerVerb("&Highlight", (s, e) => { }), new DesignerVerb("View query", (s, e) => { }) };
            var designer = Mock.Of<ITargetDesigner>(d => d.Verbs == verbs);
            var container = Mock.Of<ITargetDesignerContainer>(c => c.GetDesigner(target) == designer);
            var service = new TargetDesignerVerbService();
            var initialized = 0;
            service.Initialized += (s, e) => initialized++;

            Assert.Throws<InvalidOperationException>(() => service.GetVerbs(target));
            Assert.Throws<ArgumentNullException>(() => service.Initialize(container, null));

            service.Initialize(container, new ComponentIdentity("adapter1"));

            Assert.Equal(1, initialized);
            Assert.Equal(new[] { "&Highlight", "View query" }, service.GetVerbs(target).Select(v => v.Text));
            Assert.Empty(service.GetVerbs(Mock.Of<ITarget>()));
        }

        [Fact]
        public void WorkspaceAssetService_CopiesAnOutsideAssetUnderAFreeNameAndAddsItToTheWorkspace()
        {
            var folder = Path.Combine(Path.GetTempPath(), "srecording_" + Guid.NewGuid().ToString("N"));
            var assets = Path.Combine(folder, "Project", "Assets");
            Directory.CreateDirectory(assets);
            try
            {
                var outside = Path.Combine(folder, "Invoices" + DeploymentConsts.ASSET_EXTENSION);
                File.WriteAllText(outside, "asset");
                File.WriteAllText(Path.Combine(assets, "Invoices" + DeploymentConsts.ASSET_EXTENSION), "older");
                var assetManager = Mock.Of<IAssetManager>(m => m.GetAssetsFolder() == assets);
                var workspace = new Mock<IWorkspaceService>();
                var service = new WorkspaceAssetService(null, assetManager, workspace.Object, new FileService(Mock.Of<ILogger>()));

                service.AddAsset(outside);
                var inside = Path.Combine(assets, "Invoices1" + DeploymentConsts.ASSET_EXTENSION);
                service.AddAsset(inside);

                Assert.Equal("asset", File.ReadAllText(inside));
                Assert.Equal(2, Directory.GetFiles(assets).Length);
                workspace.Verify(w => w.AddItem(inside, ItemType.File), Times.Exactly(2));
                Assert.Throws<FileNotFoundException>(() => service.AddAsset(Path.Combine(folder, "Missing" + DeploymentConsts.ASSET_EXTENSION)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
