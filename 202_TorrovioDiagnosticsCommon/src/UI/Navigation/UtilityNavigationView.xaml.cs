/*
 * Code-behind for the navigation user control; it only loads its markup content.
 */
using System.Windows.Controls;

namespace Torrovio.Diagnostics.Common.UI.Navigation;

/// <summary>
/// Interaction logic for UtilityNavigationView.xaml
/// </summary>
public partial class UtilityNavigationView : UserControl
{
    public UtilityNavigationView()
    {
        InitializeComponent();
    }
}
