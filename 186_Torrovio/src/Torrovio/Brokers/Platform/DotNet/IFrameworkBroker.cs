/*
 * Defines what each UI framework broker must offer the platform broker, on top of the shared
 * IFrameworkEvents members. The platform broker uses IsFrameworkWindow to decide which windows a
 * framework broker owns, passing the window's current class name. It uses GetTopLevelHwndForObject
 * to find where a tracked object is shown. AddHostedControls and RemoveHostedControls add and
 * remove whole embedded object trees in the control HWND map, keyed by their root.
 * ConfiguredTranslators supplies the default translator descriptions that a translator manager can
 * merge with its own configuration.
 */
using System;
using Torrovio.Remoting;

using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Interface for interactions between framework brokers (i.e windows forms, wpf) and the platform broker. 
    /// </summary>
    public interface IFrameworkBroker : IFrameworkEvents
    {
        #region properties

        /// <summary>
        /// A user readable name for the broker
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a reference to the default array of supported translators
        /// </summary>
        DotNetTranslator[] ConfiguredTranslators { get; }

        #endregion properties

        #region methods

        /// <summary>
        /// Whether the broker deems the hwnd a framework window
        /// </summary>
        /// <param name="hwnd">The hwnd to check</param>
        /// <param name="className">Current class name for the given hwnd</param>
        /// <returns>Whether the broker considers it framework window</returns>
        bool IsFrameworkWindow(IntPtr hwnd, string className);

        /// <summary>
        /// Takes the control as a plain object, like the other object-based members here and in
        /// IPlatformBroker, so callers need no reference to the framework's control types; the
        /// meaning of the returned bool is left to each implementation.
        /// </summary>
        bool UntrackControl(object o);

        /// <summary>
        /// Obtains the top level HWND for the given object
        /// </summary>
        /// <param name="objectId">The object logical ID to get the top level HWND for</param>
        /// <returns>Top level HWND if rendered or null if not</returns>
        IntPtr GetTopLevelHwndForObject(UInt64 objectId);

        /// <summary>
        /// Adds HWNDs to the map for the given object tree. This allows the broker to supply PAL
        /// references to those objects as well. The HWNDs for these controls are typically set to
        /// 0 since they are not represented by HWND but they are required so that PAL references
        /// can be supplied.
        /// </summary>
        /// <param name="host">The root of the tree to add to the map</param>
        /// <param name="parentUri">The URI of the host; this can and will change over time</param>
        /// <param name="hwnd">The HWND of the tag file representing the embedded tree.
        ///                    This must not be zero</param>
        /// <returns>Whether the hwnd map changed</returns>
        bool AddHostedControls(Object host, IpcUri parentUri, IntPtr hwnd);

        /// <summary>
        /// Removes all hosted controls with the same root as the given root from the
        /// control hwnd map.
        /// </summary>
        /// <param name="host">The root of the embedded tree. This assumes the root
        ///                    itself exists in the map</param>
        void RemoveHostedControls(Object host);

        #endregion methods
    }
}
