/*
 * Exposes Windows Forms CheckBox controls through the virtual check-box interface. Remote callers
 * pass an ObjectUri whose Id the broker resolves to the live control, and each getter or setter
 * reads or writes that control's state. Host events flow the other way: SubscribeToEvents attaches
 * handlers that forward CheckedChanged and CheckStateChanged through ThrowEvent, using the
 * broker's id for the sender. Getters throw when the id does not resolve to a CheckBox, while
 * setters do nothing. UnSubscribeToEvents must be called on the same control to detach the
 * handlers that SubscribeToEvents attached.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
#endregion

namespace RaltaRix.Translators.DotNet.WindowsForms
{
	/// <summary>
	/// Summary description for CheckBoxTranslator.
	/// </summary>
  public class CheckBoxTranslator : BaseControlTranslator, IVirtualCheckBox{

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the CheckBoxTranslator class.
    /// </summary>
    public CheckBoxTranslator( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService )
      : base( virtualBroker, invokeManagementService ) {
    }
    #endregion

    #region Supports
    /// <summary>
    /// Determines if an object is supported by this translator.
    /// </summary>
    public override bool Supports( object o ) {

      // Null and any type that is not a CheckBox or a subclass of it are rejected, and both
      // type-name methods rely on this result.
      if( o == null )
        return false;
      else if( o is System.Windows.Forms.CheckBox )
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

      if( Supports( o ) ) {
        return "RaltaRix.Virtual.Interfaces.IVirtualCheckBox,RaltaRix.Virtual.Interfaces";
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
        return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, RaltaRix.Adapters.Virtual";
      }
      return String.Empty;
    }
    #endregion

    #region IVirtualCheckBox Members

    #region CheckedChanged
    /// <summary>
    /// Event that occurs when Checked Changed
    /// </summary>
    public virtual event VirtualEventDelegate CheckedChanged {
      // The accessors store no handler; change notifications leave this translator through
      // OnCheckedChanged, which calls ThrowEvent.
      add {
      }
      remove {
      }
    }
    #endregion

    #region CheckStateChanged
    /// <summary>
    /// Event that occurs when CheckState changed
    /// </summary>
    public virtual event VirtualEventDelegate CheckStateChanged {
      // As with CheckedChanged, nothing is stored here; OnCheckStateChanged raises the
      // notification.
      add {
      }
      remove {
      }
    }
    #endregion

    #region GetAutoCheck
    /// <summary>
    /// Gets the AutoCheck setting
    /// </summary>
    public virtual bool GetAutoCheck( ref ObjectUri o ) {
      // Resolves the remote id to the live control; an unknown id and a control of another type
      // both give null, which is reported as an ArgumentNullException on o.
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      if( control == null )
        throw new ArgumentNullException("o");

      return control.AutoCheck;
    }
    #endregion

    #region GetChecked
    /// <summary>
    /// Gets the Checked state
    /// </summary>
    public virtual bool GetChecked( ref ObjectUri o ) {
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      if( control == null )
        throw new ArgumentNullException("o");

      return control.Checked;
    }
    #endregion

    #region GetCheckState
    /// <summary>
    /// Gets the CheckState
    /// </summary>
    public virtual RaltaRix.Virtual.Interfaces.CheckState GetCheckState( ref ObjectUri o ) {
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      if( control == null )
        throw new ArgumentNullException("o");

      // Maps the Windows Forms enum to the virtual enum by name; any value other than Checked or
      // Unchecked becomes Indeterminate.
      if( control.CheckState == System.Windows.Forms.CheckState.Checked )
        return RaltaRix.Virtual.Interfaces.CheckState.Checked;
      else if( control.CheckState == System.Windows.Forms.CheckState.Unchecked )
        return RaltaRix.Virtual.Interfaces.CheckState.Unchecked;
      else
        return RaltaRix.Virtual.Interfaces.CheckState.Indeterminate;
    }
    #endregion

    #region GetThreeState
    /// <summary>
    /// Gets the ThreeState check
    /// </summary>
    public virtual bool GetThreeState( ref ObjectUri o ) {
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      if( control == null )
        throw new ArgumentNullException("o");

      return control.ThreeState;
    }
    #endregion

    #region SetChecked
    /// <summary>
    /// Sets the checked state
    /// </summary>
    public virtual void SetChecked( ref ObjectUri o, bool value ) {
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      // An unresolved id is ignored rather than thrown, unlike in the getters. Setting Checked
      // raises the control's CheckedChanged when the value changes, and the subscribed handler
      // forwards that event.
      if( control != null )
        control.Checked = value;
    }
    #endregion

    #region SetCheckState
    /// <summary>
    /// Sets the CheckState
    /// </summary>
    public virtual void SetCheckState( ref ObjectUri o, RaltaRix.Virtual.Interfaces.CheckState value ) {
      System.Windows.Forms.CheckBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.CheckBox;

      if( control != null ) {
        // Each virtual value is matched explicitly, so a value outside the three leaves the
        // control unchanged.
        if( value == RaltaRix.Virtual.Interfaces.CheckState.Checked )
          control.CheckState = System.Windows.Forms.CheckState.Checked;
        else if( value == RaltaRix.Virtual.Interfaces.CheckState.Unchecked )
          control.CheckState = System.Windows.Forms.CheckState.Unchecked;
        else if( value == RaltaRix.Virtual.Interfaces.CheckState.Indeterminate )
          control.CheckState = System.Windows.Forms.CheckState.Indeterminate;
      }
    }
    #endregion

    #endregion

    #region SubscribeToEvents
    /// <summary>
    /// Subscribes to host events
    /// </summary>
    /// <param name="o"></param>
    public override void SubscribeToEvents( object o ) {

      //Always call base
      base.SubscribeToEvents( o );

      // Objects that are not a CheckBox get only the base subscriptions.
      System.Windows.Forms.CheckBox control = o as System.Windows.Forms.CheckBox;

      if( control != null ) {
        // Checked
        control.CheckedChanged += new System.EventHandler( OnCheckedChanged );

        // CheckState
        control.CheckStateChanged += new EventHandler( OnCheckStateChanged );
      }
    }
    #endregion

    #region UnSubscribeToEvents
    /// <summary>
    /// UnSubscribes from host events
    /// </summary>
    /// <param name="o"></param>
    public override void UnSubscribeToEvents( object o ) {

      //Always call base
      base.UnSubscribeToEvents( o );

      // Removal with a new delegate works because delegates compare equal by target and method;
      // each call removes one earlier subscription, so subscribing twice needs two unsubscribes.
      System.Windows.Forms.CheckBox control = o as System.Windows.Forms.CheckBox;

      if( control != null ) {
        // Checked
        control.CheckedChanged -= new System.EventHandler( OnCheckedChanged );

        // CheckState
        control.CheckStateChanged -= new EventHandler( OnCheckStateChanged );
      }
    }
    #endregion

    #region OnCheckedChanged
    /// <summary>
    /// Handles the Checked changed Event
    /// </summary>
    public void OnCheckedChanged( object sender, EventArgs e ) {
      // Forwards the host event under its virtual event name, using the broker's id for the sender
      // so the remote side can tell which control changed.
      ThrowEvent( Broker.GetIdFromObject( sender ), "CheckedChanged" );
    }
    #endregion

    #region OnCheckStateChanged
    /// <summary>
    /// Handles the CheckState changed Event
    /// </summary>
    public void OnCheckStateChanged( object sender, System.EventArgs e ) {
      ThrowEvent( Broker.GetIdFromObject( sender ), "CheckStateChanged" );
    }
    #endregion

  }
}
