namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.UI.Controls;

/// <summary>
/// Interaction logic for StatusBarView.xaml
/// </summary>
public partial class StatusBarView : TorrovioUserControl
{
    public StatusBarView()
    {
        // Loads the XAML; named elements are null until it returns.
        this.InitializeComponent();
    }
}
