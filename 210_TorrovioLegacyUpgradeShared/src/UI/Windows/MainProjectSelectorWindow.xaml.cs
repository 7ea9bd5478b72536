/*
 * Code-behind for a TorrovioWindow, marked by its Service attribute as a runtime service for all
 * containers.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.UI.Windows;

/// <summary>
/// Interaction logic for MainProjectSelectorWindow.xaml
/// </summary>
[Service(typeof(MainProjectSelectorWindow), ServiceType.Runtime, SupportedContainers.All)]
public partial class MainProjectSelectorWindow : TorrovioWindow
{
    public MainProjectSelectorWindow()
    {
        // Loads the paired XAML markup, so its controls are ready only after this returns.
        InitializeComponent();
    }
}
