/*
 * Converts a Windows Forms mouse button value to the MouseButton type from
 * RaltaRix.Virtual.Interfaces, and calls a non-public instance method of an object by name through
 * reflection, such as a control's protected event-raising method.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class WinFormsUtils
    {
        public static MouseButton GetMouseButton(MouseButtons button)
        {
            // Only single-button values match a case; a combined value such as Left|Right reaches
            // the default branch and throws.
            switch (button)
            {
                case MouseButtons.Left:
                    return MouseButton.Left;
                case MouseButtons.Right:
                    return MouseButton.Right;
                case MouseButtons.Middle:
                    return MouseButton.Middle;
                case MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case MouseButtons.XButton2:
                    return MouseButton.XButton2;
                case MouseButtons.None:
                    return MouseButton.None;
                default:
                    throw new ArgumentException("Unknown button type");
            }
        }

        /// <summary>
        /// Uses reflection to invoke a protected Method. This is useful for raising events on winforms.
        /// For eample, ListView.OnDoubleClick(new EventArgs)
        /// Even though OnDoubleClick is a protected method we can call this with reflection
        /// </summary>
        public static void RaiseEvent(object control, string methodName, EventArgs e)
        {
            // Without BindingFlags.Public, public methods are not found, so a public method name
            // ends in the ArgumentException below.
            var method = control.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null)
                throw new ArgumentException("Couldn\'t find" + methodName + "method");
            // The event args are the only argument, so the target method must take exactly one
            // parameter that accepts e.
            method.Invoke(control, new[] { e });
        }
    }
}
