using Torrovio.Core.UI.Controls;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Views
{
    /// <summary>
    /// The banner over an item the autopilot generated, until it is dismissed (its view model is AIBannerViewModel).
    /// </summary>
    [Service(typeof(IAIBannerControl), ServiceType.User, SupportedContainers.Workbench)]
    public partial class AIBannerView : TorrovioUserControl, IAIBannerControl
    {
        public AIBannerView()
        {
            InitializeComponent();
        }
    }
}
