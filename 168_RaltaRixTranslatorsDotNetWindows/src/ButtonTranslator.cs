/*
 * Maps Windows Forms Button instances onto the virtual button interface and reports a space-bar
 * release on a button as a Clicking event. Supports gates the two type-name methods, which return
 * empty strings for anything else. The constructor registers the key-up message in the base
 * class's mMessageEvents table, and WindowEventMessage later uses that table to find the event
 * name for an intercepted message.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
#endregion

namespace RaltaRix.Translators.DotNet.WindowsForms
{
  /// <summary>
  /// Translator for Buttons
  /// </summary>
  public class ButtonTranslator : BaseControlTranslator, IVirtualButton {

    /// <summary>
    /// Win32 WM_KEYUP message, sent when a key is released while the window has focus.
    /// </summary>
    private const uint WM_KEYUP = 0x0101;

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the ButtonTranslator class.
    /// </summary>
    public ButtonTranslator( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService )
          : base( virtualBroker, invokeManagementService ) {

      // Keyed by message number so WindowEventMessage can find the event name for a message it
      // intercepts; the lookup at the end of WindowEventMessage depends on this entry.
      mMessageEvents.Add( WM_KEYUP, "Clicking" );
    }
    #endregion

    #region Supports
    /// <summary>
    /// Determines if an object is supported by this translator.
    /// </summary>
    public override bool Supports( object o ) {

      if( o == null )
        return false;
      else if( o is System.Windows.Forms.Button )
        return true;
      else
        return false;
    }
    #endregion

    #region VirtualInterfaceTypeName
    /// <summary>
    /// Gets the Virtual Target Interface Type Name
    /// </summary>
    public override string VirtualInterfaceTypeName( object o ) {

      // Returns the assembly-qualified interface name only for supported objects; null or
      // non-button input gives an empty string.
      if( Supports( o ) ) {
        return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";
      }
      return String.Empty;
    }
    #endregion

    #region TargetTypeName
    /// <summary>
    /// Gets the Target Type that the translator translates object to
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public override string TargetTypeName( object o ) {

      if( Supports( o ) ) {
        return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";
      }
      return String.Empty;
    }
    #endregion

    #region WindowEventMessage
    /// <summary>
    /// A windows message has been sent to the object
    /// </summary>
    /// <param name="notification">message notification</param>
    /// <param name="cancel">set when the message is to be cancelled</param>
    /// <param name="result">Default window procedure result</param>
    protected override void WindowEventMessage( ref MessageNotification notification, ref bool cancel, ref IntPtr result ) {

      if( notification.Message == WM_KEYUP ) {
        // The virtual-key code is in the low 16 bits of WParam; for a space release WParam 0x20
        // masks to 0x20, which is Keys.Space.
        Keys keyCode = (Keys)( ( (int)notification.WParam ) & 0x0000FFFF );
        // Only the space bar is reported, since releasing it clicks a focused button; other keys
        // pass through with cancel left as it was.
        if( keyCode == Keys.Space ) {
          Control control = Control.FromHandle( notification.WindowHandle );
          // The window handle is mapped back to its Control so the broker can supply its id, and
          // ThrowEvent's return value decides whether the message is cancelled.
          cancel = ThrowEvent( Broker.GetObjectId( control ), mMessageEvents[ notification.Message ] );
        }
      }
    }
    #endregion
  }
}
