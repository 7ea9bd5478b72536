using System;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// <see cref="IAgileDesktopController"/>
    /// 
    /// An IAgileDesktopController manages the behavior and relationship between the execution model runtime and an agile desktop.
    /// These can be specific products (ie. RaltaRix Testing Desktop or another product) or a generic instance enabled via a few 
    /// startup arguments to provide a basic utilitarian desktop.
    /// </summary>
    public interface IAgileDesktopController : IDisposable
    {

        /// <summary>
        /// Gets the flag specifying whether or not an agile desktop is available in the requested runtime.
        /// </summary>
        bool IsAgileDesktopAvailable { get; }

        /// <summary>
        /// Gets the product name of the agile desktop that is being managed by this controller.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Starts the agile desktop associated with this agile desktop controller.
        /// </summary>
        /// <param name="diContainer">IDIContainer instance for creating new injectable rules.</param>
        /// <param name="runtime">IRuntime instance associated with this agile desktop controller.</param>
        /// <returns>True unless startup fails, in which case it returns false.</returns>
        bool StartAgileDesktop(IDIContainer diContainer, object runtime);

        /// <summary>
        /// Stops the agile desktop if it is running, ignored if not.
        /// </summary>
        void StopAgileDesktop();

        /// <summary>
        /// Shuts down the managed agile desktop.  Use when application is exiting.
        /// </summary>
        void ShutdownAgileDesktop();

        /// <summary>
        /// When requested by the runtime to determine if the agile desktop is in a state where it can be safely
        /// started without possible data loss or harm, agile desktops can veto this piece of information.
        /// The caller must provide a string argument to house the message user is to be provided when the runtime
        /// receives the false return value.
        /// </summary>
        /// <param name="message">Holds the message to return in the saturated runtime state (no windows to interact with).</param>
        bool CanStartAgileDesktop(out string message);
    }
}
