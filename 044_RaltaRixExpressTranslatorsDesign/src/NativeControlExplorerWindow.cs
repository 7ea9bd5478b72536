using System.Windows.Forms;

namespace RaltaRix.ExpressTranslators.Design
{
    /// <summary>
    /// The window of the native control explorer: a NativeControlExplorer filling a form.
    /// </summary>
    public class NativeControlExplorerWindow : Form
    {
        public NativeControlExplorerWindow()
        {
            Text = "Native Control Explorer";
            Explorer = new NativeControlExplorer { Dock = DockStyle.Fill };
            ClientSize = Explorer.Size;
            Controls.Add(Explorer);
        }

        public NativeControlExplorer Explorer { get; }
    }
}
