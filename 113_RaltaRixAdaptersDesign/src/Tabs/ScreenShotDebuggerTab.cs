using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design.Tabs
{
    /// <summary>
    /// The SCREENSHOT tab of the adapter designer: a toolbar (drawn by <see cref="ScreenshotToolStripSystemRenderer"/>)
    /// whose button takes a picture of the screen, shown below it.
    /// </summary>
    [ToolboxItem(false)]
    public class ScreenShotDebuggerTab : UserControl, IAdapterDesignerControlTab
    {
        private readonly ToolStrip mToolStrip = new ToolStrip();
        private readonly PictureBox mPicture = new PictureBox();
        private IAdapter mAdapter;

        public ScreenShotDebuggerTab()
        {
            mPicture.Dock = DockStyle.Fill;
            mPicture.SizeMode = PictureBoxSizeMode.Zoom;
            mToolStrip.Renderer = new ScreenshotToolStripSystemRenderer();
            mToolStrip.Items.Add(new ToolStripButton("Capture", null, (s, e) => CaptureScreen()));
            Controls.Add(mPicture);
            Controls.Add(mToolStrip);
        }

        public string GetTabText(IAdapter adapter) => TabConsts.SCREENSHOT_TAB;

        public void Initialize(IAdapter adapter)
        {
            mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        private void CaptureScreen()
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            var bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            mPicture.Image?.Dispose();
            mPicture.Image = bitmap;
        }
    }
}
