/*
 * Shows automation results in a window owned by the given window, with the supplied view model as
 * the data context for its bindings.
 */
using System.Windows;
using Torrovio.Core.UI;
using Torrovio.Core.UI.Controls;
using Torrovio.RobotRuntimeHelper.ViewModels;

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    public partial class AutomationResultsWindow : TorrovioWindow
    {
        #region Constructors

        public AutomationResultsWindow(Window owner, AutomationResultsViewModel automationResultsViewModel)
        {
            Owner = owner;
            DataContext = automationResultsViewModel;
            InitializeComponent();
        }

        #endregion
    }
}
