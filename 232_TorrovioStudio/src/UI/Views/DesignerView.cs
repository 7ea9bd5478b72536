/*
 * Designer view whose constructor only loads its markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.UI.Controls;

public partial class DesignerView : TorrovioUserControl
{
    public DesignerView()
    {
        this.InitializeComponent();
    }
}
