/*
 * New file dialog whose constructor only loads its markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Windows;

using Torrovio.Core.UI.Controls;

public partial class NewFileWindow : TorrovioWindow
{
    public NewFileWindow()
    {
        this.InitializeComponent();
    }
}
