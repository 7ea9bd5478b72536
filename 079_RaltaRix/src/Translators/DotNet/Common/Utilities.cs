/*
 * Reflection and input helpers shared by the translators. The reflection methods look up a
 * property or method by name on an object's runtime type and run it inside a try block. Each
 * reports the outcome as a bool and returns the value through an out parameter, so an exception
 * from the member becomes a trace entry and a false result. MouseSimulator offers two click paths.
 * One uses SendInput, and its clicks land wherever the system cursor is. The other packs the click
 * into shared memory and posts it to a given window handle.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using Torrovio.Interop;
using Torrovio.Memory;

namespace Translators.DotNet.Common
{
    internal class Utilities
    {
        #region Reflection Utilities

        /// <summary>
        /// The lookup overload depends on which optional arguments are given: returnType and
        /// paramTypes together, either one alone, or neither. bindingFlags applies only when
        /// neither is given, and its default finds public instance and static properties. True
        /// means the getter ran, even if it returned null, which is traced as a warning. False
        /// means the property was not found or the getter threw, and propValue is then null.
        /// </summary>
        public static bool GetProperty(object obj, object[] index, string name, out object propValue, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, Type returnType = null, Type[] paramTypes = null)
        {
            bool bRet = false;
            propValue = null;

            PropertyInfo propInfo;
            if (paramTypes != null && returnType != null)
            {

                propInfo = obj.GetType().GetProperty(name, returnType, paramTypes);
            }
            else if (returnType != null)
            {
                propInfo = obj.GetType().GetProperty(name, returnType);
            }
            else if (paramTypes != null)
            {
                propInfo = obj.GetType().GetProperty(name, paramTypes);
            }
            else
            {
                propInfo = obj.GetType().GetProperty(name, bindingFlags);
            }

            if (propInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Verbose, "Utilities.GetProperty: 'propInfo' is null for object={0}, and property={1}", obj.ToString(), name);
                return bRet;
            }
            try
            {
                propValue = propInfo.GetValue(obj, index);
                bRet = true;

                if (propValue == null)
                {
                    ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, "Utilities.GetProperty: Property {0} is NULL for object {1}", name, obj.ToString());
                }
            }
            catch (Exception e)
            {
                propValue = null;
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Message, "Utilities.GetProperty: Exception getting '{0}' - {1}", name, e.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Finds public properties only, with no binding-flag or type choice as in GetProperty.
        /// Returns false when the property is missing or SetValue throws, for example when the
        /// value has the wrong type or the property has no setter.
        /// </summary>
        public static bool SetProperty(object obj, object value, object[] index, string name)
        {
            bool bRet = false;

            PropertyInfo propInfo = obj.GetType().GetProperty(name);
            if (propInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Verbose, "Utilities.SetProperty: propInfo is null for object={0}, and property={1}", obj.ToString(), name);
                return bRet;
            }
            try
            {
                propInfo.SetValue(obj, value, index);
                bRet = true;
            }
            catch (Exception e)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Message, "Utilities.SetProperty: Exception setting '{0}' - {1}", name, e.ToString());
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// The lookup uses only name and bindingFlags, whereas InvokeOverloadedMethod also matches
        /// parameter types. A missing method gives false and a null result, and nothing is invoked.
        /// </summary>
        public static bool InvokeMethod(object obj, object[] parameters, string name, out object result, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
        {
            bool bRet = false;

            MethodInfo methodInfo = obj.GetType().GetMethod(name, bindingFlags);
            if (methodInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Message, "Utilities.InvokeMethod: methodInfo is null for object={0}, and method={1}", obj.ToString(), name);
                result = null;
                return false;
            }
            bRet = InvokeMethodInternal(methodInfo, obj, parameters, out result);
            return bRet;
        }

        public static bool InvokeOverloadedMethod(object obj, object[] parameters, string name, Type[] types, out object result)
        {
            bool bRet = false;

            // Matches a public method whose parameter types equal types exactly and in order. On a
            // miss, LogMethods writes every public signature to the Debug trace.
            MethodInfo methodInfo = obj.GetType().GetMethod(name, types);
            if (methodInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Message, "Utilities.InvokeOverloadedMethod: methodInfo is null for object={0}, and method={1}", obj.ToString(), name);
                LogMethods(obj);
                result = null;
                return bRet;
            }
            bRet = InvokeMethodInternal(methodInfo, obj, parameters, out result);
            return bRet;
        }

        /// <summary>
        /// True means the call completed, and result holds the return value, which is null for a
        /// void method. Any exception, including one thrown inside the target and wrapped by
        /// reflection, gives false and a null result.
        /// </summary>
        private static bool InvokeMethodInternal(MethodInfo methodInfo, object obj, object[] parameters, out object result)
        {
            bool bRet = false;
            try
            {
                result = methodInfo.Invoke(obj, parameters);
                bRet = true;
            }
            catch (Exception e)
            {
                result = null;
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Message, "Utilities.InvokeMethodInternal: Exception calling '{0}' - {1}", methodInfo.Name, e.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Walks the BaseType chain starting at rootType itself, so a type also matches its own
        /// name. Names are compared case-sensitively against Type.ToString, the namespace-qualified
        /// name, and interfaces are never visited. Example: System.Windows.Forms.Button reaches
        /// Control through ButtonBase, so "System.Windows.Forms.Control" matches but "Control" does
        /// not.
        /// </summary>
        public static bool IsSubclassOf(Type rootType, string className)
        {
            for (Type type = rootType; type != null; type = type.BaseType)
            {
                if (type.ToString().Equals(className))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one Debug trace line per public method of the type, inherited ones included, as
        /// [attributes] returnType name (parameters), between begin and end marker lines.
        /// </summary>
        public static void LogMethods(object obj)
        {
            MethodInfo[] methods = obj.GetType().GetMethods();
            ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, "*****Utilities.LogMethods - Begin*****");
            foreach (var method in methods)
            {
                string methodAttributes = method.Attributes.ToString();
                string returnType = method.ReturnType.ToString();

                StringBuilder parameterNames = new StringBuilder();
                ParameterInfo[] parameters = method.GetParameters();
                foreach (var parameter in parameters)
                {
                    parameterNames.Append(parameter.ToString());
                    parameterNames.Append(", ");
                }
                // Each parameter was followed by ", ", so the last two characters are trimmed.
                // With no parameters the builder is empty and nothing is removed. Example: "Int32
                // x, Int32 y, " becomes "Int32 x, Int32 y".
                if (parameterNames.Length > 2)
                {
                    parameterNames.Remove(parameterNames.Length - 2, 2);
                }
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, "[{0}] {1} {2} ({3})", methodAttributes, returnType, method.Name, parameterNames.ToString());
            }
            ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, "*****Utilities.LogMethods - End*******");
        }
        #endregion

        /// <summary>
        /// The SendInput methods inject into the real input stream at the current cursor position.
        /// The HandleRef methods carry explicit coordinates and a target window and never move the
        /// cursor.
        /// </summary>
        public class MouseSimulator
        {
            #region Mouse section
            //
            // Mouse
            //
            [DllImport("user32.dll", SetLastError = true)]
            static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize); // For Mouse

            [Flags]
            private enum MouseEventFlags : uint
            {
                MOUSEEVENTF_MOVE = 0x0001,//movement
                MOUSEEVENTF_LEFTDOWN = 0x0002,//left is pressed
                MOUSEEVENTF_LEFTUP = 0x0004,//left is released
                MOUSEEVENTF_RIGHTDOWN = 0x0008,//right is pressed
                MOUSEEVENTF_RIGHTUP = 0x0010,//right is released
                MOUSEEVENTF_MIDDLEDOWN = 0x0020,//middle is pressed
                MOUSEEVENTF_MIDDLEUP = 0x0040,//middle is released
                MOUSEEVENTF_XDOWN = 0x0080,
                MOUSEEVENTF_XUP = 0x0100,
                MOUSEEVENTF_WHEEL = 0x0800,//wheel is moved
                MOUSEEVENTF_VIRTUALDESK = 0x4000,//map to entire virtual desktop
                MOUSEEVENTF_ABSOLUTE = 0x8000,//absolute move
            }

            /// <summary>
            /// Field order and types follow the Win32 MOUSEINPUT layout that SendInput reads, and
            /// Sequential layout keeps that order when marshalled, so the fields must not be
            /// reordered.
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

            #region New Mouse Functions based on SendInput
            /// <summary>
            /// Each click is a left-down event followed by a separate left-up event. dx, dy and
            /// mouseData stay zero and no MOVE flag is set, so the click lands at the current
            /// cursor position. Whether two clicks count as a double-click depends on the system's
            /// double-click time and area.
            /// </summary>
            public static void ClickLeftMouseButton(int clicks = 1)
            {
                for (int i = 0; i < clicks; i++)
                {

                    var inputdown = new INPUT()
                    {
                        type = SendInputEventType.InputMouse
                    };
                    inputdown.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTDOWN;
                    // cbSize must equal the marshalled size of INPUT, whose union is as large as
                    // its largest member. SendInput rejects calls where the size differs.
                    SendInput(1, ref inputdown, Marshal.SizeOf(new INPUT()));

                    var inputup = new INPUT
                    {
                        type = SendInputEventType.InputMouse
                    };
                    inputup.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_LEFTUP;
                    SendInput(1, ref inputup, Marshal.SizeOf(new INPUT()));
                }
            }

            public static void ClickRightMouseButton(int clicks = 1)
            {
                for (int i = 0; i < clicks; i++)
                {
                    var inputdown = new INPUT()
                    {
                        type = SendInputEventType.InputMouse
                    };
                    inputdown.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTDOWN;
                    SendInput(1, ref inputdown, Marshal.SizeOf(new INPUT()));

                    var inputup = new INPUT
                    {
                        type = SendInputEventType.InputMouse
                    };
                    inputup.mkhi.mi.dwFlags = MouseEventFlags.MOUSEEVENTF_RIGHTUP;
                    SendInput(1, ref inputup, Marshal.SizeOf(new INPUT()));
                }
            }

            /// <summary>
            /// These four overloads trace the request and pass the button and click count to
            /// SendMouseMessage. x and y are passed unchanged, with no coordinate conversion here.
            /// </summary>
            public static void ClickLeftMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, $"MouseSimulator.ClickLeftMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, BrokersInterop.MouseButton.BtnLeft, 1);
            }
            public static void DoubleClickLeftMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, $"MouseSimulator.DoubleClickLeftMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, BrokersInterop.MouseButton.BtnLeft, 2);
            }
            public static void ClickRightMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, $"MouseSimulator.ClickRightMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, BrokersInterop.MouseButton.BtnRight, 1);
            }
            public static void DoubleClickRightMouseButton(HandleRef hRef, int x, int y)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Debug, $"MouseSimulator.DoubleClickRightMouseButton: ({x},{y})");
                SendMouseMessage(hRef, x, y, BrokersInterop.MouseButton.BtnRight, 2);
            }

            /// <summary>
            /// The click data is wrapped in a SharedMemory block tagged with this process id, and
            /// WM_OS_PERFORMCLICK is posted with the block's handle as wParam. Because the message
            /// is posted rather than sent, it can be handled after this method returns. The data
            /// therefore has to stay reachable through that handle, which is why FreeAllOnDispose
            /// is cleared first.
            /// </summary>
            private static void SendMouseMessage(HandleRef hRef, int x, int y, int button, int clicks)
            {
                BrokersInterop.PerformClickData clickData = new BrokersInterop.PerformClickData();
                clickData.x = x;
                clickData.y = y;
                clickData.btn = button;
                clickData.clicks = clicks;
                clickData.sync = true;
                clickData.keyState = -1;

                SharedMemory memory = new SharedMemory(clickData, System.Diagnostics.Process.GetCurrentProcess().Id);
                memory.FreeAllOnDispose = false;
                RaltaRix.Interop.External.Windows.User.PostMessage(hRef.Handle, BrokersInterop.WM_OS_PERFORMCLICK, memory.Handle, IntPtr.Zero);
            }
            #endregion

            #region MouseSimulator Structs and Enums
            /// <summary>
            /// Values 0, 1 and 2, in this order, match the Win32 INPUT type codes for mouse,
            /// keyboard and hardware input, so the members must keep their order.
            /// </summary>
            private enum SendInputEventType : int
            {
                InputMouse,
                InputKeyboard,
                InputHardware
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct KEYBDINPUT
            {
                public ushort wVk;
                public ushort wScan;
                public uint dwFlags;
                public uint time;
                public IntPtr dwExtraInfo;
            }

            /// <summary>
            /// All three members start at offset 0, so they overlay the same bytes as in the Win32
            /// INPUT union. Only the member selected by INPUT.type is read.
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
            /// type comes first, then the union, as SendInput expects. A default-initialised INPUT
            /// leaves dx, dy, time and dwExtraInfo at zero, and the click methods rely on that.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct INPUT
            {
                public SendInputEventType type;
                public MouseKeybdhardwareInputUnion mkhi;
            }
            [StructLayout(LayoutKind.Sequential)]
            private struct HARDWAREINPUT
            {
                public int uMsg;
                public short wParamL;
                public short wParamH;
            }
            #endregion
            #endregion
        }
    }
}
