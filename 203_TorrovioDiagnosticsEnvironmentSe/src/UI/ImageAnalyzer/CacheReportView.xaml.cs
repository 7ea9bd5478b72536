using System.Windows.Controls;

namespace Torrovio.Diagnostics.EnvironmentService.UI.ImageAnalyzer;

/// <summary>
/// Interaction logic for CacheReportView.xaml (its data context is the image analyzer's report of the selected cache folder)
/// </summary>
public partial class CacheReportView : UserControl
{
    public CacheReportView()
    {
        InitializeComponent();
    }
}
