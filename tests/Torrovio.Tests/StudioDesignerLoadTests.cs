using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.TypeManagement;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Plugin.Services;
using Torrovio.Studio.Runtime.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Opening a file in the studio: 232's ContentProvider gives each designer a container of its own under the studio's, holding
    /// the path of the file it opens, and loads the file's component into it through 244's DesignerStackLoader. The view
    /// (ContentProvider.GetContentControl names WPF's ContentControl) does not load under Mono: the container is made as
    /// ContentProvider makes it.
    /// </summary>
    public class StudioDesignerLoadTests
    {
        [Fact]
        public void AFileOnDiskAndANewFileLoadIntoTheirDesigners_AStudioRunAsksTheWorkspaceForItsComponents() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.LoadDesigners));

        // The toolbox's tree is a drag source (the view model gives the selected item; the designer takes the drop). WPF does
        // not run under Mono: the view's compiled XAML names the drag source manager.
        [Fact]
        public void TheToolboxTreeIsADragSource()
        {
            using (var resources = new ResourceReader(typeof(DesignerPathService).Assembly.GetManifestResourceStream("Torrovio.Product.g.resources")))
            {
                var baml = (Stream)resources.Cast<DictionaryEntry>().Single(e => (string)e.Key == "254_torroviotoolbox/src/ui/views/toolboxview.baml").Value;
                Assert.Contains("Torrovio.Core.UI.DragDrop.DragDropSourceManager", new StreamReader(baml, Encoding.UTF8).ReadToEnd());
            }
        }
    }

    internal partial class StudioStart
    {
        public void LoadDesigners()
        {
            // the automation's designer view (180's AutomationView) is WPF: its file type is read from a class here
            var types = Mock.Of<ITypeAttributeDiscoveryService>(t => t.GetAttributedTypes(It.IsAny<string>(), "Torrovio.Product.dll", typeof(DesignerViewAttribute), false) == new[] { typeof(AutomationViewType) });
            mContainer.AddSingleton<IFileSupportService>(() => new FileSupportService(types, Mock.Of<ILogger>()));
            // their classes take WPF's windows and dialogs (the state change service is the studio's debugger service, the UI
            // service 193's WpfUIService): they replace them, and the load keeps them
            mContainer.AddService(typeof(IStateChangeService), Mock.Of<IStateChangeService>());
            mContainer.AddService(typeof(System.Windows.Forms.Design.IUIService), Mock.Of<System.Windows.Forms.Design.IUIService>());
            Start();
            var project = SampleProject.Create(mTemp);
            Assert.True(mContainer.GetInstance<IWorkspaceService>().Open(project));
            var main = mContainer.GetInstance<IWorkspaceIndexService>().GetFile(Path.Combine(Path.GetDirectoryName(project), "Main.pAutomation"));

            // Main from disk: its automation and its entry point; it is what the studio's components resolve to (the blocks
            // find their connectables so), and it is initialized (undo is on only then)
            var automation = Assert.IsType<Automator>(Load(d => d.Initialize(main.Path), main.Id));
            Assert.Equal(new[] { "Main", "entryPoint1" }, automation.Site.Container.Components.Cast<System.ComponentModel.IComponent>().Select(c => c.Site.Name));
            var entryPoint = automation.Site.Container.Components[1];
            Assert.Same(entryPoint, mContainer.GetInstance<IComponentIndexService>().GetInstance(entryPoint.GetUniqueId()));
            Assert.True(automation.Site.GetService<IUndoEngineService>(true).Enabled);

            // a new file (no path): its file type's loader makes an empty automation under the id
            var created = Assert.IsType<Automator>(Load(d => d.Initialize(KnownFileType.Automation), "Automator-NEW"));
            Assert.Equal("Automator-NEW", created.Site.Name);
            Assert.Single(created.Site.Container.Components);

            // a run from the studio (no package): its container takes the studio's alternative provider, which reads the workspace
            // (StudioRuntimeContainerFactory registers it before the run's load; its CreateContainer names WPF classes Mono cannot load)
            Assert.IsType<AlternativeDesignComponentProvider>(mContainer.GetInstance<IAlternativeDesignComponentProvider>());
        }

        // the designer's container, as ContentProvider makes it, loaded
        private IDesignComponent Load(System.Action<IDesignerPathService> file, string id)
        {
            var designer = mContainer.GetInstance<IDIContainerFactory>().CreateContainer(mContainer);
            designer.AddSingleton<IDesignerPathService, DesignerPathService>();
            file(designer.GetInstance<IDesignerPathService>());
            return mContainer.GetInstance<IDesignerStackLoader>().Load(designer, id);
        }

        [DesignerView(200, ".pAutomation", KnownFileType.Automation)]
        private class AutomationViewType
        {
        }
    }
}
