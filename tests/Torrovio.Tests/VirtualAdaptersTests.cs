using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Xunit;

namespace Torrovio.Tests
{
    public class VirtualAdaptersTests
    {
        private static readonly IpcUri sControl = new IpcUri(0x10, 2, 3, 4);

        [Fact]
        public void ControlCreatedMessageReachesTheContainerThroughSharedMemory()
        {
            SharedMemory.Initialize(null);
            var sent = new VirtualControlCreatedMessage
            {
                ContainerHwnd = new IpcHandle(0x1234),
                Uri = sControl,
                ParentUri = new IpcUri(0x10, 2, 3, 1),
                TargetType = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, Torrovio.Product",
                VirtualInterfaceType = "RaltaRix.Virtual.Interfaces.IVirtualCheckBox",
                NativeType = "System.Windows.Forms.CheckBox",
                NativeVersion = "4.0.0.0"
            };

            VirtualControlCreatedMessage read;
            using (var written = new SharedMemory(sent))
            using (var opened = new SharedMemory(written.Handle, false) { FreeOnDispose = false })
            {
                read = (VirtualControlCreatedMessage)opened.ReadStructure(typeof(VirtualControlCreatedMessage));
            }

            Assert.Equal(sent.Uri, read.Uri);
            Assert.Equal(sent.ParentUri, read.ParentUri);
            Assert.Equal(sent.ContainerHwnd.ToIntPtr(), read.ContainerHwnd.ToIntPtr());
            Assert.Equal(sent.TargetType, read.TargetType);
            Assert.Equal(sent.VirtualInterfaceType, read.VirtualInterfaceType);
            Assert.Equal(sent.NativeType, read.NativeType);
            Assert.Equal(sent.NativeVersion, read.NativeVersion);
        }

        [Fact]
        public void LargeEventArgumentsTravelBesideTheDynamicRaiseEventMessage()
        {
            SharedMemory.Initialize(null);
            string args = "[\"" + new string('x', 4 * VirtualControlRaiseEventMessage.JsonArgsSize) + "\"]";
            var sent = new VirtualControlRaiseEventDynamicMessage { Uri = sControl, EventName = "TextChanged" };
            sent.MarshalArguments(args);

            VirtualControlRaiseEventDynamicMessage read;
            using (var written = new SharedMemory(sent))
            {
                read = (VirtualControlRaiseEventDynamicMessage)written.ReadStructure(typeof(VirtualControlRaiseEventDynamicMessage));
            }

            Assert.Equal("TextChanged", read.EventName);
            Assert.Equal(sControl, read.Uri);
            Assert.Equal(args, read.UnmarshalArguments());
        }
    
        private sealed class ModeDesigner : InterrogationTargetDesigner
        {
            public bool Allow = true;
            public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();

            public override Type GetControlType() => typeof(object);
            public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode) => this;
            public override void FlashHighlight() { }
            protected override bool AllowSelection(string mode) => Allow;
            protected override void Invert() => Calls.Add("Invert");
            public override IControl InvokeCreateControl() { Calls.Add("Create"); return null; }
            public override bool ReplaceControl(IControl control) { Calls.Add("Replace " + control.Name); return true; }
        }

        private static Mock<ITarget> SitedTarget(params (Type service, object instance)[] services)
        {
            var site = new Mock<ISite>();
            foreach (var (service, instance) in services)
                site.Setup(s => s.GetService(service)).Returns(instance);
            var target = new Mock<ITarget>();
            target.Setup(t => t.Site).Returns(site.Object);
            return target;
        }

