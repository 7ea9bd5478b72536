/*
 * WPF code-behind for a user control defined entirely in XAML, listed under both its class and its
 * interface, with no state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Runtime.UI.Controls
{
    /// <summary>
    /// Interaction logic for TestResultsControl.xaml
    /// </summary>
    [Service(typeof(TestResultsControl))]
    [Service(typeof(ITestResultsControl))]
    public partial class TestResultsControl : TorrovioUserControl, ITestResultsControl
    {
        public TestResultsControl()
        {
            // Loads the XAML markup so the control's content exists once construction finishes.
            InitializeComponent();
        }
    }
}
