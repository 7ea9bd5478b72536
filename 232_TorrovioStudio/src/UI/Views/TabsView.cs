/*
 * Tabs view whose constructor only loads its markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.UI.Controls;

public partial class TabsView : TorrovioUserControl
{
    public TabsView()
    {
        this.InitializeComponent();
    }
}
