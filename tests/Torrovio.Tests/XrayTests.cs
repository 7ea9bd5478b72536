using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Services;
using Torrovio.Remoting;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.DotNet;
using Torrovio.Xray.Service;
using Xunit;

namespace Torrovio.Tests
{
    public class XrayTests
    {
        /// <summary>A virtual control container of a given process, whose initialization the test raises.</summary>
        private sealed class TestContainer : VirtualControlContainer
        {
            private readonly IWindowsProcess mProcess;
            private readonly ulong mObjectId;

            public TestContainer(IWindowsProcess process, ulong objectId)
            {
                mProcess = process;
                mObjectId = objectId;
            }

            public override IWindowsProcess Process => mProcess;

            public override IpcUri Uri => new IpcUri(1, 1, 1, mObjectId);

            public void RaiseInitialized() => OnInitialized(EventArgs.Empty);

            public override ITarget GetVirtualTarget(IpcUri uri, out bool isEnqueued)
            {
                isEnqueued = false;
                return uri.ObjectId == mObjectId ? this : null;
            }
        }

        /// <summary>Project Xray content held in memory.</summary>
        private sealed class MemoryContent : IProjectXrayContentBridgeService
        {
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            public string GetContent(string relativePath) => Files.TryGetValue(relativePath, out var c) ? c : null;
            public void SetContent(string relativePath, string content) => Files[relativePath] = content;
            public void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true) => Files[relativePathDest] = Files[relativePathSource];
            public void DeleteContent(string relativePath) => Files.Remove(relativePath);
            public bool RelativeFileExists(string relativePath) => Files.ContainsKey(relativePath);
            public bool RelativePathExists(string relativePath) => true;
            public void CreateRelativePath(string relativePath) { }
            public IList<string> GetContentFileNames(string relativePath) => Files.Keys.ToList();
            public string GetImportTADFileName(string originalTadFileName, string importTadFileName) => importTadFileName;
            public string GetTADContent(string tadFileName) => GetContent(tadFileName);
            public string GetCompressedContent(string filePath) => GetContent(filePath);
            public void SetCompressedContent(string filePath, string content) => SetContent(filePath, content);
        }

        private static Mock<IWindowsProcess> Process(string name)
        {
            var process = new Mock<IWindowsProcess> { DefaultValue = DefaultValue.Mock };
            process.Setup(p => p.Name).Returns(name);
            return process;
        }

        private static void Created(Mock<IRunningTargetListService<VirtualControlContainer>> list, VirtualControlContainer container)
            => list.Raise(l => l.TargetCreated += null, new TargetEventArgs(container));

        [Fact]
        public void VirtualProviderKeepsOneApplicationPerProcessAndAnnouncesItWhenAContainerInitializes()
        {
            var list = new Mock<IRunningTargetListService<VirtualControlContainer>>();
            var provider = new VirtualXrayApplicationProvider();
            provider.AddContainerListService(list.Object);
            var announced = new List<object>();
            provider.ApplicationCreated += (s, e) => announced.Add(e.Target);

            var notepad = Process("notepad.exe");
            var first = new TestContainer(notepad.Object, 10);
            var second = new TestContainer(notepad.Object, 11);
            var other = new TestContainer(Process("calc.exe").Object, 20);
            Created(list, first);
            Created(list, second);
            Created(list, other);

            var apps = provider.GetXrayApplications(false);
            Assert.Equal(2, apps.Count);
            Assert.Empty(announced);

            second.RaiseInitialized();
            first.RaiseInitialized();
            var app = Assert.Single(announced);
            var xrayApp = Assert.IsAssignableFrom<IXrayApplication>(app);
            Assert.True(xrayApp.IsApplicationInitialized);
            Assert.Equal("notepad", xrayApp.ApplicationName);

            // The application finds a target in any of its containers, until that container is gone.
            Assert.Same(first, xrayApp.XrayGetTarget(first.Uri));
            Assert.Same(second, xrayApp.XrayGetTarget(second.Uri));
            ((VirtualXrayApplication)xrayApp).ContainerDestroyed(first);
            Assert.Null(xrayApp.XrayGetTarget(first.Uri));
            Assert.Null(xrayApp.XrayGetTarget(other.Uri));
        }

