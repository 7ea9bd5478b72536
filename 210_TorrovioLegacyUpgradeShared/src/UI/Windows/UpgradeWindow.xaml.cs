/*
 * Code-behind for a TorrovioWindow, marked as a runtime service for all containers and left out of
 * code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.UI.Windows;

[ExcludeFromCodeCoverage]
[Service(typeof(UpgradeWindow), ServiceType.Runtime, SupportedContainers.All)]
public partial class UpgradeWindow : TorrovioWindow
{
    public UpgradeWindow()
    {
        // Builds the window's controls from its XAML.
        InitializeComponent();
    }
}
