using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Tells the user which version of the studio now runs; shown once after an upgrade (WhatsNewSettingsService).
    /// </summary>
    [Service(typeof(WhatsNewDialogWindow), ServiceType.View, SupportedContainers.AppDomain)]
    public partial class WhatsNewDialogWindow : TorrovioWindow
    {
        public WhatsNewDialogWindow()
        {
            InitializeComponent();
            versionText.Text = $"Welcome to version {GetType().Assembly.GetName().Version} of the studio.";
        }
    }
}
