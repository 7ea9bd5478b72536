using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Upgrade.UI.Windows;

/// <summary>
/// The dialog that upgrades a project of an earlier version into a new folder (its view model is
/// <see cref="Torrovio.Upgrade.ViewModels.OldProjectUpgradeViewModel"/>).
/// </summary>
[ExcludeFromCodeCoverage]
[Service(typeof(OldProjectUpgradeWindow), ServiceType.Runtime, SupportedContainers.All)]
public partial class OldProjectUpgradeWindow : TorrovioWindow
{
    public OldProjectUpgradeWindow()
    {
        InitializeComponent();
    }
}
