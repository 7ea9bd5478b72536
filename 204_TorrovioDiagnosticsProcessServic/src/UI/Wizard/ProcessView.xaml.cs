/*
 * WPF user control that loads its XAML layout and satisfies IDiagnosticsView by exposing itself
 * under a fixed name.
 */
using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.ProcessService.UI.Wizard {
  public partial class ProcessView : UserControl, IDiagnosticsView {
    /// <summary>
    /// Unlike the class name, the reported name is "Process Selection", with a space.
    /// </summary>
    private const string VIEW_NAME = "Process Selection";

    public ProcessView() {
      this.InitializeComponent();
    }

    public UserControl View => this;
    public string ViewName => VIEW_NAME;
  }
}
