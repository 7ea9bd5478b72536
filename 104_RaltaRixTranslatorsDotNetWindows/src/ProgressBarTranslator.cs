/*
 * Exposes a Windows Forms ProgressBar to remote callers as IVirtualProgressBar, reading its range
 * and reading or writing its value. Each call resolves the control from the ObjectUri id through
 * the broker and throws ArgumentNullException when that fails. Instead of a managed event,
 * SubscribeToEvents registers a window-message handler for WM_USER + 2 on the bar's handle. That
 * handler raises "ValueChanged" and, when the value equals Maximum, also "MaximumValueReached".
 */
using System;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class ProgressBarTranslator:
  BaseControlTranslator,
  IVirtualProgressBar
{
  #region Fields (1)

  	/// <summary>
  	/// Created once in the constructor, so every registration passes the same delegate instance.
  	/// </summary>
  	private OSWindowProcEx sPbmSetPosProcExDelegate;
  	
  #endregion Fields

  #region Constructors (1)

  public ProgressBarTranslator(
    CVirtualBroker virtualBroker, 
    IInvokeManagementService invokeManagementService) 
    :
      base(virtualBroker, invokeManagementService)
  {
  	sPbmSetPosProcExDelegate = new OSWindowProcEx(sPbmSetPosProcEx);
  }

  #endregion Constructors

  #region Methods (9)

    // Public Methods (9) 

  public override bool Supports(object o)
  {
    // Only non-null ProgressBar instances, subclasses included, are supported.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.ProgressBar)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualProgressBar,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualProgressBar, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }


  public virtual int GetMinimum(ref ObjectUri o)
  {
  	System.Windows.Forms.ProgressBar progressBar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.ProgressBar);
  	if (progressBar == null)
		throw new ArgumentNullException("o");
      return progressBar.Minimum;
  }

  public virtual int GetMaximum(ref ObjectUri o)
  {
  	System.Windows.Forms.ProgressBar progressBar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.ProgressBar);
  	if (progressBar == null)
		throw new ArgumentNullException("o");
      return progressBar.Maximum;
  }

  public virtual int GetValue(ref ObjectUri o)
  {
  	System.Windows.Forms.ProgressBar progressBar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.ProgressBar);
  	if (progressBar == null)
		throw new ArgumentNullException("o");
      return progressBar.Value;
  }

  /// <summary>
  /// WinForms throws ArgumentOutOfRangeException when the value lies outside Minimum..Maximum.
  /// </summary>
  public virtual void SetValue(ref ObjectUri o, int value)
  {
  	System.Windows.Forms.ProgressBar progressBar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.ProgressBar);
  	if (progressBar == null)
		throw new ArgumentNullException("o");
      progressBar.Value = value;
  }

  /// <summary>
  /// The accessors store no handler. Clients receive this event only through ThrowEvent in
  /// sPbmSetPosProcEx.
  /// </summary>
  public virtual event VirtualEventDelegate ValueChanged
  {
    add
    {
      
    }
    remove
    {
      
    }
  }

  public virtual event VirtualEventDelegate MaximumValueReached
  {
    add
    {
      
    }
    remove
    {
      
    }
  }

  /// <summary>
  /// Reading progressBar.Handle creates the native window if it does not exist yet, so the
  /// registration always has a valid handle.
  /// </summary>
  public override void SubscribeToEvents(object o)
  {
    base.SubscribeToEvents(o);

    var progressBar = o as System.Windows.Forms.ProgressBar;
    if (progressBar != null)
    {
      // Registers the stored delegate for WM_USER + 2 on this bar through the broker's
      // RegisterHandler, with the timing flags shown.
      HandlerRegistration.RegisterHandlers(
        Broker.RegisterHandler,
        progressBar.Handle,
        HandlerRegistration.WM_USER + 2,
        sPbmSetPosProcExDelegate,
        NotifyTimingFlags.Before,
        null,
        NotifyTimingFlags.After,
        null,
        NotifyTimingFlags.After);
    }
  }

  /// <summary>
  /// Only the base unsubscription runs here; the message handler registered in SubscribeToEvents is
  /// left in place.
  /// </summary>
  public override void UnSubscribeToEvents(object o)
  {
    base.UnSubscribeToEvents(o);
    
    var progressBar = o as System.Windows.Forms.ProgressBar;
  }

  #endregion Methods

  #region Other (1)

    // Private Methods (1) 

  private void sPbmSetPosProcEx(
  	ref MessageNotification notification, 
  	ref bool cancel, 
  	ref System.IntPtr result)
  {

  	// Ignores any message other than the one it was registered for.
  	if (notification.Message != HandlerRegistration.WM_USER + 2)
  		return;
  	
	// Maps the native handle back to its managed control. A handle that is not a ProgressBar ends
	// the handler with no event.
	var parentPr = System.Windows.Forms.Control.FromHandle(notification.WindowHandle) as
      System.Windows.Forms.ProgressBar;

 	if (parentPr == null)
 		return;

 	// Raises events only for bars the broker already tracks, so its id lookup has an entry to
 	// return.
 	if (Broker.ContainsObject(parentPr))
	{
		ThrowEvent(Broker.GetObjectId(parentPr), "ValueChanged");
		// Equality is tested, not a range, so a bar whose value equals Maximum raises
		// MaximumValueReached on every matching message.
		if (parentPr.Maximum == parentPr.Value)
		{
			ThrowEvent(Broker.GetObjectId(parentPr), "MaximumValueReached");			
		}
	}
  }

  #endregion Other
}
