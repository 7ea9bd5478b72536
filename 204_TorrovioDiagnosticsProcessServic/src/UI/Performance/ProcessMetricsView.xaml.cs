/*
 * WPF code-behind for a user control that reports itself as an IDiagnosticsView named "Process
 * Metrics".
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.ProcessService.UI.Performance
{
    public partial class ProcessMetricsView : UserControl, IDiagnosticsView
    {
        const string VIEW_NAME = "Process Metrics";

        public ProcessMetricsView()
        {
            InitializeComponent();
        }

        public UserControl View => this;

        /// <summary>
        /// Always yields the same constant, so every instance reports an identical name.
        /// </summary>
        public string ViewName => VIEW_NAME;
    }
}
