/*
 * Supplies the screen rectangle used when no host window anchors notifications.
 */
using System.Windows;

namespace Torrovio.Notifications.Services
{
    public interface INotificationWindowManagementService
    {
        Rect GetScreenRectangle();
    }
}
