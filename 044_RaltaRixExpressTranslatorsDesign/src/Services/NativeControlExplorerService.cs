/*
 * Keeps at most one native control explorer window alive and routes control targets into its
 * explorer. Show creates the window lazily or recreates it once it has been disposed, Hide closes
 * and discards it, and SetControl only has an effect while a window exists.
 */
using System;
using RaltaRix.Adapters;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// Manages the native control explorer designer.
    /// </summary>
    [Service(typeof(INativeControlExplorerService), ServiceType.Singleton, SupportedContainers.VisualStudio | SupportedContainers.Studio)]
    public class NativeControlExplorerService : INativeControlExplorerService
    {
        /// <summary>
        /// Null until the first Show and again after Hide. SetControl checks it before use.
        /// </summary>
        NativeControlExplorerWindow mWindow;

        /// <summary>
        /// Shows the native explorer window.
        /// </summary>
        public void Show()
        {
            // A window closed by the user may be disposed but still referenced, so it is replaced
            // rather than shown again.
            if (mWindow == null || mWindow.IsDisposed)
                mWindow = new NativeControlExplorerWindow();
            mWindow.Show();
        }

        /// <summary>
        /// Hides the native explorer window.
        /// </summary>
        public void Hide()
        {
            if (mWindow != null)
            {
                mWindow.Close();
                mWindow.Dispose();
                // Clearing the field makes the next Show build a new window and makes SetControl
                // ignore targets until then.
                mWindow = null;
            }
        }

        /// <summary>
        /// Sets the specified control target.
        /// </summary>
        /// <param name="controlTarget">The control target.</param>
        public void SetControl(IControlTarget controlTarget)
        {
            if (controlTarget == null)
                throw new ArgumentNullException("controlTarget");
            // The null check runs first, so a null target throws even when no window is open.
            if (mWindow == null)
                return;
            // Only virtual controls and virtual control containers are passed to the explorer. Any
            // other target type is ignored without error.
            if (controlTarget is RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl virtualControl)
                mWindow.Explorer.SetObject(virtualControl);
            else
                if (controlTarget is RaltaRix.Adapters.Virtual.VirtualControlContainer controlContainer)
                mWindow.Explorer.SetObject(controlContainer);
        }
    }
}
