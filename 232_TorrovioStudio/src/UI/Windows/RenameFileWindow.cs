/*
 * Rename file dialog whose constructor only loads its markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Windows;

using Torrovio.Core.UI.Controls;

public partial class RenameFileWindow : TorrovioWindow
{
    public RenameFileWindow()
    {
        this.InitializeComponent();
    }
}
