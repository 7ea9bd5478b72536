using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using RaltaRix.Adapters.Interop;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Interop.External.COM;
using RaltaRix.Utils.Interop;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;
using Moq;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersTests
    {
        [Fact]
        public void EventsConfigurationEnablesOnceDisablesAndClonesDeep()
        {
            var configuration = new AdapterEventsConfiguration(null);
            configuration.EnableEvent("Button", "Click");
            configuration.EnableEvent("Button", "Click");
            configuration.EnableEvent("Button", "GotFocus");

            Assert.Single(configuration.TargetTypeConfigurations);
            Assert.Equal(2, configuration.TargetTypeConfigurations[0].Events.Count);
            Assert.True(configuration.IsEventEnabled("Button", "Click"));
            Assert.False(configuration.IsEventEnabled("button", "Click"));

            var copy = (AdapterEventsConfiguration)configuration.Clone();
            Assert.True(copy.Equals(configuration));
            copy.DisableEvent("Button", "Click");
            Assert.False(copy.IsEventEnabled("Button", "Click"));
            Assert.True(configuration.IsEventEnabled("Button", "Click"));
            Assert.False(copy.Equals(configuration));

            configuration.DisableEvents("Button");
            Assert.Empty(configuration.TargetTypeConfigurations);
            Assert.False(configuration.IsEventEnabled("Button", "GotFocus"));
        }

        [Fact]
        public void EventNameConvertsThroughItsTypeConverterAndComparesOnlyWithNames()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(EventName));
            var name = (EventName)converter.ConvertFrom("Click");

            Assert.Equal("Click", name.Value);
            Assert.Equal("Click", converter.ConvertTo(name, typeof(string)));
            Assert.Equal(0, name.CompareTo("Click"));
            Assert.Equal(0, name.CompareTo(new EventName("Click")));
            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => name.CompareTo(42));
        }

        private class TestAdapter : Adapter
        {
            public override System.Collections.ICollection GetTargets(IControl control)
            {
                return new ITarget[0];
            }
        }

        [Fact]
        public void AdapterKeepsEachXrayMasterNameOnceAndTellsOfChanges()
        {
            var adapter = new TestAdapter();
            int changes = 0;
            adapter.XrayMasterNamesChanged += (s, e) => changes++;

            Assert.True(adapter.AddXrayMasterName("Orders"));
            Assert.True(adapter.AddXrayMasterName("Invoices"));
            Assert.False(adapter.AddXrayMasterName("orders"));
            Assert.Equal("Orders,Invoices", adapter.XrayMasterNames);

            adapter.RemoveXrayMasterName("ORDERS");
            adapter.RemoveXrayMasterName("Missing");
            Assert.Equal("Invoices", adapter.XrayMasterNames);
            adapter.RemoveXrayMasterName("Invoices");
            Assert.Null(adapter.XrayMasterNames);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void SelfHealingNeedsXrayVisionAndExtenderMembersNeedAnExtender()
        {
            var adapter = new TestAdapter { EnableRuntimeSelfHealing = true };
            Assert.False(adapter.ShouldSelfHealingBeEnabled);
            adapter.EnableXrayVision = true;
            Assert.True(adapter.ShouldSelfHealingBeEnabled);

            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => adapter.GetPropertyValue("Any", null));
        }

        private static ISite DesignSite(object service = null)
        {
            var site = new Mock<ISite>();
            site.Setup(s => s.DesignMode).Returns(true);
            site.Setup(s => s.GetService(It.IsAny<Type>())).Returns((Type t) => service != null && t.IsInstanceOfType(service) ? service : null);
            return site.Object;
        }

        [Fact]
        public void StartOnProjectStartShowsNotApplicableWhileStartMyDayStartsTheAdapterInDesign()
        {
            var adapter = new TestAdapter();
            StartOptions? oldValue = null;
            adapter.StartMyDayChanged += (s, e) => oldValue = e.OldValue;
            var property = TypeDescriptor.GetProperties(adapter)["StartOnProjectStart"];
            var context = new Mock<ITypeDescriptorContext>();
            context.Setup(c => c.Instance).Returns(adapter);
            TypeConverter converter = property.Converter;

            adapter.StartMyDay = StartOptions.Start;
            Assert.Equal(StartOptions.None, oldValue);
            Assert.Equal("True", converter.ConvertTo(context.Object, null, true, typeof(string)));
            Assert.True(converter.GetStandardValuesSupported(context.Object));

            adapter.Site = DesignSite();
            Assert.Equal("N/A. StartMyDay is set to 'Start'", converter.ConvertTo(context.Object, null, true, typeof(string)));
            Assert.False(converter.GetStandardValuesSupported(context.Object));
            Assert.Equal("False", converter.ConvertTo(null, null, false, typeof(string)));

            adapter.StartMyDay = StartOptions.None;
            Assert.Equal(StartOptions.Start, oldValue);
            Assert.Equal("True", converter.ConvertTo(context.Object, null, true, typeof(string)));
            Assert.True(converter.GetStandardValuesSupported(context.Object));
        }

        [Guid("5B1C8E0A-3D7F-4E2B-9A61-0C4D2E8F7A13")]
        public class ImportedCoClass { }

        [Fact]
        public void TypeLibraryImporterFindsTheCoClassByGuidInTheResolvedAssemblyFallingBackToIDispatch()
        {
            string name = "ImportedLib", doc = null, helpFile = null;
            int helpId = 0;
            var lib = new Mock<ITypeLib>();
            lib.Setup(l => l.GetDocumentation(-1, out name, out doc, out helpId, out helpFile));

            var attr = new System.Runtime.InteropServices.ComTypes.TYPEATTR { guid = typeof(ImportedCoClass).GUID };
            IntPtr attrPointer = Marshal.AllocHGlobal(Marshal.SizeOf(attr));
            Marshal.StructureToPtr(attr, attrPointer, false);
            ITypeLib containing = lib.Object;
            int index = 0;
            var info = new Mock<ITypeInfo>();
            info.Setup(i => i.GetContainingTypeLib(out containing, out index));
            info.Setup(i => i.GetTypeAttr(out attrPointer));

            var resolution = new Mock<ITypeResolutionService>();
            resolution.Setup(r => r.GetAssembly(It.Is<AssemblyName>(n => n.Name == "ImportedLib"), false)).Returns(typeof(ImportedCoClass).Assembly);

            var classInfo = new Mock<IProvideClassInfo>();
            classInfo.Setup(c => c.GetClassInfo()).Throws(new COMException());
            var dispatch = classInfo.As<IDispatch>();
            dispatch.Setup(d => d.GetTypeInfo(0, 0)).Returns(info.Object);

            try
            {
                var component = new Mock<IComponent>();
                component.Setup(c => c.Site).Returns(DesignSite(resolution.Object));
                Assert.Equal(typeof(ImportedCoClass), TypeLibraryImporter.GetTypeForObject(component.Object, classInfo.Object));
                info.Verify(i => i.ReleaseTypeAttr(attrPointer));

                component.Setup(c => c.Site).Returns(DesignSite());
                Assert.Null(TypeLibraryImporter.GetTypeForObject(component.Object, classInfo.Object));
            }
            finally
            {
                Marshal.FreeHGlobal(attrPointer);
            }
        }

        private class TestGrid : global::RaltaRix.Adapters.Controls.Grid
        {
            public global::RaltaRix.Adapters.Targets.IGridTarget GridTarget;

            protected override global::RaltaRix.Adapters.Targets.IGridTarget VerifyGridTarget()
            {
                return GridTarget;
            }
        }

        [Fact]
        public void GridAliasesRepeatedHeadersAndFindsRowsByExpression()
        {
            string[] headers = { "Name", "Qty", "Qty" };
            string[,] cells = { { "Pen", "5", "1" }, { "Ink", "7", "2" } };
            var target = new Mock<global::RaltaRix.Adapters.Targets.IGridTarget>();
            target.Setup(t => t.ColumnCount).Returns(3);
            target.Setup(t => t.RowCount).Returns(2);
            target.Setup(t => t.GetColumnHeader(It.IsAny<int>())).Returns((int c) => headers[c]);
            target.Setup(t => t.GetCellValue(It.IsAny<int>(), It.IsAny<int>())).Returns((int r, int c) => cells[r, c]);
            var grid = new TestGrid { GridTarget = target.Object };

            Assert.Equal(new[] { "Name", "Qty", "Qty_1" }, grid.ColumnHeaders);
            Assert.Equal("Ink", grid.GetCellValue("Qty = '7'", "Name"));
            Assert.Equal("2", grid.GetCellValue(1, "Qty_1"));
            Assert.Equal(new[] { 0, 1 }, grid.FindRows("Qty_1 > '0'"));
            Assert.Equal(1, grid.FindRow("Name", "Ink"));

            Assert.Throws<ExpressionMatchNotFoundException>(() => grid.FindRow("Name = 'Cap'"));
            Assert.Throws<ExpressionMatchNotFoundException>(() => grid.FindRow(0, "Cap"));
            Assert.Throws<Torrovio.Exceptions.BaseApplicationException>(() => grid.GetCellValue(0, "Price"));
        }

        private class TestTreeGrid : global::RaltaRix.Adapters.Controls.TreeGrid
        {
            public global::RaltaRix.Adapters.Targets.ITreeGridTarget TreeGridTarget;

            protected override global::RaltaRix.Adapters.Targets.ITreeGridTarget VerifyTreeGridTarget()
            {
                return TreeGridTarget;
            }
        }

        [Fact]
        public void TreeGridCellCommandsTakeTheAliasOfARepeatedHeader()
        {
            string[] headers = { "Name", "Qty", "Qty" };
            string[,] cells = { { "Pen", "5", "1" }, { "Ink", "7", "2" } };
            var target = new Mock<global::RaltaRix.Adapters.Targets.ITreeGridTarget>();
            target.Setup(t => t.GetColumnCount("Orders")).Returns(3);
            target.Setup(t => t.GetRowCount("Orders")).Returns(2);
            target.Setup(t => t.GetColumnHeader(It.IsAny<int>(), "Orders")).Returns((int c, string p) => headers[c]);
            target.Setup(t => t.GetColumnIndexByHeader(It.IsAny<string>(), "Orders")).Returns((string h, string p) => Array.IndexOf(headers, h));
            target.Setup(t => t.GetCellValue(It.IsAny<int>(), It.IsAny<int>(), "Orders")).Returns((int r, int c, string p) => cells[r, c]);
            var grid = new TestTreeGrid { TreeGridTarget = target.Object };

            Assert.Equal(new[] { "Name", "Qty", "Orders_Qty_1" }, grid.ColumnHeaders("Orders"));
            Assert.Equal("2", grid.GetCellValue(1, "Orders_Qty_1", "Orders"));
            Assert.Equal("7", grid.GetCellValue(1, "Qty", "Orders"));
            grid.SetCellValue(0, "Orders_Qty_1", "9", "Orders");
            target.Verify(t => t.SetCellValue(0, 2, "9", "Orders"));
        }

        private class TestTreeView : global::RaltaRix.Adapters.Controls.TreeView
        {
            public global::RaltaRix.Adapters.Targets.ITreeViewTarget TreeViewTarget;

            public override global::RaltaRix.Adapters.Targets.ITreeViewTarget VerifyTreeViewTarget()
            {
                return TreeViewTarget;
            }
        }

        private static global::RaltaRix.Adapters.Targets.ITreeViewTargetNode TreeNode(string text, params global::RaltaRix.Adapters.Targets.ITreeViewTargetNode[] children)
        {
            var node = new Mock<global::RaltaRix.Adapters.Targets.ITreeViewTargetNode>();
            node.Setup(n => n.Text).Returns(text);
            node.Setup(n => n.IsExpanded).Returns(true);
            node.Setup(n => n.Nodes).Returns(new System.Collections.ArrayList(children));
            return node.Object;
        }

        [Fact]
        public void ATreePathEndingInTheSeparatorFindsNoNode()
        {
            var target = new Mock<global::RaltaRix.Adapters.Targets.ITreeViewTarget>();
            target.Setup(t => t.Nodes).Returns(new System.Collections.ArrayList { TreeNode("Orders", TreeNode("2026", TreeNode("March"))) });
            var tree = new TestTreeView { TreeViewTarget = target.Object };

            Assert.Null(tree.FindNode("Orders/2026/"));
            Assert.Null(tree.FindNode("/"));
        }

        [Fact]
        public void ATopLevelTreeNodeHasNoParent()
        {
            var target = new Mock<global::RaltaRix.Adapters.Targets.ITreeViewTarget>();
            target.Setup(t => t.Nodes).Returns(new System.Collections.ArrayList { TreeNode("Orders") });
            var tree = new TestTreeView { TreeViewTarget = target.Object };

            Assert.Null(tree.Nodes[0].Parent);
        }

        private class TestListView : global::RaltaRix.Adapters.Controls.ListView
        {
            public global::RaltaRix.Adapters.Targets.IListViewTarget ListViewTarget;

            public override global::RaltaRix.Adapters.Targets.IListViewTarget VerifyListViewTarget()
            {
                return ListViewTarget;
            }
        }

        [Fact]
        public void AListViewsFullTextListHoldsOneCommaDelimitedLinePerRow()
        {
            var rows = new[] { new[] { "12", "Client", "Appl" }, new[] { "13", "Server", "Core" } };
            var items = new global::RaltaRix.Adapters.Targets.IListViewTargetItem[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var item = new Mock<global::RaltaRix.Adapters.Targets.IListViewTargetItem>();
                item.Setup(t => t.Text).Returns(rows[i][0]);
                item.Setup(t => t.SubItems).Returns(rows[i]);
                items[i] = item.Object;
            }
            var target = new Mock<global::RaltaRix.Adapters.Targets.IListViewTarget>();
            target.Setup(t => t.Items).Returns(items);
            target.Setup(t => t.GetTextList()).Returns(new System.Collections.ArrayList { "12", "13" });
            var list = new TestListView { ListViewTarget = target.Object };

            Assert.Equal(new[] { "12,Client,Appl", "13,Server,Core" }, list.GetFullTextList());
        }

        [Fact]
        public void AProgressBarHeardOnlyForItsMaximumRaisesMaximumValueReached()
        {
            var target = new Mock<global::RaltaRix.Adapters.Targets.IProgressBarTarget>();
            target.Setup(t => t.ValueAsInt).Returns(100);
            target.Setup(t => t.Maximum).Returns(100);
            var bar = new global::RaltaRix.Adapters.Controls.ProgressBar();
            var reached = new System.Threading.ManualResetEventSlim();
            bar.MaximumValueReached += (s, e) => reached.Set();
            bar.Initialize(target.Object);

            target.Raise(t => t.ValueChanged += null, EventArgs.Empty);
            Assert.True(reached.Wait(5000));
        }

        [Theory]
        [InlineData("Ca*", "Cat", true)]
        [InlineData("C?t", "Cut", true)]
        [InlineData("ca*", "Cat", false)]
        [InlineData("Cat", "Cats", false)]
        [InlineData("a.b", "axb", false)]
        public void WildcardStringsMatchTheWholeText(string wildcard, string text, bool expected)
        {
            Assert.Equal(expected, global::RaltaRix.Adapters.Controls.Control.CompareWildcardString(wildcard, text));
        }
    }
}
