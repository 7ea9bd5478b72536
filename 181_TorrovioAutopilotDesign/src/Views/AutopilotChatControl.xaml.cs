using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Views
{
    /// <summary>
    /// The autopilot's chat, the control the autopilot window hosts; its view model is the autopilot controller's UI.
    /// </summary>
    [Service(typeof(IAutopilotControl), ServiceType.User, SupportedContainers.Workbench)]
    public partial class AutopilotChatControl : TorrovioUserControl, IAutopilotControl
    {
        public AutopilotChatControl()
        {
            InitializeComponent();
        }
    }
}
