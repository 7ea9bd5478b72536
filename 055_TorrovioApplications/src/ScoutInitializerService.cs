/*
 * Loads the native interop layers once and makes sure the container can resolve
 * IScoutRemotingService. The once-only flag is static, so the three interop Initialize calls run a
 * single time across all instances. The registration check runs on every Initialize call against
 * this instance's container.
 */
using RaltaRix;
using RaltaRix.Utils;
using Torrovio.Core;
using Torrovio.Interop;
using Torrovio.Interop.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Applications
{
    /// <summary>
    /// This is a singleton class that gets loaded when the application or component starts up.
    /// This class is very specific to the runtime project and this is not generalized.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(IScoutInitializerService))]
    
    public class ScoutInitializerService : IScoutInitializerService, IStartupInitialization
    {
        private readonly IDIContainer mContainer;

        private static bool mInitialized;

        public ScoutInitializerService(IDIContainer container)
        {
            this.mContainer = container;
        }

        public void Initialize()
        {
            if (!mInitialized)
            {
                mInitialized = true;
                // The search path comes from the container and is handed to each interop layer in
                // turn.
                string nativeSearchPath = NativeFileHelper.GetNativeSearchPath(mContainer);
                ScoutInterop.Initialize(nativeSearchPath);
                ServiceRemotingInterop.Initialize(nativeSearchPath);
                ScoutRemotingInterop.Initialize(nativeSearchPath);
            }

            if (((IServiceProvider)mContainer).GetService(typeof(IScoutRemotingService)) is null)
            {
                // The current Instance is read once here, and the registered factory keeps
                // returning that same object.
                var scoutService = ScoutRemotingService.Instance;
                mContainer.AddSingleton<IScoutRemotingService>(() => scoutService);
            }
        }
    }
}