        [Fact]
        public void VirtualProviderDropsAnApplicationWhenItsProcessEndsAndThenStopsListening()
        {
            var list = new Mock<IRunningTargetListService<VirtualControlContainer>>();
            var provider = new VirtualXrayApplicationProvider();
            provider.AddContainerListService(list.Object);
            var destroyed = new List<object>();
            provider.ApplicationDestroyed += (s, e) => destroyed.Add(e.Target);

            var notepad = Process("notepad.exe");
            Created(list, new TestContainer(notepad.Object, 10));
            var app = provider.GetXrayApplications(false).Single();

            notepad.Raise(p => p.Destroyed += null, EventArgs.Empty);
            Assert.Same(app, Assert.Single(destroyed));
            Assert.Empty(provider.GetXrayApplications(false));

            // With no application left the provider unsubscribed: new containers go unseen until it is added again.
            Created(list, new TestContainer(Process("calc.exe").Object, 20));
            Assert.Empty(provider.GetXrayApplications(false));
            provider.AddContainerListService(list.Object);
            Created(list, new TestContainer(Process("calc.exe").Object, 20));
            Assert.Single(provider.GetXrayApplications(false));
        }

        [Fact]
        public void ApplicationsServiceListsEveryProvidersApplicationsAndPassesOnTheirEvents()
        {
            var service = new XrayApplicationsService();
            var list = new Mock<IRunningTargetListService<VirtualControlContainer>>();
            var provider = new VirtualXrayApplicationProvider();
            provider.AddContainerListService(list.Object);
            var web = new Mock<IXrayApplicationProvider>();
            var webApp = new Mock<IXrayApplication>().Object;
            web.Setup(p => p.GetXrayApplications(true)).Returns(new List<IXrayApplication> { webApp });

            service.AddApplicationProvider(provider);
            service.AddApplicationProvider(web.Object);
            service.AddApplicationProvider(new VirtualXrayApplicationProvider());
            Assert.Same(provider, service.GetApplicationProvider(typeof(VirtualXrayApplicationProvider)));
            Assert.Null(service.GetApplicationProvider(typeof(XrayApplicationsService)));

            var created = new List<object>();
            service.ApplicationCreated += (s, e) => created.Add(e.Target);
            var container = new TestContainer(Process("notepad.exe").Object, 10);
            Created(list, container);
            container.RaiseInitialized();

            var apps = service.GetXrayApplications(true);
            Assert.Equal(2, apps.Count);
            Assert.Contains(webApp, apps);
            Assert.Same(apps.Single(a => a != webApp), Assert.Single(created));
        }

        [Fact]
        public void ALoadedGhostDatabaseLinksParentsAndGraphVerticesToTheLoadedGhosts()
        {
            GhostList.Clear();
            var container = new Ghost { TorrovioId = 5000, ParentId = Ghost.RootGhost.TorrovioId, ControlRect = new ControlRect(10, 20, 100, 50) };
            var child = new Ghost { TorrovioId = 5001, ParentId = 5000 };
            var graph = new Graph();
            Vertex byName = graph.AddVertex("Name");
            Vertex ghostVertex = graph.AddVertex(child);
            graph.AddEdge(graph.RootVertex, new Edge(graph.RootVertex, byName, "Button", 1));
            graph.AddEdge(byName, new Edge(byName, ghostVertex, "OK", 2));
            container.Graph = graph;

            var content = new MemoryContent();
            var loader = new FileDataLoader<GhostListWithChecksum>(content);
            loader.SaveData(new GhostListWithChecksum { Database = new List<Ghost> { container, child }, Version = 3 }, @"_xray_\db.xrayDb");

            List<Ghost> loaded = GhostListJsonUtility.InitializeGhostList(loader, @"_xray_\db.xrayDb");

            Ghost loadedContainer = loaded.Single(g => g.TorrovioId == 5000);
            Ghost loadedChild = loaded.Single(g => g.TorrovioId == 5001);
            Assert.Same(loadedContainer, loadedChild.Parent);
            Assert.Same(Ghost.RootGhost, loadedContainer.Parent);
            Assert.Same(loadedChild, Assert.Single(GhostList.GetChildren(loadedContainer)));
            Assert.Equal(3u, GhostList.Version);

            // The saved rectangle still holds the controls inside it, and no control reaching past it.
            Assert.True(loadedContainer.ControlRect.Contains(new ControlRect(12.4, 22, 98, 48)));
            Assert.False(loadedContainer.ControlRect.Contains(new ControlRect(12, 22, 99, 48)));
            Assert.False(new ControlRect(12, 22, 10, 10).Contains(loadedContainer.ControlRect));

            Graph loadedGraph = loadedContainer.Graph;
            Assert.Equal(3, loadedGraph.VertexCount());
            Assert.Equal(2, loadedGraph.EdgeCount());
            Assert.True(loadedGraph.UsesAttribute("Button", "Name"));
            Assert.Same(loadedChild, loadedGraph.GetGhost("Type═Button♦Name═OK"));
            GhostList.Clear();
        }

