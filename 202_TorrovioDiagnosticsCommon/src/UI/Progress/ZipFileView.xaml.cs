/*
 * Code-behind that only loads the ZipFileView markup when constructed.
 */
using System.Windows.Controls;

namespace Torrovio.Diagnostics.Common.UI.Progress;

/// <summary>
/// Interaction logic for ZipFileView.xaml
/// </summary>
public partial class ZipFileView : UserControl
{
    public ZipFileView()
    {
        InitializeComponent();
    }
}
