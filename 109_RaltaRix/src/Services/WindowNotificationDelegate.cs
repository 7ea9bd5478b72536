/*
 * Delegate types for IReparentingManager window events. Created and text-changed events carry
 * their own argument types, while destroyed and general notifications share
 * WindowNotificationEventArgs.
 */
using RaltaRix.Design;

namespace RaltaRix.Services
{
    public delegate void WindowCreatedDelegate(object sender, WindowCreatedEventArgs args);
    public delegate void WindowDestroyedDelegate(object sender, WindowNotificationEventArgs args);
    public delegate void WindowNotificationDelegate(object sender, WindowNotificationEventArgs args);
    public delegate void WindowTextChangedDelegate(object sender, WindowTextChangedEventArgs args);
}
