using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.TypeManagement;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Plugin.Services;
using Torrovio.Studio.Runtime.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Opening a file in the studio: the Studio's ContentProvider gives each designer a container of its own under the studio's, holding
    /// the path of the file it opens, and loads the file's component into it through the studio plug-in's DesignerStackLoader. The view
    /// (ContentProvider.GetContentControl names WPF's ContentControl) does not load under Mono: the container is made as
    /// ContentProvider makes it.
    /// </summary>
    public class StudioDesignerLoadTests
    {
        [Fact]
        public void AFileOnDiskAndANewFileLoadIntoTheirDesigners_AStudioRunAsksTheWorkspaceForItsComponents() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.LoadDesigners));

        [Fact]
        public void ADesignersSiteAnswersTheTargetFactoriesOfItsHost() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.ServeTargetFactories));

        [VerbFact]
        public void ADesignersSiteServesTheVerbsOfItsSelection() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.ServeDesignerVerbs));

        /// <summary>The designer verb service's interface names WPF's Visibility: where WPF is missing (Mono) no class of it
        /// loads, the designer's container holds none and the facts about it are skipped.</summary>
        internal static readonly string sWithoutWpf = System.Type.GetType("System.Windows.Visibility, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null
            ? "the designer verb service names WPF's Visibility; this runtime has no WPF" : null;

        public sealed class VerbFactAttribute : FactAttribute
        {
            public VerbFactAttribute() { Skip = sWithoutWpf; }
        }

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
            var main = OpenSampleProject();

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

        // The Studio started, the sample project (or the one newProject makes in the started studio) open: its Main.
        private FileInformation OpenSampleProject(System.Func<string> newProject = null, params System.Type[] views)
        {
            // the automation's and the global container's designer views (the automation designer's AutomationView, the global container designer's GlobalContainerView) are
            // WPF: their file types are read from classes here (and those of the views given)
            var types = Mock.Of<ITypeAttributeDiscoveryService>(t => t.GetAttributedTypes(It.IsAny<string>(), "Torrovio.Product.dll", typeof(DesignerViewAttribute), false) == new[] { typeof(AutomationViewType), typeof(GlobalContainerViewType) }.Concat(views).ToArray());
            mContainer.AddSingleton<IFileSupportService>(() => new FileSupportService(types, Mock.Of<ILogger>()));
            // their classes take WPF's windows and dialogs (the state change and debugger services are the studio's debugger
            // service, the UI service the core's WpfUIService, the designer tabs service the tabs' view model): they replace them, and the
            // load keeps them
            mContainer.AddService(typeof(IStateChangeService), Mock.Of<IStateChangeService>(s => s.State == ShellState.Idle));
            mContainer.AddService(typeof(Torrovio.Studio.Services.IDesignerTabsService), Mock.Of<Torrovio.Studio.Services.IDesignerTabsService>());
            mContainer.AddService(typeof(IDebuggerService), Mock.Of<IDebuggerService>());
            mContainer.AddService(typeof(System.Windows.Forms.Design.IUIService), Mock.Of<System.Windows.Forms.Design.IUIService>());
            Start();
            var project = newProject?.Invoke() ?? SampleProject.Create(mTemp);
            Assert.True(mContainer.GetInstance<IWorkspaceService>().Open(project));
            return mContainer.GetInstance<IWorkspaceIndexService>().GetFile(Path.Combine(Path.GetDirectoryName(project), "Main.pAutomation"));
        }

        // the designer's container, as ContentProvider makes it, loaded; the file holds its component (the save writes it)
        private IDesignComponent Load(System.Action<IDesignerPathService> file, string id)
        {
            var designer = mContainer.GetInstance<IDIContainerFactory>().CreateContainer(mContainer);
            designer.AddSingleton<IDesignerPathService, DesignerPathService>();
            file(designer.GetInstance<IDesignerPathService>());
            var designComponent = mContainer.GetInstance<IDesignerStackLoader>().Load(designer, id);
            designer.AddService(typeof(ITargetFactoryService), new TargetFactoryService(designComponent.Site.Container));
            if (StudioDesignerLoadTests.sWithoutWpf == null)
            {
                designer.AddSingleton<IDesignerVerbService, DesignerVerbService>();
                designer.GetInstance<IDesignerVerbService>().Initialize(designComponent, designComponent);
            }
            mContainer.GetInstance<IWorkspaceIndexService>().UpdateData(designer.GetInstance<IDesignerPathService>().Path, designComponent, designer);
            return designComponent;
        }

        // Main open in its designer: its site answers the verb service of the designer's container, which follows the
        // selection. Selecting an item (as the global container's view model does) gives its designer's verbs;
        // InvokeDefaultAction (the global container's double click) runs its default action, here its verb; OnRefresh (as
        // the application designers' Interrogate does) reads the verbs again; InvokeVerb runs a verb by its number.
        public void ServeDesignerVerbs()
        {
            var main = OpenSampleProject();
            var automation = Load(d => d.Initialize(main.Path), main.Id);
            var verbs = automation.Site.GetService<IDesignerVerbService>(false);
            var events = new List<string>();
            verbs.Initialized += (s, e) => events.Add("Initialized");
            verbs.Refreshed += (s, e) => events.Add("Refreshed");

            var item = (Item)Add(automation, typeof(Item), "item1");
            automation.Site.GetService<ISelectionService>(true).SetSelectedComponents(new[] { item });
            Assert.Equal(new[] { "Run item1 (0)" }, verbs.Verbs.Select(v => v.Text));
            verbs.InvokeDefaultAction();
            verbs.OnRefresh();
            Assert.Equal(new[] { "Run item1 (1)" }, verbs.Verbs.Select(v => v.Text));
            Assert.Equal(new[] { "Initialized", "Refreshed" }, events);
            verbs.InvokeVerb(1);
            Assert.Equal(2, item.Runs);
        }

        // Main open in its designer: any site of the designer answers the target factories among its host's components, as
        // an adapter's does (no adapter designer loads under Mono: the Windows adapter has none here, the text adapter's takes
        // the core's WPF UI service).
        public void ServeTargetFactories()
        {
            var main = OpenSampleProject();
            var automation = Load(d => d.Initialize(main.Path), main.Id);
            var factories = automation.Site.GetService<ITargetFactoryService>(true);
            Assert.Empty(factories.Factories);
            var factory = Add(automation, typeof(WindowsTargetFactory), "factory1");
            Assert.Equal(new[] { factory }, factory.Site.GetService<ITargetFactoryService>(true).Factories);
        }

        // a component added to the design component's host, undo off (the undo unit serializes what is added, and the serializer
        // refuses a design component other than the root: in the studio adapters are not added to an automation so)
        private static IComponent Add(IDesignComponent designComponent, System.Type type, string name)
        {
            designComponent.Site.GetService<IUndoEngineService>(true).Enabled = false;
            return designComponent.Site.GetService<IDesignerHost>(true).CreateComponent(type, name);
        }

        [DesignerView(200, ".pAutomation", KnownFileType.Automation)]
        private class AutomationViewType
        {
        }

        [DesignerView(50, ".pGlobals", KnownFileType.GlobalContainer)]
        private class GlobalContainerViewType
        {
        }

        // an item whose designer has one verb, which runs it, and runs it as its default action
        [Designer(typeof(ItemDesigner))]
        private class Item : System.ComponentModel.Component
        {
            public int Runs { get; set; }
        }

        private class ItemDesigner : ComponentDesigner
        {
            public override DesignerVerbCollection Verbs => new DesignerVerbCollection(new[] { new DesignerVerb($"Run {Component.Site.Name} ({((Item)Component).Runs})", (s, e) => ((Item)Component).Runs++) });

            public override void DoDefaultAction() => Verbs[0].Invoke();
        }
    }
}
