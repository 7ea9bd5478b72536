using System.Windows.Controls;

namespace Torrovio.Diagnostics.EnvironmentService.UI.AssemblyAnalyzer;

/// <summary>
/// Interaction logic for AssemblyView.xaml
/// </summary>
public partial class AssemblyView : UserControl
{
    public AssemblyView()
    {
        InitializeComponent();
    }
}
