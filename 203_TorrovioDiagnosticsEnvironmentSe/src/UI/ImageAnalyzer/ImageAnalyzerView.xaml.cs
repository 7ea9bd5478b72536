using System.Windows.Controls;

namespace Torrovio.Diagnostics.EnvironmentService.UI.ImageAnalyzer;

/// <summary>
/// Interaction logic for ImageAnalyzerView.xaml
/// </summary>
public partial class ImageAnalyzerView : UserControl
{
    public ImageAnalyzerView()
    {
        InitializeComponent();
    }
}
