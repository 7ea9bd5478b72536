using System.Windows;
using System.Windows.Controls;
using RaltaRix.Server;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;

namespace Torrovio.Design.Windows
{
    /// <summary>
    /// The dialog that points the studio at a Robot Manager server and connects to it with a user name and password.
    /// Shown by <see cref="IDialogService"/>; its result is true once the connection is made.
    /// </summary>
    [Service(typeof(ChangeServerWindow), ServiceType.Transient, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class ChangeServerWindow : TorrovioWindow, IDialogResultProvider<bool>
    {
        private readonly IServerConnectionService mServerConnectionService;
        private readonly TextBox mServerUrl = new TextBox();
        private readonly TextBox mUserName = new TextBox();
        private readonly PasswordBox mPassword = new PasswordBox();
        private readonly TextBlock mError = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };

        public ChangeServerWindow(IServerConnectionService serverConnectionService)
        {
            mServerConnectionService = serverConnectionService;
            Title = "Server settings";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            mServerUrl.Text = serverConnectionService.GetServerConfigurationItem(ServerType.RobotManager)?.BaseUrl ?? serverConnectionService.ServerUrl;

            var connect = new Button { Content = "Connect", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            connect.Click += (sender, e) => ConnectToServer();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(connect);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "Robot Manager URL" });
            panel.Children.Add(mServerUrl);
            panel.Children.Add(new Label { Content = "User name" });
            panel.Children.Add(mUserName);
            panel.Children.Add(new Label { Content = "Password" });
            panel.Children.Add(mPassword);
            panel.Children.Add(mError);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// True when the studio is connected to the server the dialog was closed with.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Stores the server address and the credentials, connects, and closes the dialog when the connection is made.
        /// </summary>
        protected internal void ConnectToServer()
        {
            var serverItem = mServerConnectionService.GetServerConfigurationItem(ServerType.RobotManager);
            serverItem.Enabled = true;
            serverItem.BaseUrl = mServerUrl.Text;
            mServerConnectionService.SetServerCredentials(mUserName.Text, mPassword.SecurePassword);
            mServerConnectionService.SetServerItemAuthenticationType(serverItem, global::RaltaRix.Server.Configuration.AuthenticationType.Basic.ToString());
            mServerConnectionService.SetServerConfigurationItem(serverItem, ServerType.RobotManager);

            Result = mServerConnectionService.Connect(ServerType.RobotManager, true, ExceptionNotificationType.All);
            if (!Result)
            {
                mError.Text = "Failed to connect to the server.";
                return;
            }

            Close();
        }
    }
}
