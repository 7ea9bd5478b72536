/*
 * Contract for the life cycle of child runtimes: load them against a parent, start them with
 * shared start arguments, stop them with an optional force, and enumerate them. The manager is
 * disposable as a whole.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    public interface IChildRuntimeManager : IDisposable
    {
        /// <summary>
        /// Returns all the child runtimes managed by this manager
        /// </summary>
        IEnumerable<IRuntime> GetRuntimes();

        /// <summary>
        /// Loads all the child runtimes managed by this manager
        /// </summary>
        void LoadRuntimes(IRuntime parentRuntime);

        /// <summary>
        /// Starts all the child runtimes managed by this manager
        /// </summary>
        void StartRuntimes(RuntimeStartArguments runtimeStartArgs);

        /// <summary>
        /// Stops all the chid runtimes managed by this manager.
        /// </summary>
        void StopRuntimes(bool forceStop = false);

        /// <summary>
        /// Takes the provider that lists the child packages. No parent runtime is passed here;
        /// LoadRuntimes receives that instead.
        /// </summary>
        void Initialize(IChildPackageProvider childPackageProvider);
    }
}
