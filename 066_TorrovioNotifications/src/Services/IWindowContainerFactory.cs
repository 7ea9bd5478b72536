/*
 * Creates an IWindowContainer bound to a given WPF Window.
 */
using System.Windows;

namespace Torrovio.Notifications.Services
{
    public interface IWindowContainerFactory
    {
        IWindowContainer CreateContainer(Window window);
    }
}
