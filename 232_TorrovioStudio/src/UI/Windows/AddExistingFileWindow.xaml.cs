using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Windows;

/// <summary>
/// Interaction logic for AddExistingFileWindow.xaml
/// </summary>
public partial class AddExistingFileWindow : TorrovioWindow
{
	public AddExistingFileWindow()
	{
		// Builds the controls declared in this window's XAML.
		InitializeComponent();
	}
}
