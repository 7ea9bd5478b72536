/*
 * Exposes a Windows Forms RadioButton to remote callers as IVirtualRadioButton, mapping its
 * two-state Checked flag onto the CheckState model. Each call resolves the control from the
 * ObjectUri id through the broker. Most members throw ArgumentNullException when that fails, but
 * SetChecked quietly does nothing. SubscribeToEvents hooks CheckedChanged and forwards it by name
 * through ThrowEvent. Supports gates the two type-name methods.
 */
using System;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class RadioButtonTranslator:
  BaseControlTranslator,
  IVirtualRadioButton
{
  #region Fields (0)

  #endregion Fields

  #region Constructors (1)

  public RadioButtonTranslator(
    CVirtualBroker virtualBroker, 
    IInvokeManagementService invokeManagementService) 
    :
      base(virtualBroker, invokeManagementService)
  {
   
  }

  #endregion Constructors

  #region Methods (12)

    // Public Methods (12) 

  public override bool Supports(object o)
  {
    // Null and any control other than a RadioButton or its subclasses are unsupported.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.RadioButton)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualRadioButton,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualRadioButton, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }


  public virtual bool GetAutoCheck(ref ObjectUri o)
  {
  	System.Windows.Forms.RadioButton radioButton = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RadioButton);
  	if (radioButton == null)
		throw new ArgumentNullException("o");
      return radioButton.AutoCheck;
  }

  public virtual bool GetChecked(ref ObjectUri o)
  {
  	System.Windows.Forms.RadioButton radioButton = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RadioButton);
  	if (radioButton == null)
		throw new ArgumentNullException("o");
      return radioButton.Checked;
  }

  /// <summary>
  /// Unlike the other members, a failed lookup here is silent rather than throwing.
  /// </summary>
  public virtual void SetChecked(ref ObjectUri o, bool value)
  {
  	System.Windows.Forms.RadioButton radioButton = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RadioButton);
  	if (radioButton != null)
      radioButton.Checked = value;
  }

  /// <summary>
  /// A radio button has only two states, so this never returns Indeterminate.
  /// </summary>
  public virtual CheckState GetCheckState(ref ObjectUri o)
  {
  	System.Windows.Forms.RadioButton radioButton = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RadioButton);
  	if (radioButton == null)
		throw new ArgumentNullException("o");
      if (radioButton.Checked)
          return CheckState.Checked;
      return CheckState.Unchecked;
  }

  /// <summary>
  /// Only Checked and Unchecked change the button; any other CheckState, such as Indeterminate,
  /// leaves it untouched.
  /// </summary>
  public virtual void SetCheckState(ref ObjectUri o, CheckState value)
  {
  	System.Windows.Forms.RadioButton radioButton = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RadioButton);
  	if (radioButton == null)
		throw new ArgumentNullException("o");
      if (value == CheckState.Checked)
          radioButton.Checked = true;
      if (value == CheckState.Unchecked)
          radioButton.Checked = false;
  }

  /// <summary>
  /// Always reports false, matching the two-state mapping in GetCheckState.
  /// </summary>
  public virtual bool GetThreeState(ref ObjectUri o)
  {
      return false;
  }

  /// <summary>
  /// Neither accessor stores a handler. CheckedChanged reaches clients through OnCheckedChanged,
  /// and nothing here raises CheckStateChanged.
  /// </summary>
  public virtual event VirtualEventDelegate CheckedChanged
  {
    add
    {
      
    }
    remove
    {
      
    }
  }

  public virtual event VirtualEventDelegate CheckStateChanged
  {
    add
    {
      
    }
    remove
    {
      
    }
  }

  /// <summary>
  /// The base subscription runs first; only RadioButton instances get the CheckedChanged hook.
  /// </summary>
  public override void SubscribeToEvents(object o)
  {
    base.SubscribeToEvents(o);

    var radioButton = o as System.Windows.Forms.RadioButton;
    if (radioButton != null)
    {
      radioButton.CheckedChanged += OnCheckedChanged;
    }
  }

  public override void UnSubscribeToEvents(object o)
  {
    base.UnSubscribeToEvents(o);
    
    var radioButton = o as System.Windows.Forms.RadioButton;
    if (radioButton  != null)
    {
      radioButton.CheckedChanged -= OnCheckedChanged;
    }
  }
  /// <summary>
  /// The sender is passed to the broker without a type check, and the event carries no arguments
  /// beyond its name.
  /// </summary>
  public virtual void OnCheckedChanged(object sender, System.EventArgs e)
    {
        ThrowEvent(Broker.GetIdFromObject(sender), "CheckedChanged");
    }
  #endregion Methods
}
