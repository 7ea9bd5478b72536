/*
 * Tray icon control whose bindable TrayIcon dependency property pushes each non-null
 * System.Drawing.Icon into the base TaskbarIcon's Icon property.
 */
using System.Windows;

namespace Torrovio.Runtime.UI.Controls
{
    public class TorrovioTaskBarIcon : Hardcodet.Wpf.TaskbarNotification.TaskbarIcon
    {
        public static readonly DependencyProperty TrayIconDependencyProperty =
            DependencyProperty.Register("TrayIcon", typeof(System.Drawing.Icon), typeof(TorrovioTaskBarIcon), new PropertyMetadata(null, OnTrayIconPropertyChanged));

        public System.Drawing.Icon TrayIcon
        {
            get { return (System.Drawing.Icon)GetValue(TrayIconDependencyProperty); }
            set { SetValue(TrayIconDependencyProperty, value); }
        }

        private static void OnTrayIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is skipped, so clearing TrayIcon leaves the last icon on screen.
            if (e.NewValue is System.Drawing.Icon icon)
            {
                ((TorrovioTaskBarIcon)d).Icon = icon;
            }
        }
    }
}
