/*
 * WPF user control exposed through IDiagnosticsView; it loads its XAML layout and reports a
 * constant view name.
 */
using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.ProcessService.UI.Wizard {
  public partial class OutputView : UserControl, IDiagnosticsView {
    private const string VIEW_NAME = "Output";

    public OutputView() {
      this.InitializeComponent();
    }

    /// <summary>
    /// Hands back this control itself, so the same instance is placed wherever View is shown.
    /// </summary>
    public UserControl View => this;
    public string ViewName => VIEW_NAME;
  }
}
