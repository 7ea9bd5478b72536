/*
 * Creates and controls the child runtimes of a parent runtime, one per child package. Calls must
 * follow the order Initialize, LoadRuntimes, StartRuntimes, then StopRuntimes; Dispose releases
 * the child containers. mLock guards the runtime list and the started flag. GetRuntimes,
 * StartRuntimes and StopRuntimes throw "Runtimes not loaded" until LoadRuntimes has run, and again
 * after Dispose.
 */
using System;
using System.Collections.Generic;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IChildRuntimeManager), ServiceType.Singleton, SupportedContainers.Studio)]
    public class StudioChildRuntimeManager : IChildRuntimeManager, IDisposable
    {
        private readonly IDIProvider mDIProvider;
        private readonly object mLock = new object();

        /// <summary>
        /// Package source for a top-level parent; Initialize must set it before LoadRuntimes.
        /// </summary>
        private IChildPackageProvider mChildPackageProvider;
        /// <summary>
        /// Null means not loaded; VerifyLoaded throws until LoadRuntimes creates it.
        /// </summary>
        private List<IRuntime> mRuntimes;
        /// <summary>
        /// Set by the first StartRuntimes, so later calls start nothing. StopRuntimes requires it
        /// when there are children.
        /// </summary>
        private bool mStarted;

        public StudioChildRuntimeManager(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public IEnumerable<IRuntime> GetRuntimes()
        {
            VerifyLoaded();

            lock (mLock)
            {
                // Returns a copy taken under the lock, so callers enumerate a snapshot while the
                // list changes.
                return mRuntimes.ToArray();
            }
        }

        public void LoadRuntimes(IRuntime parentRuntime)
        {
            if (parentRuntime == null)
                throw new ArgumentNullException(nameof(parentRuntime));
            if (mChildPackageProvider == null)
                throw new InvalidOperationException($"{nameof(StudioChildRuntimeManager)} has not been initialized. Call {nameof(Initialize)} before {nameof(LoadRuntimes)}.");

            lock (mLock)
            {
                // Loading happens once; later calls return even if they pass a different parent.
                if (mRuntimes != null)
                    return; // Already loaded

                var containerFactory = mDIProvider.GetInstance<IStudioRuntimeContainerFactory>();
                mRuntimes = new List<IRuntime>();

                // A top-level parent (no ParentRuntime) uses the provider from Initialize, while a
                // nested parent supplies its own provider from its container.
                var childPackageProvider = parentRuntime.ParentRuntime == null
                    ? mChildPackageProvider
                    : parentRuntime.GetInstance<IChildPackageProvider>();
            
                var packages = childPackageProvider.GetChildPackages();
                foreach (var package in packages)
                {
                    // A resolver is resolved for each package and initialized with it, so each
                    // child container starts from its own package.
                    var childRuntimeId = mDIProvider.GetInstance<IChildStartupIdResolver>();
                    childRuntimeId.Initialize(package);
                    var container = containerFactory.CreateContainer(null, childRuntimeId, false, parentRuntime, package);
                    var runtime = container.GetInstance<IRuntime>();
                    var optsSvc = container.GetInstance<IRuntimeOptionsService>();
                    var options = optsSvc.GetOptions();
                    // Child options are marked as Studio-started, as the top-level run's options
                    // are.
                    options.StartedByStudio = true;
                    optsSvc.SetOptions(options);
                    
                    // Each runtime is added to the list before LoadChild is called with the
                    // parent.
                    mRuntimes.Add(runtime);
                    runtime.LoadChild(parentRuntime);
                }
            }
        }

        public void StartRuntimes(RuntimeStartArguments runtimeStartArgs)
        {
            if (runtimeStartArgs == null)
                throw new ArgumentNullException(nameof(runtimeStartArgs));

            VerifyLoaded();
            lock (mLock)
            {
                // Repeated calls are ignored, so each child receives StartChild only once.
                if (mStarted)
                    return;

                mStarted = true;
                mRuntimes.ForEach(runtime => runtime.StartChild(runtimeStartArgs));
            }
        }

        public void StopRuntimes(bool forceStop = false)
        {
            VerifyLoaded();
            // With no children this returns before the started check, so stopping an unstarted
            // empty set does not throw.
            if (mRuntimes.Count == 0)
                return;

            if (!mStarted)
                throw new ApplicationException("Runtimes not started.");

            lock (mLock)
            {
                // Every child gets the same forceStop value.
                mRuntimes.ForEach(r => r.Stop(forceStop));
            }
        }

        public void Initialize(IChildPackageProvider childPackageProvider)
        {
            // Null is rejected, so LoadRuntimes cannot pass its own check with a null provider.
            mChildPackageProvider = childPackageProvider ?? throw new ArgumentNullException(nameof(childPackageProvider));
        }

        public void Dispose()
        {
            lock (mLock)
            {
                // Each child's DI container is disposed through its runtime. The list is then
                // nulled, so the manager reads as not loaded until LoadRuntimes runs again.
                mRuntimes?.ForEach(r => r.GetService<IDIContainer>().Dispose());
                
                mRuntimes = null;
            }
        }

        private void VerifyLoaded()
        {
            if (mRuntimes == null)
                throw new ApplicationException("Runtimes not loaded.");
        }
    }
}
