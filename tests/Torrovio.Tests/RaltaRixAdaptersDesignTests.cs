using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using Moq;
using Newtonsoft.Json;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Xray;
using RaltaRix.Services;
using Torrovio.RaltaRix.Applications.Models;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersDesignTests
    {
        [Fact]
        public void FactorySearchMatchesModuleAndVersionByTheirMatchModes()
        {
            File.WriteAllText(TargetFactoryConfigurationCache.CachePath,
                "<Cache version='1.0'><Factories>" +
                "<Factory file='a.dll' type='A.Note,a' description='Note' module='notepad.exe' moduleMatchMode='Simple' allowManualAssociation='False' invokeAfterAll='False' />" +
                "<Factory file='b.dll' type='B.Calc,b' description='Calc' module='calc*' moduleMatchMode='Wildcard' version='2.*' versionMatchMode='Wildcard' allowManualAssociation='False' invokeAfterAll='False' />" +
                "</Factories><Translators /></Cache>");
            try
            {
                TargetFactoryConfigurationCache.Initialize(null, null);
                Assert.Equal(new[] { "Note" }, TargetFactoryConfigurationCache.SearchFactories("NOTEPAD.EXE", null).Select(f => f.Description));
                Assert.Equal(new[] { "Calc" }, TargetFactoryConfigurationCache.SearchFactories("calc.exe", new Version(2, 1)).Select(f => f.Description));
                Assert.Empty(TargetFactoryConfigurationCache.SearchFactories("calc.exe", new Version(3, 0)));
                Assert.Equal(2, TargetFactoryConfigurationCache.AllFactories.Count);
            }
            finally
            {
                File.Delete(TargetFactoryConfigurationCache.CachePath);
            }
        }

        [Fact]
        public void TabStripWorksItsTargetAndTakesNoOtherKindOfTarget()
        {
            var tabStrip = new TabStrip();
            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => tabStrip.SelectedIndex);
            Assert.Throws<NotSupportedException>(() => tabStrip.Initialize(new Mock<IRadioButtonTarget>().Object));

            var target = new Mock<ITabStripTarget>();
            target.Setup(t => t.Tabs).Returns(new[] { "General", "Advanced" });
            target.SetupProperty(t => t.SelectedIndex, 0);
            tabStrip.Initialize(target.Object);
            tabStrip.SelectedIndex = 1;
            Assert.Equal(1, target.Object.SelectedIndex);
            Assert.Equal(new[] { "General", "Advanced" }, tabStrip.Tabs);

            var changed = new System.Threading.ManualResetEventSlim();
            tabStrip.SelectedIndexChanged += (s, e) => changed.Set();
            target.Raise(t => t.SelectedIndexChanged += null, EventArgs.Empty);
            Assert.True(changed.Wait(5000));
        }

        [Fact]
        public void CapturedMatchStatesGetNamesAndIdsAndLoseRemovedComponents()
        {
            IMatchStateControl control = new TabStrip();
            control.RemoveMatchState("child");
            Assert.Null(((ControlBase)control).MatchStates);

            var first = new RootMatchState { CompId = "root" };
            first.AddChildMatchState(new MatchState { CompId = "child", Matched = true });
            control.AddMatchState(first);
            control.AddMatchState(new RootMatchState { CompId = "root" });

            var saved = JsonConvert.DeserializeObject<MatchStateDictionary>(((ControlBase)control).MatchStates);
            Assert.Equal(new[] { "MatchState1", "MatchState2" }, saved.MatchStates.Select(m => m.FriendlyName));
            Assert.All(saved.MatchStates, m => Assert.False(string.IsNullOrEmpty(m.Id)));
            Assert.Single(saved.MatchStates[0].ChildMatchStates);

            control.RemoveMatchState("child");
            Assert.Empty(control.GetMatchStates().MatchStates[0].ChildMatchStates);
        }

        [Fact]
        public void ControlDesignerOffersMatchStateViewingButNoCaptureBeforeTheControlIsMatched()
        {
            var designer = new ControlDesigner();
            designer.Initialize(new TabStrip());
            string[] verbs = designer.Verbs.Cast<DesignerVerb>().Select(v => v.Text).ToArray();
            Assert.Contains("View Match States", verbs);
            Assert.DoesNotContain("Capture Match State", verbs);
            Assert.DoesNotContain("Get Screenshot", verbs);

            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => new ControlDesigner().Initialize(new System.ComponentModel.Component()));
        }

        private sealed class Pinger : System.ComponentModel.Component
        {
            public event EventHandler Ping;
            public int Listeners() => Ping?.GetInvocationList().Length ?? 0;
        }

        [Fact]
        public void TestMethodsFormListensOnceAfterARebuildAndLetsGoWhenDisposed()
        {
            var pinger = new Pinger();
            using (var form = new TestMethodsForm(pinger))
            {
                form.InitializeTarget(pinger);
                Assert.Equal(1, pinger.Listeners());
            }
            Assert.Equal(0, pinger.Listeners());
        }

        [Fact]
        public void FormatHtmlFormatsHtmlThatBeginsWithALineBreak()
        {
            string formatted = WebControlDesignerHelper.FormatHtml("<div id='a'><span>b</span></div>");
            Assert.NotEmpty(formatted);
            Assert.Equal(formatted, WebControlDesignerHelper.FormatHtml("\r\n<div id='a'><span>b</span></div>"));
        }

        [Fact]
        public void SelectElementFormOpensOnItsElementWithItsImagesUpToTheCueBannerCall()
        {
            // Under Mono user32's SendMessage (the search box's cue banner, near the end of Load) is missing.
            var element = new Mock<ICommonWebTarget>();
            element.Setup(e => e.TagName).Returns("div");
            element.Setup(e => e.OuterHtml).Returns("<div id='a'></div>");
            var designer = new Mock<ITargetDesigner>();
            designer.As<IWebTargetDesigner>();
            var container = new Mock<ITargetDesignerContainer>();
            container.Setup(c => c.GetDesigner(element.Object)).Returns(designer.Object);
            Exception error = null;
            System.Threading.ThreadExceptionEventHandler onError = (s, e) => error = e.Exception;
            System.Windows.Forms.Application.ThreadException += onError;
            try
            {
                using (var form = new SelectElementForm(element.Object, container.Object, new System.Collections.Generic.List<ITarget>()))
                {
                    Assert.All(new[] { "btnCopy", "btnNext" }, n => Assert.NotNull(((System.Windows.Forms.Button)form.Controls.Find(n, true).Single()).Image));
                    form.Show();
                    Assert.Same(element.Object, form.SelectedElement);
                }
            }
            finally
            {
                System.Windows.Forms.Application.ThreadException -= onError;
            }
            Assert.IsType<EntryPointNotFoundException>(error);
        }

        private sealed class ExpressDesigner : InterrogationTargetDesigner
        {
            public override Type GetControlType() => typeof(TabStrip);
            public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode) => this;
            public override void FlashHighlight() { }
            protected override bool AllowSelection(string mode) => true;
            protected override void Invert() { }
            public override IControl InvokeCreateControl() => null;
            public override bool ReplaceControl(IControl control) => false;
        }

        [Fact]
        public void ExpressTargetKeepsItsDesignerWhenTheStoreHasNoTranslatorForIt()
        {
            var store = new Mock<IExpressTranslatorStore>();
            store.Setup(s => s.GetMatchingEntries("Grid", new Version(2, 0))).Returns(new IExpressTranslatorEntry[0]);
            var creator = new Mock<IExpressTranslatorCreator>();
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(typeof(IExpressTranslatorStore))).Returns(store.Object);
            site.Setup(s => s.GetService(typeof(IExpressTranslatorCreator))).Returns(creator.Object);
            var adapter = new Mock<IAdapter>();
            adapter.Setup(a => a.Site).Returns(site.Object);

            var target = new Mock<IExpressTarget>();
            target.SetupProperty(t => t.NativeControlTypeName, "Grid");
            target.SetupProperty(t => t.NativeControlVersion, new Version(2, 0));
            var designer = new ExpressDesigner();
            designer.Initialize(target.Object);

            Assert.Same(designer, ExpressTargetDesignerHelper.LoadExpressTranslatorFromStore(designer, adapter.Object));
            store.Verify(s => s.GetMatchingEntries("Grid", new Version(2, 0)));
            creator.Verify(c => c.CreateTranslatorFromStore(It.IsAny<IExpressTranslatorEntry>()), Times.Never());

            var plain = new ExpressDesigner();
            plain.Initialize(new Mock<ITarget>().Object);
            Assert.Same(plain, ExpressTargetDesignerHelper.LoadExpressTranslatorFromStore(plain, adapter.Object));
        }

        private sealed class XrayAdapter : Adapter
        {
            public readonly System.Collections.Generic.List<string> Warnings = new System.Collections.Generic.List<string>();
            public bool Answer = true;
            public override System.Collections.ICollection GetTargets(IControl control) => new ITarget[0];
            public override bool ShowXrayWarning(string message, bool showCancel)
            {
                Warnings.Add(message);
                return Answer;
            }
        }

        private sealed class XrayFolder : IProjectXrayContentBridgeService
        {
            public readonly System.Collections.Generic.Dictionary<string, string> Files = new System.Collections.Generic.Dictionary<string, string>();
            public string GetContent(string relativePath) => Files[relativePath];
            public void SetContent(string relativePath, string content) => Files[relativePath] = content;
            public void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true) => Files[relativePathDest] = Files[relativePathSource];
            public void DeleteContent(string relativePath) => Files.Remove(relativePath);
            public bool RelativeFileExists(string relativePath) => Files.ContainsKey(relativePath);
            public bool RelativePathExists(string relativePath) => true;
            public void CreateRelativePath(string relativePath) { }
            public System.Collections.Generic.IList<string> GetContentFileNames(string relativePath) => Files.Keys.ToList();
            public string GetImportTADFileName(string originalTadFileName, string importTadFileName) => importTadFileName;
            public string GetTADContent(string tadFileName) => GetContent(tadFileName);
            public string GetCompressedContent(string filePath) => GetContent(filePath);
            public void SetCompressedContent(string filePath, string content) => SetContent(filePath, content);
        }

        [Fact]
        public void XrayChecksumsAreSavedForTheAdapterAndChangedOrMissingFilesAreWarnedOf()
        {
            string master = Path.Combine("_xray_", "g1.app.xray"), tad = Path.Combine("_xray_", "g1.xrayTad");
            var folder = new XrayFolder();
            folder.Files[master] = "master 1";
            folder.Files[Path.Combine("_xray_", "g1.xrayConfig")] = "{}";
            folder.Files[Path.Combine("_xray_", "g1.xrayDb.gz")] = "{}";
            folder.Files[tad] = "{\"AdapterChecksums\":{}}";
            var adapter = new XrayAdapter { XrayMasterNames = "g1.app" };
            string saved = null;
            XrayChecksumManager.RegisterIpcXrayDbSave(adapter, "app", (id, checksum) => (saved = id + "=" + checksum) != null);

            XrayChecksumManager.SaveXrayFileChecksums(folder, adapter, "A1");
            string checksum = adapter.GenerateChecksum(folder);
            Assert.Equal("A1=" + checksum, saved);
            Assert.Equal(checksum, (string)Newtonsoft.Json.Linq.JObject.Parse(folder.Files[tad])["AdapterChecksums"]["A1"]);
            XrayChecksumManager.ValidateChecksums(folder, adapter, "A1");
            Assert.Empty(adapter.Warnings);

            folder.Files[master] = "master 2";
            XrayChecksumManager.ValidateChecksums(folder, adapter, "A1");
            Assert.Contains(tad, Assert.Single(adapter.Warnings));

            folder.Files.Remove(tad);
            adapter.Answer = false;
            XrayChecksumManager.ShowInterrogationMissingXrayFilesWarning(folder, adapter, null, out bool toCancel);
            Assert.True(toCancel);
            Assert.Contains("g1.xrayTad", adapter.Warnings.Last());
        }

        [Fact]
        public void XrayPopupShowsEveryTechniqueForAnUnidentifiedGhostAndOtherwiseTheOneUsed()
        {
            var provider = new global::RaltaRix.Adapters.Design.Xray.DefaultXrayTabInfoProvider();
            Assert.Null(provider.GetPopupText(Torrovio.Xray.Ghost.RootGhost, false));

            var ghost = new Torrovio.Xray.Ghost { XrayTechniqueUsed = Torrovio.Xray.XrayTechniqueEnum.Unidentified };
            Assert.Equal(new[] { null, "Control Id", "Attribute Path", "Neighbors" }, provider.GetPopupText(ghost, false).Select(e => e.Header));

            ghost.XrayTechniqueUsed = Torrovio.Xray.XrayTechniqueEnum.Neighbors;
            Assert.Equal(new[] { null, "Control Id", "Neighbors" }, provider.GetPopupText(ghost, false).Select(e => e.Header));

            ghost.XrayTechniqueUsed = Torrovio.Xray.XrayTechniqueEnum.AttributeSimilarity;
            Assert.Equal(new[] { null, "Control Id", "Attribute Similarity" },
                new global::RaltaRix.Adapters.Design.Xray.WebXrayTabInfoProvider().GetPopupText(ghost, false).Select(e => e.Header));
        }
    }
}