        [Fact]
        public void ClickOnATargetCreatesDebugsOrReplacesAsTheInterrogationModeSays()
        {
            var selected = new Mock<IControl>();
            selected.Setup(c => c.Name).Returns("okButton");
            var debugger = new Mock<IMatchRuleDebuggerService>();
            debugger.SetupProperty(d => d.SelectedTarget);
            debugger.Setup(d => d.SelectedControl).Returns(selected.Object);
            var target = SitedTarget((typeof(IMatchRuleDebuggerService), debugger.Object));
            var designer = new ModeDesigner();
            designer.Initialize(target.Object);

            designer.OnMouseUp(InterrogationTargetDesigner.DEFAULT_MODE);
            designer.OnMouseUp(InterrogationTargetDesigner.REPLACE_CONTROL_MODE);
            Assert.Null(debugger.Object.SelectedTarget);
            designer.OnMouseUp(InterrogationTargetDesigner.DEBUG_MATCHING_MODE);
            Assert.Same(target.Object, debugger.Object.SelectedTarget);
            Assert.Equal(new[] { "Invert", "Create", "Invert", "Replace okButton", "Invert" }, designer.Calls);

            designer.Calls.Clear();
            designer.Allow = false;
            designer.OnMouseEnter(InterrogationTargetDesigner.DEFAULT_MODE);
            designer.OnMouseUp(InterrogationTargetDesigner.DEFAULT_MODE);
            Assert.Empty(designer.Calls);
        }

        public class TextRule : MatchRule
        {
            public string Text;
            public override void Initialize(IControl control, ITarget target) => Text = target.Text;
            public override bool IsMatch(ITarget target) => target.Text == Text;
        }

