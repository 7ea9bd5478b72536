using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using Torrovio.Interop;
using Torrovio.Memory;
using System.Diagnostics;
using RaltaRix.Interop.External;

namespace Translators.DotNet.Common
{
    using Point = System.Drawing.Point;
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using TraceSource = Torrovio.Interop.TraceSource;

    /// <summary>
    /// Miscellaneous utility functions available to Translators and Advisors.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// There are two ways to click. The overloads taking a HandleRef post a click request to
        /// that window through shared memory. The overloads without one inject input at the current
        /// cursor position through SendInput.
        /// </summary>
        public class MouseSimulator
        {
            [DllImport("user32.dll", SetLastError = true)]
            private static extern UInt32 SendInput(UInt32 nInputs, ref INPUT pInputs, Int32 cbSize);

            /// <summary>
            /// Button 1 is left and 2 is right. Clicks is 1 for a single click and 2 for a double
            /// click.
            /// </summary>
            public static void ClickLeftMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"MouseSimulator.ClickLeftMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, 1, 1);
            }

            public static void DoubleClickLeftMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"MouseSimulator.DoubleClickLeftMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, 1, 2);
            }

            public static void ClickRightMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"MouseSimulator.ClickRightMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, 2, 1);
            }

            public static void DoubleClickRightMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"MouseSimulator.DoubleClickRightMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, 2, 2);
            }

            private static void SendMouseMessage(HandleRef hRef, int x, int y, int button, int clicks)
            {
                BrokersInterop.PerformClickData pcd = new BrokersInterop.PerformClickData();
                pcd.x = x;
                pcd.y = y;
                pcd.btn = button;
                pcd.clicks = clicks;
                pcd.sync = true;
                pcd.keyState = -1;
                // PostMessage returns before the target window handles the message, so the block
                // must stay allocated after this method returns. It is neither disposed nor freed
                // here.
                SharedMemory sm = new SharedMemory(pcd, Process.GetCurrentProcess().Id) { FreeAllOnDispose = false };
                // The shared block's handle is passed in wParam; lParam is unused.
                RaltaRix.Interop.External.Windows.User.PostMessage(hRef.Handle, BrokersInterop.WM_OS_PERFORMCLICK, sm.Handle, IntPtr.Zero);
            }

            /// <summary>
            /// No coordinates and no MOVE flag are set, so each click lands wherever the cursor is.
            /// Each click is a down followed by an up, sent in separate SendInput calls. A clicks
            /// value of 0 or less sends nothing.
            /// </summary>
            public static void ClickLeftMouseButton(int clicks = 1)
            {
                for (int i = 0; i < clicks; i++)
                {
                    INPUT mouseDownInput = new INPUT();
                    mouseDownInput.type = SendInputEventType.InputMouse;
                    mouseDownInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTDOWN;
                    // cbSize must be the marshalled size of the whole INPUT, which includes the
                    // largest union member, not only the mouse part.
                    SendInput(1, ref mouseDownInput, Marshal.SizeOf(new INPUT()));

                    INPUT mouseUpInput = new INPUT();
                    mouseUpInput.type = SendInputEventType.InputMouse;
                    mouseUpInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTUP;
                    SendInput(1, ref mouseUpInput, Marshal.SizeOf(new INPUT()));
                }
            }

            public static void ClickRightMouseButton(int clicks = 1)
            {
                for (int i = 0; i < clicks; i++)
                {
                    INPUT mouseDownInput = new INPUT();
                    mouseDownInput.type = SendInputEventType.InputMouse;
                    mouseDownInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTDOWN;
                    SendInput(1, ref mouseDownInput, Marshal.SizeOf(new INPUT()));

                    INPUT mouseUpInput = new INPUT();
                    mouseUpInput.type = SendInputEventType.InputMouse;
                    mouseUpInput.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTUP;
                    SendInput(1, ref mouseUpInput, Marshal.SizeOf(new INPUT()));
                }
            }

            /// <summary>
            /// The values 0, 1 and 2 follow the Win32 INPUT type codes for mouse, keyboard and
            /// hardware.
            /// </summary>
            private enum SendInputEventType : int
            {
                InputMouse,
                InputKeyboard,
                InputHardware
            }

            /// <summary>
            /// Field order and types mirror the Win32 MOUSEINPUT layout. Reordering the fields
            /// breaks SendInput.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct MouseInputData
            {
                public int dx;
                public int dy;
                public uint mouseData;
                public MouseEventFlags dwFlags;
                public uint time;
                public IntPtr dwExtraInfo;
            }

            /// <summary>
            /// These are the Win32 MOUSEEVENTF flags and may be combined with bitwise OR.
            /// </summary>
            [Flags]
            private enum MouseEventFlags : uint
            {
                MOUSEEVENTF_MOVE = 0x0001,
                MOUSEEVENTF_LEFTDOWN = 0x0002,
                MOUSEEVENTF_LEFTUP = 0x0004,
                MOUSEEVENTF_RIGHTDOWN = 0x0008,
                MOUSEEVENTF_RIGHTUP = 0x0010,
                MOUSEEVENTF_MIDDLEDOWN = 0x0020,
                MOUSEEVENTF_MIDDLEUP = 0x0040,
                MOUSEEVENTF_XDOWN = 0x0080,
                MOUSEEVENTF_XUP = 0x0100,
                MOUSEEVENTF_WHEEL = 0x0800,
                MOUSEEVENTF_VIRTUALDESK = 0x4000,
                MOUSEEVENTF_ABSOLUTE = 0x8000
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct KEYBDINPUT
            {
                /// <summary>
                /// Virtual Key code. Must be from 1-254. If the dwFlags member specifies
                /// KEYEVENTF_UNICODE, wVk must be 0.
                /// </summary>
                public ushort wVk;
                /// <summary>
                /// A hardware scan code for the key. If dwFlags specifies KEYEVENTF_UNICODE,
                /// wScan specifies a Unicode character which is to be sent to the foreground
                /// application.
                /// </summary>
                public ushort wScan;
                /// <summary>
                /// Specifies various aspects of a keystroke. This member can be certain
                /// combinations of the following values.
                /// </summary>
                public uint dwFlags;
                /// <summary>
                /// The time stamp for the event, in milliseconds. If this parameter
                /// is zero, the system will provide its own time stamp.
                /// </summary>
                public uint time;
                /// <summary>
                /// An additional value associated with the keystroke. Use the
                /// GetMessageExtraInfo function to obtain this information.
                /// </summary>
                public IntPtr dwExtraInfo;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct HARDWAREINPUT
            {
                public int uMsg;
                public short wParamL;
                public short wParamH;
            }

            /// <summary>
            /// All three members start at offset 0, as in the Win32 union, so the struct is as
            /// large as its largest member. Only the member matching INPUT.type is read.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            private struct MouseKeybdhardwareInputUnion
            {
                [FieldOffset(0)]
                public MouseInputData mi;

                [FieldOffset(0)]
                public KEYBDINPUT ki;

                [FieldOffset(0)]
                public HARDWAREINPUT hi;
            }

            /// <summary>
            /// No StructLayout attribute is needed because C# structs default to sequential layout.
            /// </summary>
            private struct INPUT
            {
                public SendInputEventType type;
                public MouseKeybdhardwareInputUnion mkhi;
            }
        }

        /// <summary>
        /// Gets the value of a property of any managed object.
        /// Wraps GetValue through PropertyInfo.
        /// </summary>
        /// <param name="obj">Object against which to evaluate the property</param>
        /// <param name="index">An index for use by indexed properties</param>
        /// <param name="name">GetValue the name of the property</param>
        /// <param name="propValue">The value of the property</param>
        /// <returns>True if the property's value is obtained, false if not</returns>
        public static bool GetProperty(this object obj, object[] index, string name, out object propValue
            , BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public
            , Type returnType = null
            , Type[] paramTypes = null)
        {
            bool bRet = false;
            // propValue is null on every false return.
            propValue = null;
            //
            //if no parameters use default binding flags
            //
            PropertyInfo propInfo = null;
            // bindingFlags is used only when neither returnType nor paramTypes is given. Otherwise
            // the public-member lookup of those GetProperty overloads applies.
            if (paramTypes != null && returnType != null)
                propInfo = obj.GetType().GetProperty(name, returnType, paramTypes);
            else if (returnType != null)
                propInfo = obj.GetType().GetProperty(name, returnType);
            else if (paramTypes != null)
                propInfo = obj.GetType().GetProperty(name, paramTypes);
            else
                propInfo = obj.GetType().GetProperty(name, bindingFlags);

            // A null obj has already thrown NullReferenceException above. A name shared by more
            // than one property, e.g. one hidden with new in a derived class, throws
            // AmbiguousMatchException outside the try.
            if (propInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Utilities.GetProperty: 'propInfo' is null for object={0}, and property={1}", obj.ToString(), name);
                return bRet;
            }

            try
            {
                propValue = propInfo.GetValue(obj, index);
                // True means the read succeeded even when the value is null. Callers that need a
                // value must also test for null.
                bRet = true;
                if (propValue == null)
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "Utilities.GetProperty: Property {0} is NULL for object {1}", name, obj.ToString());
            }
            catch (Exception ex)
            {
                propValue = null;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Utilities.GetProperty: Exception getting '{0}' - {1}", name, ex.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Sets the value of a property of any managed object.
        /// Wraps SetValue through PropertyInfo.
        /// </summary>
        /// <param name="obj">Object against which to evaluate the property</param>
        /// <param name="value">The value to be set for the property</param>
        /// <param name="index">An index for use by indexed properties</param>
        /// <param name="name">GetValue the name of the property</param>
        /// <returns>True if the property's value is set, false otherwise</returns>
        public static bool SetProperty(this object obj, object value, object[] index, string name)
        {
            bool bRet = false;
            // The lookup covers public instance and static properties only. An ambiguous name
            // throws here, before the try.
            PropertyInfo propInfo = obj.GetType().GetProperty(name);
            if (propInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Utilities.SetProperty: propInfo is null for object={0}, and property={1}", obj.ToString(), name);
                return bRet;
            }

            try
            {
                // A value of the wrong type, a property without a setter, or a mismatched index
                // throws here and results in false.
                propInfo.SetValue(obj, value, index);
                bRet = true;
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Utilities.SetProperty: Exception setting '{0}' - {1}", name, ex.ToString());
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// This method invokes a method on a managed object.
        /// </summary>
        /// <param name="obj">Object against which we are to invoke the method</param>
        /// <param name="parameters">Array of parameters to pass to the method</param>
        /// <param name="name">Method name as a string</param>
        /// <param name="result">The results returned if the method successfully executes or null if there is no return value</param>
        /// <param name="bindingFlags">Binding flags to use when finding the method on the target object</param>
        /// <returns>True if the method was invoked, false if not</returns>
        /// <remarks>No validation. Make sure the method exists and can be accessed before calling this method
        /// No checking on the parameters to make sure the types/order/length match up with the method signature!</remarks>
        public static bool InvokeMethod(object obj, object[] parameters, string name, out object result
            , BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
        {
            // Throws AmbiguousMatchException, outside any try, when the name is overloaded.
            // Overloaded methods go through InvokeOverloadedMethod with explicit parameter types.
            MethodInfo mInfo = obj.GetType().GetMethod(name, bindingFlags);

            if (mInfo != null)
            {
                return InvokeMethodInternal(mInfo, obj, parameters, out result);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Utilities.InvokeMethod: methodInfo is null for object={0}, and method={1}", obj.ToString(), name);

                result = null;
                return false;
            }
        }

        /// <summary>
        /// This method invokes an overloaded method on a managed object.
        /// </summary>
        /// <param name="obj">Object against which we are to invoke the method</param>
        /// <param name="parameters">Array of parameters to pass to the method</param>
        /// <param name="name">Method name as a string</param>
        /// <param name="types">An array of System.Type objects that represent the number, order, and type of the parameters for the method to get.</param>
        /// <param name="result">The results returned if the method successfully executes or null if there is no return value</param>
        /// <returns>True if the method was invoked, false if not</returns>
        /// <remarks>No validation. Make sure the method exists and can be accessed before calling this method
        /// No checking on the parameters to make sure the types/order/length match up with the method signature!</remarks>
        public static bool InvokeOverloadedMethod(this object obj, object[] parameters, string name, Type[] types, out object result)
        {
            // This GetMethod overload searches public methods only.
            MethodInfo mInfo = obj.GetType().GetMethod(name, types);

            if (mInfo != null)
            {
                return InvokeMethodInternal(mInfo, obj, parameters, out result);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Utilities.InvokeOverloadedMethod: methodInfo is null for object={0}, and method={1}", obj.ToString(), name);
                LogMethods(obj);

                result = null;
                return false;
            }
        }

        private static bool InvokeMethodInternal(MethodInfo methodInfo, object obj, object[] parameters, out object result)
        {
            try
            {
                // Exceptions thrown by the invoked method arrive wrapped in
                // TargetInvocationException. ex.ToString() includes the inner exception in the
                // trace.
                result = methodInfo.Invoke(obj, parameters);
                return true;
            }
            catch (Exception ex)
            {
                result = null;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Utilities.InvokeMethodInternal: Exception calling '{0}' - {1}", methodInfo.Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Determines whether the rootType is a subclass of the className.
        /// </summary>
        /// <param name="rootType">the root type to compare against</param>
        /// <param name="className">the name of the class</param>
        /// <returns>true or false</returns>
        public static bool IsSubclassOf(this Type rootType, string className)
        {
            // The walk starts at rootType itself, so a type also matches its own name, and it ends
            // after System.Object.
            for (Type temp = rootType; temp != null; temp = temp.BaseType)
            {
                // Type.ToString() gives the namespace-qualified name for non-generic types,
                // compared case-sensitively. Generic types print with their type arguments, so
                // className must use that same form.
                if (temp.ToString().Equals(className))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Logs all methods of the object at level Verbose.
        /// </summary>
        /// <param name="obj">object whose methods should be logged</param>
        public static void LogMethods(object obj)
        {
            // Only public methods are listed, including inherited ones and property accessors.
            MethodInfo[] mMethods = obj.GetType().GetMethods();

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "*****Utilities.LogMethods - Begin*****");
            foreach (var info in mMethods)
            {
                string attribs = info.Attributes.ToString();
                string returnType = info.ReturnType.ToString();

                StringBuilder sb = new StringBuilder();

                var parameters = info.GetParameters();
                foreach (var prams in parameters)
                {
                    sb.Append(prams.ToString());
                    sb.Append(", ");
                }
                // Drops the trailing ", " after the last parameter. A method without parameters
                // leaves the builder empty.
                if (sb.Length > 2)
                    sb.Remove((sb.Length - 2), 2);

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "[{0}] {1} {2} ({3})", attribs, returnType, info.Name, sb.ToString());
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "*****Utilities.LogMethods - End*******");
        }
    }
}
