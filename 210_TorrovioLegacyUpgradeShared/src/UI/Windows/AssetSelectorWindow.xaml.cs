/*
 * Code-behind for a TorrovioWindow whose Service attribute marks it as a runtime service, under
 * its own type, for all containers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.UI.Windows;

/// <summary>
/// Interaction logic for AssetSelectorWindow.xaml
/// </summary>
[Service(typeof(AssetSelectorWindow), ServiceType.Runtime, SupportedContainers.All)]
public partial class AssetSelectorWindow : TorrovioWindow
{
    public AssetSelectorWindow()
    {
        // Builds the controls declared in the paired XAML; none of them exist before this call.
        InitializeComponent();
    }
}
