/*
 * Lists two duplicate-registration cases for reparenting. IReparentingManager is tied to one
 * design component and works on native window handles. It queries window text, visibility, parent,
 * modal owner and size; takes notifications of selection, clicks, closing and link clicks; and
 * raises window lifecycle and state events.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;

using Torrovio.Interop.Services;
using RaltaRix.Serialization;

namespace RaltaRix.Services
{
    /// <summary>
    /// The two duplicate-registration cases: a type already registered, or a design component
    /// already registered.
    /// </summary>
    public enum ReparentingRegistrationExceptionType
    {
        TypeAlreadyRegistered,
        DesignComponentAlreadyRegistered
    }

    public interface IReparentingManager
    {
        IDesignComponent DesignComponent { get; }
        bool IsAdapterRegisteredForReparenting { get; }
        /// <summary>
        /// Window queries take an IntPtr handle; parent and modal-owner queries return handles as
        /// well.
        /// </summary>
        string GetWindowText(IntPtr windowHandle);
        bool GetWindowVisible(IntPtr windowHandle);
        IntPtr GetWindowParent(IntPtr windowHandle);
        IntPtr GetWindowToWhichWindowIsModal(IntPtr windowHandle);
        System.Drawing.Size GetCurrentWindowSize(IntPtr windowHandle);
        /// <summary>
        /// Notify methods pass selection, click, closing and link events in for a given window
        /// handle.
        /// </summary>
        void NotifyWindowUnselected(IntPtr windowHandle);
        void NotifyWindowSelected(IntPtr windowHandle);
        void NotifyWindowClicked(IntPtr windowHandle);
        void NotifyWindowClosing(IntPtr windowHandle);
        void NotifyWindowLinkClicked(IntPtr windowHandle);
        void NotifyDesignComponentRegisteredForReparenting();
        void BeforeWindowReparented(IntPtr windowHandle);
        /// <summary>
        /// Returns the handle of the selected reparented window.
        /// </summary>
        IntPtr GetSelectedReparentedWindow();
        bool IsOwnedByNonActiveWindow(IntPtr windowHandle);
        /// <summary>
        /// Maps a component to its window handle.
        /// </summary>
        IntPtr GetWindowForComponent(IComponent component);

        /// <summary>
        /// WindowCreated and WindowTextChanged have their own argument types; the other four events
        /// use WindowNotificationEventArgs.
        /// </summary>
        event WindowCreatedDelegate WindowCreated;
        event WindowDestroyedDelegate WindowDestroyed;
        event WindowTextChangedDelegate WindowTextChanged;
        event WindowNotificationDelegate WindowResized;
        event WindowNotificationDelegate WindowSelected;
        event WindowNotificationDelegate WindowActivated;
    }
}
