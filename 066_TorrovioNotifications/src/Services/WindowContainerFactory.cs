/*
 * Rejects a null window, resolves a container from the DI provider and binds it with Intialize, so
 * callers always receive a container whose NativeWindow is set.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    [Service(typeof(IWindowContainerFactory), ServiceType.Design)]
    public class WindowContainerFactory : IWindowContainerFactory
    {
        private readonly IDIProvider mDIProvider;

        public WindowContainerFactory(IDIProvider dIProvider)
        {
            mDIProvider = dIProvider;
        }
        public IWindowContainer CreateContainer(Window window)
        {
            if (window is null)
                throw new ArgumentNullException(nameof(window));

            IWindowContainer windowContainer = mDIProvider.GetInstance<IWindowContainer>();
            windowContainer.Intialize(window);
            return windowContainer;
        }
    }
}
