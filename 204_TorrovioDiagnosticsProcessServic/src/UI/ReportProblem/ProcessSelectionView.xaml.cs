/*
 * Code-behind for a WPF user control that only loads its XAML layout on construction.
 */
using System.Windows.Controls;

namespace Torrovio.Diagnostics.ProcessService.UI.ReportProblem {
  public partial class ProcessSelectionView : UserControl {
    public ProcessSelectionView() {
      this.InitializeComponent();
    }
  }
}
