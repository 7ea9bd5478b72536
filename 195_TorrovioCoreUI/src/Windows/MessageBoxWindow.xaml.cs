using Torrovio.Core.UI.Controls;

namespace Torrovio.Core.UI.Windows
{
    /// <summary>
    /// The message box of the enhanced message service: its message and a button for each of its button infos.
    /// </summary>
    public partial class MessageBoxWindow : TorrovioWindow
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