        [Fact]
        public void TheConfigurationOfAMasterIsSavedWhereItsGuidFindsIt()
        {
            var content = new MemoryContent();
            XrayMaster master = XrayMaster.Open(content, @"_xray_\3f2a.notepad.xray", true);

            Assert.True(XrayConfig.SaveState(master, new XrayConfigState { Enabled = false, Frameworks = new List<XrayFramework>(), AdapterChecksums = new Dictionary<string, string> { ["a"] = "1" } }));

            Assert.True(content.RelativeFileExists(@"_xray_\3f2a.xrayConfig"));
            Assert.True(XrayConfig.LoadStateByGuid(content, "3f2a", out XrayConfigState state));
            Assert.False(state.Enabled);
            Assert.Equal("1", state.AdapterChecksums["a"]);
        }

        [Fact]
        public void AMastersFilesTakeItsGuidAndItsStagedGhostDatabaseIsPromotedOverItsOwn()
        {
            var content = new MemoryContent();
            content.SetContent(@"_xray_\3f2a.notepad.xray", "{}");
            content.SetContent(@"_xray_\3f2a.xrayConfig", "{}");
            XrayMaster master = XrayMaster.Open(content, @"_xray_\3f2a.notepad.xray", false);

            Assert.Equal("3f2a", master.XrayGuid);
            Assert.Equal("notepad", master.XrayShortIdentifier);
            Assert.Equal(@"_xray_\3f2a.xrayTad", master.TypeAttributeDictionaryFile);
            Assert.Equal(new[] { @"_xray_\3f2a.notepad.xray" }, XrayMaster.GetAllXrayMasterFiles(content));

            master.PromoteStagingToMaster(); // nothing staged: no database appears
            Assert.False(content.RelativeFileExists(master.ObjectIdentificationDatabaseFile));

            content.SetContent(master.StagingObjectIdentificationDatabaseFile, "ghosts");
            master.PromoteStagingToMaster();
            Assert.Equal("ghosts", content.GetCompressedContent(@"_xray_\3f2a.xrayDb.gz"));
            Assert.False(content.RelativeFileExists(@"_xray_\3f2a.xrayDb.staging"));
        }

        public class XrayControl { }
        public class XrayForm : XrayControl { }
        public class XrayButton : XrayControl { public string Text { get; set; } }

