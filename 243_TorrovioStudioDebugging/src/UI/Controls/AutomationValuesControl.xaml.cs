/*
 * Code-behind for a user control whose layout is defined in its XAML; the Service attribute
 * registers it under its own type for the DDI container.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Studio.Debugging.Services;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.Debugging.UI.Controls
{
    [Service(typeof(AutomationValuesControl), ServiceType.Service, SupportedContainers.DDI)]
    public partial class AutomationValuesControl : TorrovioUserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout into this control.
        /// </summary>
        public AutomationValuesControl() => InitializeComponent();
    }
}
