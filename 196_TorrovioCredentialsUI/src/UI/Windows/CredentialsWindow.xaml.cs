using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Credentials.UI.UI.Windows;

[Service(typeof(CredentialsWindow),
        ServiceType.Explorer,
        SupportedContainers.TorrovioTaskPane | SupportedContainers.TorrovioTaskHostContainer)]
public partial class CredentialsWindow : TorrovioWindow
{
    public CredentialsWindow()
    {
        InitializeComponent();
    }
}
