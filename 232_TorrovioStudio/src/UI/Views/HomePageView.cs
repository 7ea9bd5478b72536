/*
 * Home page view whose constructor only loads its markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.UI.Controls;

public partial class HomePageView : TorrovioUserControl
{
    public HomePageView()
    {
        this.InitializeComponent();
    }
}
