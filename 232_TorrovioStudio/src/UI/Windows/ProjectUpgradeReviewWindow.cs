/*
 * Project upgrade review dialog whose constructor only loads markup through InitializeComponent.
 */
namespace Torrovio.Studio.UI.Windows;

using Torrovio.Core.UI.Controls;

public partial class ProjectUpgradeReviewWindow : TorrovioWindow
{
    public ProjectUpgradeReviewWindow()
    {
        this.InitializeComponent();
    }
}
