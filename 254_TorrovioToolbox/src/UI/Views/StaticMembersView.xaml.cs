/*
 * User control marked as a TorrovioStudio presentation service and usable as an
 * IToolboxManagerControl; the code-behind only loads its XAML.
 */
namespace Torrovio.Toolbox.UI.Views
{
    using Core.UI.Controls;
    using RaltaRix;
    using Toolbox.Services;

    /// <summary>
    /// Interaction logic for StaticMembersView.xaml
    /// </summary>
    [Service(typeof(StaticMembersView), ServiceType.Presentation, SupportedContainers.TorrovioStudio)]
    public partial class StaticMembersView : TorrovioUserControl, IToolboxManagerControl
    {
        public StaticMembersView()
        {
            // Loads the content defined in the markup.
            this.InitializeComponent();
        }
    }
}
