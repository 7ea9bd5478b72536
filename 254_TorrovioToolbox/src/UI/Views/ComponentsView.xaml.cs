/*
 * User control marked as a TorrovioStudio presentation service and usable as an
 * IToolboxManagerControl; all layout and behaviour come from its XAML.
 */
namespace Torrovio.Toolbox.UI.Views
{
    using Core.UI.Controls;
    using RaltaRix;
    using Toolbox.Services;

    /// <summary>
    /// Interaction logic for ComponentsView.xaml
    /// </summary>
    [Service(typeof(ComponentsView), ServiceType.Presentation, SupportedContainers.TorrovioStudio)]
    public partial class ComponentsView : TorrovioUserControl, IToolboxManagerControl
    {
        public ComponentsView()
        {
            // Builds the control tree declared in the markup.
            this.InitializeComponent();
        }
    }
}
