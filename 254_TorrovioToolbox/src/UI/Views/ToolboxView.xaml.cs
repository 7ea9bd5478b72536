/*
 * Explorer-style view with no Service attribute; its constructor only loads the markup that
 * defines it.
 */
namespace Torrovio.Toolbox.UI.Views
{
    using Design.UI;
    using Design.UI.Controls;
    using RaltaRix;
    using System.Windows;
    using System.Windows.Controls;
    using Toolbox.Services;

    public partial class ToolboxView : ExplorerViewControl
    {
        public ToolboxView()
        {
            this.InitializeComponent();
        }
    }
}
