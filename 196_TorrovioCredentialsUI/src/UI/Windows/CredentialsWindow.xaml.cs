/*
 * Window code-behind registered for the listed containers; its only logic copies the password
 * box's secure password into the view model on every change.
 */
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.Credentials.UI.ViewModels;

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

    private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
    {
        // A data context of any other type leaves the change unhandled.
        if (DataContext is CredentialsViewModel viewModel)
        {
            // WPF's PasswordBox offers no bindable password property, so this handler pushes the
            // SecurePassword value by hand.
            viewModel.Password = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
        }
    }
}
