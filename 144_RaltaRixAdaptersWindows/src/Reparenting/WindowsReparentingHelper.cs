/*
 * Reads the off-screen state of a window through a block of shared memory set up for the window's
 * process, and tracks pop-up windows against the tracked windows that own them.
 * GetHiddenWindowInfo sends a custom message that carries the shared memory handle. A zero reply
 * means the block holds a HiddenWindowInfo, which IsWindowMovedOffScreen and GetCurrentWindowSize
 * then read. TrackedWindowInfo keeps a list of pop-ups for each tracked window and hooks a handler
 * to each pop-up's ForegroundWindowSet. FindPopupOwner climbs parent and owner links through
 * GetParentOrOwner until it reaches a tracked window.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Memory;
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Windows.Reparenting
{
    /// <summary>
    /// Sequential layout with Pack 4 fixes the field order and alignment used when this struct is
    /// marshalled into and out of the shared memory block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    public struct HiddenWindowInfo
    {
        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL rather than a 1-byte value, which keeps the offsets of
        /// the later fields fixed.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        bool mIsWindowHidden;
        OriginalWindowType mOriginalType;
        RaltaRix.Interop.External.Windows.RECT mOriginalRect;
        /// <summary>
        /// GetCurrentWindowSize takes its width and height from this rectangle.
        /// </summary>
        RaltaRix.Interop.External.Windows.RECT mCurrentRect;

        public bool IsWindowHidden { get { return mIsWindowHidden; } }
        public RaltaRix.Interop.External.Windows.RECT OriginalRect { get { return mOriginalRect; } }
        public RaltaRix.Interop.External.Windows.RECT CurrentRect { get { return mCurrentRect; } }

        public OriginalWindowType OriginalWindowType { get { return mOriginalType; } }
    }

    class TrackedWindowInfo
    {
        private readonly IWindow mWindow;
        private readonly List<IWindow> mPopUpWindows;
        private WindowStatus mWindowStatus;

        public TrackedWindowInfo(IWindow window, WindowStatus windowStatus, List<IWindow> popUpWindows)
        {
            mWindow = window;
            mWindowStatus = windowStatus;
            mPopUpWindows = popUpWindows;
        }

        public IWindow IWindow { get { return mWindow; } }
        public WindowStatus WindowStatus { get { return mWindowStatus; } set { mWindowStatus = value;} }
        public List<IWindow> PopUpWindows { get { return mPopUpWindows; } }
        /// <summary>
        /// A window that is already in the list is skipped, so the handler is attached at most once
        /// for each window added.
        /// </summary>
        public void AddPopUpWindow(IWindow window, WindowEventHandler eventHandler)
        {
            if (!PopUpWindows.Contains(window))
            {
                lock (PopUpWindows)
                {
                    PopUpWindows.Add(window);
                }

                window.ForegroundWindowSet += eventHandler;
            }
        }

        /// <summary>
        /// The handler is detached only when the window was in the list, mirroring AddPopUpWindow.
        /// </summary>
        public void RemovePopUpWindow(IWindow window, WindowEventHandler windowEventHandler)
        {
            if (PopUpWindows.Contains(window))
            {
                lock (PopUpWindows)
                {
                    PopUpWindows.Remove(window);
                }
                window.ForegroundWindowSet -= windowEventHandler;
            }
        }

        /// <summary>
        /// Takes a copy under the lock and loops over that copy, because RemovePopUpWindow changes
        /// the list, and changing a List during foreach throws InvalidOperationException.
        /// </summary>
        public void RemovePopUpWindows(WindowEventHandler windowEventHandler)
        {
            List<IWindow> arrClone;
            lock(PopUpWindows)
            {
                arrClone = new List<IWindow>(this.mPopUpWindows);
            }

            foreach (IWindow popUpWindow in arrClone)
            {
                RemovePopUpWindow(popUpWindow, windowEventHandler);
            }
        }

        /// <summary>
        /// This method finds the owner of a pop-up window.
        /// Owners can be found either via GetParent() or GetOwner().
        /// If we do not find a direct owner with GetParent() or GetOwner(), we break the search as soon as we find a tracked window.
        /// Parent might not always be the owner (Example: Other window is accessing the dialog created by our window).
        /// </summary>
        public static IntPtr FindPopupOwner(IntPtr popUpWindow, Dictionary<IntPtr, TrackedWindowInfo> trackedWindows)
        {
            // Each pass tests the parent or owner of nextParent, never nextParent itself, so the
            // pop-up is never returned as its own owner. Example: P is owned by O (untracked), and
            // O's parent T is tracked. The first pass checks O and misses; the second pass, with
            // nextParent = O, finds T and returns it.
            IntPtr popupOwner = IntPtr.Zero; // No owner

            // First keep finding parent windows. We will try to find the tracked window.
            // If found, break the search.
            // Also break if no parent is found - This happens when we have reached top level window.
            for (IntPtr nextParent = popUpWindow; nextParent != IntPtr.Zero; nextParent = WindowsReparentingHelper.GetParentOrOwner(nextParent))
            {
                // If we found the parent that is tracked, it means we found the popup owner.
                if (trackedWindows.ContainsKey(WindowsReparentingHelper.GetParentOrOwner(nextParent)))
                {
                    popupOwner = WindowsReparentingHelper.GetParentOrOwner(nextParent);
                    break;
                }
            }

            // Stays IntPtr.Zero when the chain runs out of parents and owners without reaching a
            // tracked window.
            return popupOwner;
        }
    }

    /// <summary>
    /// Helper class for Windows Reparenting adapter.
    /// </summary>
    public static class WindowsReparentingHelper
    {
        /// <summary>
        /// False whenever the query fails; true only when it succeeds and the returned flag reports
        /// the window as hidden.
        /// </summary>
        internal static bool IsWindowMovedOffScreen(IWindow window)
        {
            bool isWindowMovedOffScreen = false;
            HiddenWindowInfo hiddenWindowInfo;
            if (GetHiddenWindowInfo(window, out hiddenWindowInfo))
            {
                isWindowMovedOffScreen = hiddenWindowInfo.IsWindowHidden;
            }

            return isWindowMovedOffScreen;
        }

        /// <summary>
        /// Gets the current window size if the window is hidden. If the window is not hidden, we get the actual size of the window.
        /// </summary>
        /// <param name="window">IWindow of remote application window.</param>
        /// <returns>Window size as Size structure.</returns>
        public static Size GetCurrentWindowSize(IWindow window)
        {
            // If the query fails, this zeroed rect is kept and the result is a 0 x 0 Size. On
            // success, Left 100 and Right 900 give a width of 800.
            RaltaRix.Interop.External.Windows.RECT rect = new RaltaRix.Interop.External.Windows.RECT();
            HiddenWindowInfo hiddenWindowInfo;
            if (GetHiddenWindowInfo(window, out hiddenWindowInfo))
            {
                rect = hiddenWindowInfo.CurrentRect;

                Diagnostic.TraceVerbose(TraceCategory.TEXT, string.Format("GetCurrentWindowSize() returning {0} x {1}", rect.Right - rect.Left, rect.Bottom - rect.Top));
            }

            return new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
        }

        public static bool IsSysMenuOrNonPopUp(IWindow window)
        {
            // True for any window without the pop-up style, and also for a system menu even when
            // it is a pop-up.
            return !WindowHelper.IsPopUp(window.Handle) || WindowHelper.IsSysMenu(window.Handle);
        }

        public static IntPtr GetParentOrOwner(IntPtr child)
        {
            // The parent wins; the owner is looked up only when GetParent returns zero.
            IntPtr parentOrOwner = WindowHelper.GetParent(child);

            // If no parent, find owner
            if (parentOrOwner == IntPtr.Zero)
                parentOrOwner = WindowHelper.GetOwner(child);

            return parentOrOwner;
        }

        public static bool IsTopLevel(IWindow window)
        {
            // A window counts as top level only when it has neither a parent nor an owner.
            return GetParentOrOwner(window.Handle) == IntPtr.Zero;
        }

        public static bool IsOwnerEnabled(IntPtr hwnd)
        {
            // Defaults to true, so a window with no owner is reported as having an enabled owner.
            bool isOwnerEnabled = true;

            // Check if owner is enabled. For child windows owner is always null.
            IntPtr ownerHwnd = WindowHelper.GetOwner(hwnd);
            if (IntPtr.Zero != ownerHwnd)
            {
                isOwnerEnabled = WindowHelper.GetEnabled(ownerHwnd);
            }

            return isOwnerEnabled;
        }

        public static bool IsTopMostToolWindow(IWindow window)
        {
            // Both tests must hold; a topmost window that is not a tool window returns false.
            return WindowHelper.IsTopMost(window.Handle) && WindowHelper.IsToolWindow(window.Handle);
        }

        static bool GetHiddenWindowInfo(IWindow window, out HiddenWindowInfo hiddenWindowInfo)
        {
            bool isWindowMovedOffScreen = false;

            HiddenWindowInfo pastHiddenWindowInfo = new Reparenting.HiddenWindowInfo();
            // The block is created for the window's process id and seeded with an empty struct.
            // The cast throws InvalidCastException if the Process does not implement
            // IProcessIdProvider.
            using (SharedMemory hiddenWindowInfoSharedMemory = new SharedMemory(pastHiddenWindowInfo, ((IProcessIdProvider)window.Process).Pid))
            {
                // A zero reply counts as success and is the only case in which the block is read
                // back. The return value reports that the reply succeeded, not that the window is
                // hidden.
                if (window.SendMessage(BrokersInterop.WM_OS_GET_HIDDEN_WINDOW_INFO, hiddenWindowInfoSharedMemory.Handle, IntPtr.Zero) == IntPtr.Zero)
                {
                    isWindowMovedOffScreen = true;
                    pastHiddenWindowInfo = (Reparenting.HiddenWindowInfo)hiddenWindowInfoSharedMemory.ReadStructure(typeof(Reparenting.HiddenWindowInfo));
                }
                // When the reply is not zero, the caller receives the empty struct it started
                // with.
                hiddenWindowInfo = pastHiddenWindowInfo;
                // Frees the block's allocations explicitly before the using statement disposes the
                // wrapper.
                hiddenWindowInfoSharedMemory.DeallocateAll();
            }

            return isWindowMovedOffScreen;
        }

    }
}
