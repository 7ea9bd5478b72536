/*
 * WPF code-behind for a user control that exposes itself through IDiagnosticsView under the
 * constant name "Debugger Status".
 */
using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.ProcessService.UI.Monitor
{
    public partial class DebuggerStatusView : UserControl, IDiagnosticsView
    {
        const string VIEW_NAME = "Debugger Status";

        public DebuggerStatusView()
        {
            // Loads the paired XAML layout; the named elements it declares are null until this
            // runs.
            InitializeComponent();
        }

        public UserControl View => this;

        public string ViewName => VIEW_NAME;
    }
}
