using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Interop;

namespace SharedMemoryMonitor
{
    /// <summary>
    /// The monitor's main window: lists the shared memory pages that are open, refreshed by <see cref="MonitorRefresher"/>
    /// at the rate of <see cref="RefreshBar"/>, and shows a <see cref="LeakAlertForm"/> for a page held longer than the
    /// leak alert timeout of the Advanced tab while <see cref="ContinueAlerts"/> is checked.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Dictionary<long, SharedMemoryPageInfo> mPages = new Dictionary<long, SharedMemoryPageInfo>();
        private MonitorRefresher mRefresher;

        public MainForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // the refresher's thread hands its refreshes to the window, which needs its handle for that
            mRefresher = new MonitorRefresher(this);
        }

        public CheckBox ContinueAlerts { get; private set; }
        public TrackBar RefreshBar { get; private set; }
        public NumericUpDown LeakAlertTimeout { get; private set; }
        public ListView PageList { get; private set; }

        /// <summary>
        /// Reads the open pages again; a page keeps the time it was first seen, and one seen longer ago than the leak
        /// alert timeout raises one alert.
        /// </summary>
        public void RefreshDisplay()
        {
            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    BeginInvoke(new Action(RefreshDisplay));
                }
                return;
            }

            var blocks = SharedMemoryInterop.GetOpenBlocks();
            foreach (var handle in new List<long>(mPages.Keys))
            {
                if (!blocks.ContainsKey(handle))
                {
                    mPages.Remove(handle);
                }
            }
            foreach (var block in blocks)
            {
                SharedMemoryPageInfo page;
                if (mPages.TryGetValue(block.Key, out page))
                {
                    page.Contents = block.Value;
                }
                else
                {
                    // SharedMemoryInterop keeps every block in the pool of a normal process
                    mPages[block.Key] = new SharedMemoryPageInfo(block.Key, block.Value.Length, block.Value, IntegrityPool.Medium);
                }
            }

            PageList.BeginUpdate();
            PageList.Items.Clear();
            var leaked = false;
            foreach (var page in mPages.Values)
            {
                PageList.Items.Add(new ListViewItem(new[] { page.Handle.ToString(), page.PageSize.ToString(), page.IntegrityPool.ToString(), page.MonitoredTimestamp.ToString("T") }));
                if (!page.AlertShown && DateTime.Now - page.MonitoredTimestamp > TimeSpan.FromSeconds((double)LeakAlertTimeout.Value))
                {
                    page.AlertShown = true;
                    leaked = true;
                }
            }
            PageList.EndUpdate();

            if (leaked && ContinueAlerts.Checked)
            {
                new LeakAlertForm(this).Show(this);
            }
        }

        private void InitializeComponent()
        {
            var tabs = new TabControl();
            var monitorTab = new TabPage("Monitor");
            var advancedTab = new TabPage("Advanced");
            PageList = new ListView();
            RefreshBar = new TrackBar();
            LeakAlertTimeout = new NumericUpDown();
            ContinueAlerts = new CheckBox();
            var timeoutLabel = new Label();
            SuspendLayout();

            PageList.View = View.Details;
            PageList.Dock = DockStyle.Fill;
            PageList.Columns.Add("Handle", 100);
            PageList.Columns.Add("Size", 80);
            PageList.Columns.Add("Pool", 80);
            PageList.Columns.Add("Seen", 100);
            RefreshBar.Dock = DockStyle.Bottom;
            RefreshBar.Minimum = 0;
            RefreshBar.Maximum = 10;
            RefreshBar.Value = 5;
            monitorTab.Controls.Add(PageList);
            monitorTab.Controls.Add(RefreshBar);

            timeoutLabel.Text = "Leak alert timeout (seconds)";
            timeoutLabel.Location = new Point(12, 14);
            timeoutLabel.AutoSize = true;
            LeakAlertTimeout.Location = new Point(200, 12);
            LeakAlertTimeout.Maximum = 86400;
            LeakAlertTimeout.Value = 60;
            ContinueAlerts.Text = "Continue Showing Alerts";
            ContinueAlerts.Location = new Point(12, 44);
            ContinueAlerts.AutoSize = true;
            ContinueAlerts.Checked = true;
            advancedTab.Controls.Add(timeoutLabel);
            advancedTab.Controls.Add(LeakAlertTimeout);
            advancedTab.Controls.Add(ContinueAlerts);

            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.Add(monitorTab);
            tabs.TabPages.Add(advancedTab);
            ClientSize = new Size(420, 320);
            Controls.Add(tabs);
            Name = "MainForm";
            Text = "SharedMemoryMonitor";
            ResumeLayout(false);
        }
    }
}