        private sealed class RuleDesigner : InterrogationTargetDesigner
        {
            public override Type GetControlType() => typeof(object);
            public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode) => this;
            public override void FlashHighlight() { }
            protected override bool AllowSelection(string mode) => true;
            public bool Validate(IMatchControl control, ITargetProvider provider) => CreateAndValidateMatchRule(typeof(TextRule), control, provider);
        }

        [Fact]
        public void AMatchRuleIsKeptOnlyWhenTheControlThenFindsItsTargetAlone()
        {
            var host = new Mock<IDesignerHost>();
            host.Setup(h => h.CreateComponent(It.IsAny<Type>())).Returns((Type type) => (IComponent)Activator.CreateInstance(type));
            var target = SitedTarget((typeof(IDesignerHost), host.Object));
            target.Setup(t => t.Text).Returns("OK");
            var designer = new RuleDesigner();
            designer.Initialize(target.Object);

            var control = new Mock<IMatchControl>();
            var rules = new MatchRuleList(control.Object);
            control.Setup(c => c.MatchRules).Returns(rules);
            control.Setup(c => c.IsMatch(It.IsAny<ITarget>())).Returns((ITarget t) => rules.Cast<MatchRule>().All(r => r.IsMatch(t)));
            var other = new Mock<ITarget>();
            var provider = new Mock<ITargetProvider>();
            provider.Setup(p => p.GetTargets(control.Object)).Returns(new ArrayList { target.Object, other.Object });

            other.Setup(t => t.Text).Returns("OK");
            Assert.False(designer.Validate(control.Object, provider.Object));
            Assert.Equal(0, rules.Count);

            other.Setup(t => t.Text).Returns("Cancel");
            Assert.True(designer.Validate(control.Object, provider.Object));
            Assert.Equal("OK", ((TextRule)rules[0]).Text);
        }
        private sealed class ThrowingRule : global::RaltaRix.Adapters.Virtual.VirtualMatchRules.VirtualControlMatchRule
        {
            public bool Throw;
            public int Calls;
            public override void Initialize(global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl virtualControl) { }
            public override bool IsMatch(global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl virtualControl)
            {
                Calls++;
                if (Throw)
                    throw new InvalidOperationException("outer", new TimeoutException("broker gone"));
                return true;
            }
        }

        [Fact]
        public void AVirtualControlRuleMatchesOnlyVirtualControlsAndAFailingMatchIsNoMatch()
        {
            var rule = new ThrowingRule();
            Assert.False(rule.IsMatch(new Mock<ITarget>().Object));
            Assert.Equal(0, rule.Calls);

            var control = (global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl)System.Runtime.Serialization.FormatterServices
                .GetUninitializedObject(typeof(global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl));
            GC.SuppressFinalize(control);
            Assert.True(rule.IsMatch((ITarget)control));
            rule.Throw = true;
            Assert.False(rule.IsMatch((ITarget)control));
            Assert.Equal(2, rule.Calls);
        }

        private sealed class ClickTarget : global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl
        {
            public ClickTarget(global::RaltaRix.Virtual.Interfaces.IVirtualControl native, global::RaltaRix.Adapters.Virtual.IVirtualControlContainer container)
            {
                mVirtualControl = native;
                mVirtualControlContainer = container;
            }
        }

        // Two automations listen to a control's Click; one stops listening: the other still hears the control's clicks.
        [Fact]
        public void AClickHandlerLeftOnAControlStillHearsItsClicksWhenAnotherIsRemoved()
        {
            var native = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualControl>();
            var control = new ClickTarget(native.Object, Mock.Of<global::RaltaRix.Adapters.Virtual.IVirtualControlContainer>());
            int first = 0, second = 0;
            EventHandler one = (s, e) => first++;
            EventHandler two = (s, e) => second++;

            control.Click += one;
            control.Click += two;
            control.Click -= one;
            native.Raise(n => n.Click += null);

            Assert.Equal(0, first);
            Assert.Equal(1, second);
            control.Click -= two;
            native.VerifyRemove(n => n.Click -= It.IsAny<global::RaltaRix.Virtual.Interfaces.VirtualEventDelegate>(), Times.Once());
        }

        private sealed class OffsetTarget : global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl
        {
            public ITarget Up;
            public override ITarget ParentTarget => Up;
            public override bool NativeSupportsScreenRectangle => false;
        }

        // A control that reports no screen rectangle of its own, under an item that is no control: its offset comes from the window above.
        [Fact]
        public void AControlUnderAnItemThatIsNoControlTakesItsScreenOffsetFromTheWindowAbove()
        {
            var window = new Mock<global::RaltaRix.Adapters.Targets.IControlTarget>();
            var item = new Mock<ITarget>();
            item.Setup(t => t.ParentTarget).Returns(window.Object);
            var control = new OffsetTarget { Up = item.Object };

            var read = System.Threading.Tasks.Task.Run(() => control.ScreenRectangleOffsetProvider);
            Assert.True(read.Wait(TimeSpan.FromSeconds(10)), "the search for the offset provider did not end");
            Assert.Same(window.Object, read.Result);
        }

        private sealed class TreeTarget : global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView
        {
            public TreeTarget(global::RaltaRix.Virtual.Interfaces.IVirtualTreeView native, global::RaltaRix.Adapters.Virtual.IVirtualControlContainer container)
            {
                mVirtualTreeView = native;
                mVirtualControl = native;
                mVirtualControlContainer = container;
            }
        }

        private delegate global::RaltaRix.Virtual.Interfaces.TreeNodeId[] Children(
            ref global::RaltaRix.Virtual.Interfaces.ObjectUri tree, ref global::RaltaRix.Virtual.Interfaces.TreeNodeId node);

        // A folder is added, the tree reloads its nodes, then a file is added to the folder: the file goes under the folder shown in the tree.
        [Fact]
        public void AChildAddedAfterTheTreeReloadsGoesUnderTheNodeInTheTree()
        {
            var native = new Mock<global::RaltaRix.Virtual.Interfaces.IVirtualTreeView>();
            global::RaltaRix.Virtual.Interfaces.VirtualTreeStructureEventDelegate added = null, changed = null;
            native.SetupAdd(n => n.NodeChildAdded += It.IsAny<global::RaltaRix.Virtual.Interfaces.VirtualTreeStructureEventDelegate>())
                .Callback<global::RaltaRix.Virtual.Interfaces.VirtualTreeStructureEventDelegate>(h => added = h);
            native.SetupAdd(n => n.NodesChanged += It.IsAny<global::RaltaRix.Virtual.Interfaces.VirtualTreeStructureEventDelegate>())
                .Callback<global::RaltaRix.Virtual.Interfaces.VirtualTreeStructureEventDelegate>(h => changed = h);
            var topLevel = new global::RaltaRix.Virtual.Interfaces.TreeNodeId[0];
            native.Setup(n => n.GetChildren(ref It.Ref<global::RaltaRix.Virtual.Interfaces.ObjectUri>.IsAny, ref It.Ref<global::RaltaRix.Virtual.Interfaces.TreeNodeId>.IsAny))
                .Returns(new Children((ref global::RaltaRix.Virtual.Interfaces.ObjectUri tree, ref global::RaltaRix.Virtual.Interfaces.TreeNodeId node) =>
                    node.Id == 0 ? topLevel : new global::RaltaRix.Virtual.Interfaces.TreeNodeId[0]));
            var tree = new TreeTarget(native.Object, Mock.Of<global::RaltaRix.Adapters.Virtual.IVirtualControlContainer>());
            tree.SubscribeToEvents();

            var root = new global::RaltaRix.Virtual.Interfaces.TreeNodeId(0);
            var folder = new global::RaltaRix.Virtual.Interfaces.TreeNodeId(5);
            var file = new global::RaltaRix.Virtual.Interfaces.TreeNodeId(7);
            added(ref folder, ref root);
            topLevel = new[] { folder };
            changed(ref root, ref root);
            added(ref file, ref folder);

            var shown = (global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeNode)Assert.Single(tree.Nodes.Cast<object>());
            Assert.Single(shown.Nodes.Cast<object>());
        }

        private sealed class DocumentTarget : global::RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl
        {
            public ITarget Up;
            public override ITarget ParentTarget => Up;
            public override string Text => "Invoice 42";
        }

        private sealed class DocumentDesigner : global::RaltaRix.Adapters.Web.WebBase.Design.UIAutomation.VirtualUIAutomationDocumentTargetDesigner
        {
            public readonly IDesignerHost Host = Mock.Of<IDesignerHost>(h => h.Container == new System.ComponentModel.Container());
            protected override IDesignerHost DesignerHost => Host;
            public string UniqueName() => CreateUniqueName();
        }

        [Fact]
        public void ABrowserDocumentIsNamedDocumentOnlyInsideAPrintDialog()
        {
            var dialog = (ITarget)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(
                typeof(global::RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs.VirtualBrowserPrintDialogTarget));
            GC.SuppressFinalize(dialog);
            var pane = new Mock<ITarget>();
            pane.Setup(t => t.ParentTarget).Returns(dialog);

            var printed = new DocumentTarget { Up = pane.Object };
            var designer = new DocumentDesigner();
            designer.Initialize(printed);
            Assert.Equal("Document", designer.UniqueName());

            var page = new DocumentTarget { Up = new Mock<ITarget>().Object };
            designer = new DocumentDesigner();
            designer.Initialize(page);
            Assert.Equal("Invoice42", designer.UniqueName());
        }

        private sealed class EmptyContainer : global::RaltaRix.Adapters.Virtual.VirtualControlContainer
        {
            public override System.Collections.Generic.IList<ITarget> VirtualTargets => new System.Collections.Generic.List<ITarget>();
        }

        private sealed class ContainerDesigner : global::RaltaRix.Adapters.Virtual.Design.VirtualWindowControlContainerDesigner
        {
            public IAdapter TestAdapter;
            protected override IAdapter Adapter => TestAdapter;
        }

        [Fact]
        public void AnEmptyVirtualWindowContainerIsItsOwnDesignerAtAnyPoint()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(ITargetContainer), Mock.Of<ITargetContainer>());
            services.AddService(typeof(IDynamicTabController), Mock.Of<IDynamicTabController>());
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(It.IsAny<Type>())).Returns((Type t) => services.GetService(t));
            var adapter = new Mock<IAdapter>();
            adapter.As<global::RaltaRix.Adapters.Xray.IXrayHost>();
            adapter.As<IComponent>().Setup(a => a.Site).Returns(site.Object);
            var container = (EmptyContainer)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(EmptyContainer));
            GC.SuppressFinalize(container);
            container.Site = site.Object;

            var designer = new ContainerDesigner { TestAdapter = adapter.Object };
            designer.Initialize(container);

            Assert.Same(designer, designer.GetDesignerAtPoint(new Point(5, 5), InterrogationTargetDesigner.DEFAULT_MODE));
        }
    }
}
