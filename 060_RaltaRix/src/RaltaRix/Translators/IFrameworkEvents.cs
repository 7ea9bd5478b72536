namespace RaltaRix.Translators
{
    using System;

    /// <summary>
    /// Interface implemented on the interop side, called by the broker to fire events.
    /// </summary>
    public interface IFrameworkEvents
    {
        /// <summary>
        /// Notification of a new window hwnd.  This notification occurs immediately after the window is created, utilizing SetWindowsHookEx.
        /// If beforeAdapter is false, the broker will hook a window adapter to fire property updates, etc.
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <param name="beforeAdapter">If processed before an adapter has been set to the window.</param>
        /// <returns>true if the window was successfully processed.</returns>
        bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter);

        /// <summary>
        /// Notification of that a hwnd has been destroyed.
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <returns>true if the window was destroyed.</returns>
        bool WindowDestroyedNotification(IntPtr hwnd);

        /// <summary>
        /// Notification of a method call on an object in the assembly.
        /// </summary>
        /// <param name="uiFramework">The UI framework of the assembly.</param>
        /// <param name="method">The method type enumerator.</param>
        void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method);
    }
}
