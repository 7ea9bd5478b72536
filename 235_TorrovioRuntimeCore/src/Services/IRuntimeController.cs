/*
 * Contract that loads one runtime package at a time from a package path, exposes the package and
 * its path, and unloads it so that another can be loaded. Initialize hands the startup options to
 * the runtime options service. Each loaded package gets its own dependency injection provider
 * through RuntimeDiProvider. LoadedPackage and LoadedPackagePath are null while nothing is loaded.
 * UnloadPackage disposes everything tied to the package and returns the controller to a state
 * where it can load again.
 */
using Torrovio.Deployment.Services;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services
{
    public interface IRuntimeController
    {
        /// <summary>
        /// Gets the IRuntimePackage that is currently loaded.
        /// Will be null is no package is loaded.
        /// </summary>
        IRuntimePackage LoadedPackage { get; }

        /// <summary>
        /// Gets the full path for the file that is currently loaded.
        /// Will be null is no package is loaded.
        /// </summary>
        string LoadedPackagePath { get; }

        /// <summary>
        /// Gets the instance of IDIProvider to use for this runtime.  When loading multiple packages simultaneously
        /// from the same runtime controller, RuntimeDiProvider is the unique dependency injection provider for each
        /// runtime.
        /// </summary>
        IDIProvider RuntimeDiProvider { get; }

        /// <summary>
        /// Init command to load the startup options into the runtime options service.
        /// </summary>
        void Initialize(RuntimeOptions runtimeOptions);

        /// <summary>
        /// Loads a runtime package that can be found in the file location defined by packagePath.
        /// </summary>
        /// <param name="packagePath">The file path to the package mantra file (Test.mantra).</param>
        void LoadPackage(string packagePath);

        /// <summary>
        /// Unloads the currently loaded package and disposes all items associated with it (runtime.termiante()).
        /// The runtime controller is back in a state to load a new package once this method is called.
        /// </summary>
        bool UnloadPackage();
        
    }
}
