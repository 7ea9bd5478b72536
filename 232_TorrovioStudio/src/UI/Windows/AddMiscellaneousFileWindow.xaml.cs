using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Windows;

/// <summary>
/// Interaction logic for AddMiscellaneousFileViewWindow.xaml
/// </summary>
public partial class AddMiscellaneousFileWindow : TorrovioWindow
{
	public AddMiscellaneousFileWindow()
	{
		// Creates the controls declared in the matching XAML.
		InitializeComponent();
	}
}
