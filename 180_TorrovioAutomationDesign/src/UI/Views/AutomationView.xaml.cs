/*
 * Shows an automation's Windows Forms diagram inside a WPF view that is registered as the
 * importable, testable designer for automation files; each new data context replaces the hosted
 * diagram.
 */
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Design.ViewModels;

namespace Torrovio.Automation.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for AutomationView.xaml
    /// </summary>
    [DesignerView(200, ".pAutomation", KnownFileType.Automation, SupportsImport = true, SupportsTesting = true)]
    [Service(typeof(AutomationView), ServiceType.Design, SupportedContainers.Pag)]
    public partial class AutomationView : TorrovioUserControl
    {
        public AutomationView()
        {
            this.InitializeComponent();
            // Subscribing after InitializeComponent means the named mDiagramHost element already
            // exists when the handler runs.
            DataContextChanged += OnDataContextChanged;
        }

        // a Windows Forms control cannot be bound: the host takes the view model's diagram when the view model is set
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that is null or not a DesignComponentViewModel, or a view that is not a
            // Forms control, sets the child to null and leaves the host empty.
            mDiagramHost.Child = (e.NewValue as DesignComponentViewModel)?.LegacyDesignComponentView as System.Windows.Forms.Control;
        }
    }
}
