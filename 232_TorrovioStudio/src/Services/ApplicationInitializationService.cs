using System;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's start: <see cref="Initialize"/>, called by the application before its window is shown, starts the
    /// services that wait for the start (the startup options, the session switch of the system events);
    /// <see cref="NotifyStarted"/>, called once the window is shown, raises <see cref="IApplicationStartupService.Initialized"/>
    /// for the services that run then (the startup options, the what's new dialog).
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class ApplicationInitializationService : IApplicationInitializationService, IApplicationStartupService
    {
        private readonly IDIProvider mProvider;
        private bool mInitialized;
        private bool mStarted;

        /// <summary>
        /// The startup services are resolved in <see cref="Initialize"/>: they take this service (as
        /// <see cref="IApplicationStartupService"/>) themselves.
        /// </summary>
        public ApplicationInitializationService(IDIProvider provider)
        {
            mProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <inheritdoc />
        public event EventHandler Initialized;

        /// <inheritdoc />
        public void Initialize()
        {
            // Once only: a second call would attach the startup handlers twice.
            if (mInitialized)
            {
                return;
            }

            mInitialized = true;
            mProvider.GetInstance<IStartupOptionsService>().Initialize();
            mProvider.GetInstance<ISystemEventsManager>().Initialize();
        }

        /// <inheritdoc />
        public void NotifyStarted()
        {
            // The window is shown once; the services that run after the start run once.
            if (mStarted)
            {
                return;
            }

            mStarted = true;
            Initialized?.Invoke(this, EventArgs.Empty);
        }
    }
}