        [Fact]
        public void TheBrokersXraySideKeepsAGhostAControlOfALoadedFormAndSavesThemWhenTheLastFormCloses()
        {
            GhostList.Clear();
            var content = new MemoryContent();
            XrayMaster master = XrayMaster.Open(content, @"_xray_\7c1d.app.xray", true);
            var tad = new TypeAttributeDictionary();
            tad.AddType(typeof(XrayForm).FullName, string.Empty);
            tad.AddType(typeof(XrayButton).FullName, string.Empty).AttributeCollectionDictionary["Text"] = new PropertyTypeAttribute("Text") { Weight = 1 };
            new FileDataLoader<TypeAttributeDictionary>(content).SaveData(tad, master.TypeAttributeDictionaryFile);

            var form = new XrayForm();
            var button = new XrayButton { Text = "OK" };
            var broker = new Mock<IFrameworkServices> { DefaultValue = DefaultValue.Mock };
            broker.Setup(b => b.FrameworkName).Returns("XrayMainTest");
            broker.Setup(b => b.XrayOperationModes).Returns(XrayOperationModes.SelfHealPerApp);
            broker.Setup(b => b.GetAutomationObjectId(It.IsAny<object>())).Returns((object o) => o == form ? 1ul : 2ul);
            broker.Setup(b => b.GetUri(It.IsAny<object>())).Returns(new IpcUri(1, 1, 1));
            broker.Setup(b => b.HasChildControls(form)).Returns(true);
            broker.Setup(b => b.GetChildControls(form)).Returns(new object[] { button, "not a control of the base type" });

            XrayMain.InitializeControlIdentification(broker.Object, master);
            XrayMain.FormLoaded(form, typeof(XrayControl), broker.Object);

            Assert.True(XrayMain.GhostExists(form) && XrayMain.GhostExists(button));
            Assert.Same(XrayMain.GetGhost(form), XrayMain.GetGhost(button).Parent);
            Assert.True(XrayMain.TryGetCachedAttributeValue(button, "Text", out _));
            Assert.False(XrayMain.TryGetCachedAttributeValue(button, "Width", out _));

            XrayMain.FormClosed(form, true, broker.Object);

            Assert.False(XrayMain.GhostExists(form)); // the instance left its ghost, the ghost stays to identify it again
            Assert.Equal(3, GhostList.GetAllGhosts().Count); // the root, the form and the button
            var saved = new FileDataLoader<GhostListWithChecksum>(content);
            List<Ghost> reloaded = GhostListJsonUtility.InitializeGhostList(saved, master.StagingObjectIdentificationDatabaseFile);
            Assert.Equal(new[] { typeof(XrayForm).FullName, typeof(XrayButton).FullName }, reloaded.Select(g => g.RealTypeName).OrderBy(n => n.Length));
            GhostList.Clear();
        }

        [Fact]
        public void ALayeredDictionaryKeepsTheMainFilesAttributesOfATypeItsImportAlsoHas()
        {
            var content = new MemoryContent();
            var loader = new LayeredFileDataLoader<TypeAttributeDictionary>(content);
            var import = new TypeAttributeDictionary();
            import.AddType(typeof(XrayButton).FullName, string.Empty).AttributeCollectionDictionary["Text"] = new PropertyTypeAttribute("Text") { Weight = 1 };
            loader.SaveData(import, @"_xray_\base.xrayTad");
            var main = new TypeAttributeDictionary { Import = @"_xray_\base.xrayTad" };
            main.AddType(typeof(XrayButton).FullName, string.Empty).AttributeCollectionDictionary["Name"] = new PropertyTypeAttribute("Name") { Weight = 2 };
            loader.SaveData(main, @"_xray_\main.xrayTad");

            TypeAttributeDictionary merged = loader.LoadData(@"_xray_\main.xrayTad");

            Assert.Equal(new[] { "Name", "Text" }, merged.TypeAttributes[typeof(XrayButton).FullName].AttributeCollectionDictionary.Keys.OrderBy(k => k));
        }

        /// <summary>An object with an intrinsic written by the intrinsic converter, and a property after it.</summary>
        private sealed class IntrinsicHolder
        {
            [Newtonsoft.Json.JsonConverter(typeof(IntrinsicConverter<int>))]
            public Intrinsic<int> Position { get; set; }

            public int Index { get; set; }
        }

        [Fact]
        public void AChangedIntrinsicIsWrittenAsNullAndTheObjectStaysValidJson()
        {
            var holder = new IntrinsicHolder { Position = new Intrinsic<int> { Value = 3, Changed = true }, Index = 1 };

            Assert.Equal("{\"Position\":null,\"Index\":1}", Newtonsoft.Json.JsonConvert.SerializeObject(holder));
        }
    }
}
