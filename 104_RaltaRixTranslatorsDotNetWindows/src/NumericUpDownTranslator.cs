/*
 * Exposes a Windows Forms NumericUpDown to remote callers as IVirtualUpDown, reading and writing
 * its Minimum, Maximum and Value as integers. Each call resolves the control from the ObjectUri id
 * through the broker. Getters throw ArgumentNullException when the id does not resolve to a
 * NumericUpDown, while setters quietly do nothing in that case. Supports gates the two type-name
 * methods, which return empty strings for other objects.
 */
using System;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class NumericUpDownTranslator:
  BaseControlTranslator,
  IVirtualUpDown
{
  #region Fields (0)

  #endregion Fields

  #region Constructors (1)

  public NumericUpDownTranslator(
    CVirtualBroker virtualBroker, 
    IInvokeManagementService invokeManagementService) 
    :
      base(virtualBroker, invokeManagementService)
  {
   
  }

  #endregion Constructors

  #region Methods (9)

    // Public Methods (9) 

  public override bool Supports(object o)
  {
    // Only non-null NumericUpDown instances, subclasses included, are supported.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.NumericUpDown)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualUpDown,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualUpDown, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }


  /// <summary>
  /// The explicit decimal-to-int cast truncates toward zero, so a Maximum of 99.9 reads as 99. A
  /// decimal beyond the int range makes the cast throw OverflowException.
  /// </summary>
  public virtual int GetMaximum(ref ObjectUri o)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown == null)
		throw new ArgumentNullException("o");
      return (int)numericUpDown.Maximum;
  }

  /// <summary>
  /// Unlike the getters, a failed lookup here is silent, so callers cannot tell a missing control
  /// from a successful write.
  /// </summary>
  public virtual void SetMaximum(ref ObjectUri o, int value)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown != null)
      numericUpDown.Maximum = value;
  }

  /// <summary>
  /// Uses the same truncating cast as GetMaximum, so a Minimum of -0.5 reads as 0.
  /// </summary>
  public virtual int GetMinimum(ref ObjectUri o)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown == null)
		throw new ArgumentNullException("o");
      return (int)numericUpDown.Minimum;
  }

  public virtual void SetMinimum(ref ObjectUri o, int value)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown != null)
      numericUpDown.Minimum = value;
  }

  /// <summary>
  /// A fractional Value is truncated, so 12.7 reads as 12.
  /// </summary>
  public virtual int GetValue(ref ObjectUri o)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown == null)
		throw new ArgumentNullException("o");
      return (int)numericUpDown.Value;
  }

  /// <summary>
  /// The int widens to decimal without loss. WinForms rejects a value outside Minimum..Maximum with
  /// ArgumentOutOfRangeException.
  /// </summary>
  public virtual void SetValue(ref ObjectUri o, int value)
  {
  	System.Windows.Forms.NumericUpDown numericUpDown = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.NumericUpDown);
  	if (numericUpDown != null)
      numericUpDown.Value = value;
  }

  #endregion Methods
}
