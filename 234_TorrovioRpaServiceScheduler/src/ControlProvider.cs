using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Accessibility;

namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// Finds the controls of a window through Microsoft Active Accessibility (oleacc.dll).
    /// </summary>
    public static class ControlProvider
    {
        /// <summary>
        /// The child ID that names the accessible object itself.
        /// </summary>
        public const int CHILDID_SELF = 0;

        private const int OBJID_WINDOW = 0;
        private static Guid IID_IAccessible = new Guid("618736E0-3C3D-11CF-810C-00AA00389B71");

        [DllImport("oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(IntPtr hwnd, int dwObjectId, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);

        [DllImport("oleacc.dll")]
        private static extern int AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren, [Out] object[] rgvarChildren, out int pcObtained);

        /// <summary>
        /// Every control of the window and of its descendants that is an accessible object of its own,
        /// parents before their children.
        /// </summary>
        public static List<AccessibleInfo> GetControls(IntPtr windowHandle)
        {
            Marshal.ThrowExceptionForHR(AccessibleObjectFromWindow(windowHandle, OBJID_WINDOW, ref IID_IAccessible, out object window));

            var controls = new List<AccessibleInfo>();
            AddChildren((IAccessible)window, controls);
            return controls;
        }

        private static void AddChildren(IAccessible parent, List<AccessibleInfo> controls)
        {
            int count = parent.accChildCount;
            if (count == 0)
            {
                return;
            }

            var children = new object[count];
            Marshal.ThrowExceptionForHR(AccessibleChildren(parent, 0, count, children, out int obtained));

            for (int i = 0; i < obtained; i++)
            {
                // simple elements (child IDs) have no accessible object of their own
                if (children[i] is IAccessible child)
                {
                    controls.Add(new AccessibleInfo(child));
                    AddChildren(child, controls);
                }
            }
        }
    }
}
