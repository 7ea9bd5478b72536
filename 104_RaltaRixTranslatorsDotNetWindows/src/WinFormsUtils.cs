/*
 * Converts a WinForms MouseButtons value to the abstract MouseButton. It also raises an event by
 * reflectively calling a control's non-public instance method with the given EventArgs.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
  public class WinFormsUtils
  {
    /* 
     * Converts a WinForms MouseButton back to our Abstract MouseButton
     */
    public static MouseButton GetMouseButton ( MouseButtons button )
    {
      switch ( button )
      {
        case MouseButtons.Left:
          return MouseButton.Left;
        case MouseButtons.Right:
          return MouseButton.Right;
        case MouseButtons.Middle:
          return MouseButton.Middle;
        case MouseButtons.XButton1:
          return MouseButton.X_Button1;
        case MouseButtons.XButton2:
          return MouseButton.X_Button2;
        case MouseButtons.None:
          return MouseButton.None;
        default:
          // Combined flags such as Left | Right match no case and end up here.
          throw new ArgumentException ( "Unknown button type" );
      }
    }

    public static void RaiseEvent ( object control, string methodName, EventArgs e )
    {
      // Only non-public instance methods are searched, so a public method is not found. Exceptions
      // thrown by the invoked method arrive wrapped in TargetInvocationException.
      MethodInfo method = control.GetType ( ).GetMethod ( methodName, BindingFlags.NonPublic | BindingFlags.Instance );

      if ( method == null )
        throw new ArgumentException ( "Couldn't find" + methodName + "method" );

      method.Invoke ( control, new object[] { e } );
    }
  }
}
