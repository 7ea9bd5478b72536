using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Moq;
using RaltaRix.Translators.DotNet.Infragistics;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Brokers.Platform.DotNet;
using Xunit;

namespace Torrovio.Tests
{
    // The window-message hooks the WinForms translators register through the native broker's registration method;
    // a Form's controls found, read and driven through the translators the .NET broker's translator manager loads.
    public class WinFormsTranslatorsTests
    {
        // The broker side in the target process: the product's broker (BrokerMain, not built yet) cannot be made under Mono, its
        // CVirtualBroker.Initialize calls user32's RegisterWindowMessage; the broker's object ids stand in a real
        // ObjectCollectionManager, the rest of the broker is CVirtualBroker's own code.
        private static TranslatorManager LoadTranslators(out ObjectCollectionManager objects)
        {
            var collection = objects = new ObjectCollectionManager(1);
            var broker = new Mock<CVirtualBroker> { CallBase = true };
            broker.Setup(b => b.GetObjectId(It.IsAny<object>())).Returns<object>(collection.GetObjectId);
            broker.Setup(b => b.GetObjectFromId(It.IsAny<ulong>())).Returns<ulong>(collection.GetObject);

            var manager = new TranslatorManager(broker.Object);
            // the WinForms framework broker's default names a translator assembly of its own installation; the
            // DotNetBroker.config beside the program points it at the one library
            manager.AddConfiguredTranslators(new[] { new DotNetTranslator { TargetAssembly = "System.Windows.Forms",
                TranslatorClassName = "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                TranslatorDll = "Torrovio.Translators.DotNet.v40.WindowsForms.dll", Version = "4.0.0.0" } });
            manager.LoadTranslators();
            return manager;
        }

        [Fact]
        public void AFormsControlsAreFoundReadAndDrivenThroughTheStandardTranslators()
        {
            using (var form = new Form { Text = "Orders" })
            {
                var name = new TextBox { Text = "Smith" };
                var save = new Button { Text = "Save" };
                var colours = new ListBox();
                colours.Items.AddRange(new object[] { "Red", "Green", "Blue" });
                var grid = new DataGridView { AllowUserToAddRows = false };
                grid.Columns.Add("Item", "Item");
                grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Paid" });
                grid.Rows.Add("Pens", true);
                grid.Rows.Add("Ink", false);
                var tree = new TreeView();
                tree.Nodes.Add("Orders").Nodes.AddRange(new[] { new TreeNode("2026"), new TreeNode("2025") });
                form.Controls.AddRange(new Control[] { name, save, colours, grid, tree });
                int listClicks = 0;
                colours.Click += (s, e) => listClicks++;
                form.Show();

                TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
                Assert.True(manager.Supports(form));

                CVirtualControlTranslator text = manager.GetTranslator(name);
                Assert.IsType<TextBoxTranslator>(text);
                var uri = new ObjectUri(objects.GetObjectId(name));
                Assert.Equal("Smith", text.GetText(ref uri));
                text.SetText(ref uri, "Smythe");
                Assert.Equal("Smythe", name.Text);

                CVirtualControlTranslator button = manager.GetTranslator(save);
                Assert.IsType<ButtonTranslator>(button);
                var buttonUri = new ObjectUri(objects.GetObjectId(save));
                Assert.Equal("Save", button.GetText(ref buttonUri));

                var list = Assert.IsType<ListBoxTranslator>(manager.GetTranslator(colours));
                var listUri = new ObjectUri(objects.GetObjectId(colours));
                Assert.Equal(new[] { "Red", "Green", "Blue" }, list.GetItems(ref listUri));
                list.PerformClick(ref listUri, 2);
                Assert.Equal("Blue", list.GetSelectedItemEx(ref listUri));
                Assert.Equal(1, listClicks);
                // a harmless mistake: an item the list does not hold leaves the selection as it was
                Assert.Throws<ArgumentException>(() => list.SetSelectedItemEx(ref listUri, "Purple"));
                Assert.Equal(2, list.GetSelectedIndex(ref listUri));

                var cells = Assert.IsType<DataGridTranslator>(manager.GetTranslator(grid));
                var gridUri = new ObjectUri(objects.GetObjectId(grid));
                Assert.Equal(2, cells.GetRowCount(ref gridUri));
                Assert.Equal("Ink", cells.GetCellValue(ref gridUri, 1, 0));
                Assert.Equal(1, cells.GetColumnIndexByHeader(ref gridUri, "Paid"));
                cells.SetCellValue(ref gridUri, 1, 1, "True");
                cells.SetCellValue(ref gridUri, 0, 1, "maybe"); // no yes/no: the cell keeps its value
                Assert.Equal(new object[] { true, true }, new[] { grid.Rows[0].Cells[1].Value, grid.Rows[1].Cells[1].Value });

                var nodes = Assert.IsType<TreeViewTranslator>(manager.GetTranslator(tree));
                var treeUri = new ObjectUri(objects.GetObjectId(tree));
                var top = new TreeNodeId(0);
                TreeNodeId root = nodes.GetChildren(ref treeUri, ref top)[0];
                Assert.Equal("Orders", nodes.GetNodeText(ref treeUri, ref root));
                nodes.Expand(ref treeUri, ref root);
                Assert.True(nodes.IsNodeExpanded(ref treeUri, ref root));
                TreeNodeId[] years = nodes.GetChildren(ref treeUri, ref root);
                nodes.Select(ref treeUri, ref years[1]);
                Assert.Equal("2025", tree.SelectedNode.Text);
                TreeNodeId selected = nodes.GetSelectedNode(ref treeUri);
                Assert.Equal("2025", nodes.GetNodeText(ref treeUri, ref selected));
            }
        }

        [Fact]
        public void AGridColumnSelectedThroughTheTranslatorIsDeselectedAgain()
        {
            using (var form = new Form())
            {
                var grid = new DataGridView { AllowUserToAddRows = false };
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Item", SortMode = DataGridViewColumnSortMode.NotSortable });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Qty", SortMode = DataGridViewColumnSortMode.NotSortable });
                grid.Rows.Add("Pens", "5");
                grid.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
                form.Controls.Add(grid);
                form.Show();

                TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
                var cells = Assert.IsType<DataGridTranslator>(manager.GetTranslator(grid));
                var gridUri = new ObjectUri(objects.GetObjectId(grid));
                cells.SelectColumn(ref gridUri, 1, true);
                Assert.True(grid.Columns[1].Selected);
                cells.SelectColumn(ref gridUri, 1, false);
                Assert.False(grid.Columns[1].Selected);
            }
        }

        [Fact]
        public void AGridBoundToASortedViewIsReadAndWrittenInTheOrderItShows()
        {
            using (var form = new Form())
            {
                var table = new System.Data.DataTable();
                table.Columns.Add("Item");
                table.Rows.Add("Ink");
                table.Rows.Add("Pens");
                var grid = new DataGrid { DataSource = new System.Data.DataView(table) { Sort = "Item DESC" } };
                form.Controls.Add(grid);
                form.Show();

                TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
                var cells = Assert.IsType<DataGridTranslator>(manager.GetTranslator(grid));
                var gridUri = new ObjectUri(objects.GetObjectId(grid));
                Assert.Equal("Pens", cells.GetCellValue(ref gridUri, 0, 0));
                cells.SetCellValue(ref gridUri, 1, 0, "Ink pots");
                Assert.Equal(new object[] { "Ink pots", "Pens" }, new[] { table.Rows[0][0], table.Rows[1][0] });
            }
        }

        [Fact]
        public void AListViewsItemsAreReadAsTheirText()
        {
            using (var form = new Form())
            {
                var orders = new ListView { View = View.Details };
                orders.Items.Add("Pens");
                orders.Items.Add("Ink");
                form.Controls.Add(orders);
                form.Show();

                TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
                var items = Assert.IsType<ListViewTranslator>(manager.GetTranslator(orders));
                var uri = new ObjectUri(objects.GetObjectId(orders));
                Assert.Equal(new[] { "Pens", "Ink" }, items.GetItems(ref uri));
            }
        }

        [Fact]
        public void TheLookupPicksTheMostDerivedControlsTranslatorAndNoneForWhatIsNoControl()
        {
            TranslatorManager manager = LoadTranslators(out _);

            // a LinkLabel is a Label, a RichTextBox a TextBoxBase: each gets its own translator
            Assert.IsType<LinkLabelTranslator>(manager.GetTranslator(new LinkLabel()));
            Assert.IsType<LabelTranslator>(manager.GetTranslator(new Label()));
            Assert.IsType<RichTextBoxTranslator>(manager.GetTranslator(new RichTextBox()));
            Assert.IsType<CheckBoxTranslator>(manager.GetTranslator(new CheckBox()));
            // a control of no translator of its own is read as a plain control
            Assert.IsType<BaseControlTranslator>(manager.GetTranslator(new PictureBox()));

            // a component that is no control, and any other object, has none
            Assert.False(manager.Supports(new System.Windows.Forms.Timer()));
            Assert.Null(manager.GetTranslator(new System.Windows.Forms.Timer()));
            Assert.Null(manager.GetTranslator("Smith"));
        }

        [Fact]
        public void ATranslatorThatCannotBeMadeLeavesTheOtherTranslatorsLoaded()
        {
            var manager = new TranslatorManager(new Mock<CVirtualBroker> { CallBase = true }.Object);
            // a configured class that has no translator's constructor comes first; the WinForms translator after it
            manager.AddConfiguredTranslators(new[] {
                new DotNetTranslator { TargetAssembly = "System.Windows.Forms*", TranslatorClassName = typeof(TranslatorManager).FullName, TranslatorDll = "Torrovio.Product.dll" },
                new DotNetTranslator { TargetAssembly = "System.Windows.Forms", TranslatorClassName = "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                    TranslatorDll = "Torrovio.Translators.DotNet.v40.WindowsForms.dll", Version = "4.0.0.0" } });
            manager.LoadTranslators();

            Assert.IsType<TextBoxTranslator>(manager.GetTranslator(new TextBox()));
        }

        private class Ticker
        {
            public event EventHandler Ticked;
            public int Listeners => Ticked?.GetInvocationList().Length ?? 0;
        }

        [Fact]
        public void AnEventSubscribedTwiceIsHeardUntilItIsUnsubscribedTwice()
        {
            TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
            CVirtualControlTranslator translator = manager.GetTranslator(new TextBox());
            var ticker = new Ticker();
            ulong handle = objects.GetObjectId(ticker);
            var uri = new ObjectUri(handle);

            translator.SubscribeToEvent(ref uri, handle, "Ticked");
            translator.SubscribeToEvent(ref uri, handle, "Ticked");
            translator.UnsubscribeFromEvent(ref uri, handle, "Ticked");
            Assert.Equal(1, ticker.Listeners);
            translator.UnsubscribeFromEvent(ref uri, handle, "Ticked");
            Assert.Equal(0, ticker.Listeners);
        }

        // a vendor list view as its translator reaches it: the items collection and an item that scrolls into view
        private class ListItem
        {
            public bool Visible { get; set; } = true;
            public bool InView { get; private set; }
            public void BringIntoView() => InView = true;
        }

        private class ListItems
        {
            public readonly ListItem[] All = { new ListItem(), new ListItem() };
            public ListItem GetItem(int index) => All[index];
        }

        private class VendorListView
        {
            public ListItems Items { get; } = new ListItems();
        }

        [Fact]
        public void AVendorListViewsItemMadeVisibleIsScrolledIntoView()
        {
            TranslatorManager manager = LoadTranslators(out ObjectCollectionManager objects);
            var items = new UltraListViewTranslator(manager.GetTranslator(new TextBox()).Broker, null);
            var list = new VendorListView();
            var uri = new ObjectUri(objects.GetObjectId(list));

            items.EnsureVisible(ref uri, 1);
            Assert.True(list.Items.All[1].InView);
            Assert.False(list.Items.All[0].InView);
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private delegate bool RegisterHandlerMethod(IntPtr hwnd, uint message, IntPtr handler, uint timing);

        private static void Handler(ref MessageNotification notification, ref bool cancel, ref IntPtr result) { }

        [Fact]
        public void HandlersAreRegisteredOnlyThroughABrokersRegistrationMethod()
        {
            OSWindowProcEx handler = Handler;
            var window = new IntPtr(0x1234);

            // no native broker in the process: nothing to register with
            Assert.False(HandlerRegistration.RegisterHandlers(IntPtr.Zero, window, HandlerRegistration.WM_CHAR, handler, NotifyTimingFlags.Notify));

            var registered = new List<string>();
            RegisterHandlerMethod register = (hwnd, message, proc, timing) =>
            {
                registered.Add($"{hwnd}:{message:X}:{timing}");
                return proc != IntPtr.Zero;
            };
            IntPtr method = Marshal.GetFunctionPointerForDelegate(register);

            // each handler given is registered with its own timing; a null handler leaves its slot out
            Assert.True(HandlerRegistration.RegisterHandlers(method, window, HandlerRegistration.WM_USER + 2,
                handler, NotifyTimingFlags.Before, null, NotifyTimingFlags.After, handler, NotifyTimingFlags.After));
            Assert.Equal(new[] { $"4660:402:{(uint)NotifyTimingFlags.Before}", $"4660:402:{(uint)NotifyTimingFlags.After}" }, registered);

            // a window that does not exist yet cannot be hooked
            Assert.False(HandlerRegistration.RegisterHandlers(method, IntPtr.Zero, HandlerRegistration.WM_CHAR, handler, NotifyTimingFlags.Notify));
            GC.KeepAlive(register);
        }
    }
}
