/*
 * Code-behind for the notification window; the constructor only loads its XAML through
 * InitializeComponent.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using System.Windows;

namespace Torrovio.Notifications.UI.Windows
{
    [Service(typeof(NotificationWindow), ServiceType.Design)]
    public partial class NotificationWindow : Window

    {
        public NotificationWindow()
        {
            InitializeComponent();
        }
    }
}
