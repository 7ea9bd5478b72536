using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Tells the user of the configured what's-new version (WhatsNewDialogViewModel); shown once after an upgrade (WhatsNewSettingsService).
    /// </summary>
    [Service(typeof(WhatsNewDialogWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class WhatsNewDialogWindow : TorrovioWindow
    {
        public WhatsNewDialogWindow()
        {
            InitializeComponent();
        }
    }
}
