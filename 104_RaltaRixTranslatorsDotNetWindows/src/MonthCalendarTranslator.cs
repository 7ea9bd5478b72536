/*
 * Exposes a Windows Forms MonthCalendar to remote callers through the IVirtualMonthCalendar
 * operations. Each call resolves the control from the ObjectUri id through the broker, then reads
 * or changes its selection. Supports gates VirtualInterfaceTypeName and TargetTypeName, so an
 * unsupported object gets empty strings. SubscribeToEvents and UnSubscribeToEvents attach and
 * detach OnDateChanged, which forwards each change as a named "DateChanged" event carrying the new
 * range.
 */
using System;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class MonthCalendarTranslator:
  BaseControlTranslator,
  IVirtualMonthCalendar
{
  #region Fields (0)

  #endregion Fields

  #region Constructors (1)

  public MonthCalendarTranslator(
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
    // A null input or any other control type is reported as unsupported; subclasses of
    // MonthCalendar pass the type test.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.MonthCalendar)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualMonthCalendar,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMonthCalendar, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }


  /// <summary>
  /// A calendar counts as multi-select only when it allows more than one day, so MaxSelectionCount
  /// 1 gives false and 7 gives true.
  /// </summary>
  public virtual bool GetIsMultiSelect(ref ObjectUri o)
  {
  	// If the id does not resolve to a MonthCalendar, this throws ArgumentNullException naming "o".
  	// Every getter and setter here follows that rule.
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      return rMonthCalendar.MaxSelectionCount > 1;
  }

  /// <summary>
  /// Returns the same value as GetSelectionStart, the first day of the current range.
  /// </summary>
  public virtual System.DateTime GetSelectedDate(ref ObjectUri o)
  {
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      return rMonthCalendar.SelectionRange.Start;
  }

  public virtual void SetSelectedDate(ref ObjectUri o, System.DateTime value)
  {
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      // Only the start of the selection is moved; the control keeps its own handling of the range
      // end.
      rMonthCalendar.SelectionStart = value;
  }

  public virtual System.DateTime GetSelectionStart(ref ObjectUri o)
  {
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      return rMonthCalendar.SelectionRange.Start;
  }

  public virtual System.DateTime GetSelectionEnd(ref ObjectUri o)
  {
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      return rMonthCalendar.SelectionRange.End;
  }

  /// <summary>
  /// Validates the range before applying it, so a rejected call leaves the current selection
  /// unchanged.
  /// </summary>
  public virtual void SelectDates(ref ObjectUri o, System.DateTime start, System.DateTime end)
  {
  	System.Windows.Forms.MonthCalendar rMonthCalendar = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.MonthCalendar);
  	if (rMonthCalendar == null)
		throw new ArgumentNullException("o");
      // Equal dates pass this check, so start and end on the same day selects a single day.
      if (start > end)
          throw new System.ApplicationException("EndDate must be greater than StartDate.");
      // TimeSpan.Days counts whole days between the two dates. For example, the 1st to the 8th
      // gives 7 and is accepted, while the 1st to the 9th gives 8 and throws.
      if ((end - start).Days > 7)
          throw new System.ApplicationException("Cannot select more than a week");

      rMonthCalendar.SetSelectionRange(start, end);
  }

  /// <summary>
  /// The accessors store no handler. Date changes reach clients only through the ThrowEvent call in
  /// OnDateChanged.
  /// </summary>
  public virtual event VirtualMonthCalendarEventDelegate DateChanged
  {
    add
    {
      
    }
    remove
    {
      
    }
  }

  /// <summary>
  /// The base subscription runs first, and then only MonthCalendar instances get the DateChanged
  /// hook.
  /// </summary>
  public override void SubscribeToEvents(object o)
  {
    base.SubscribeToEvents(o);

    var monthCalendar = o as System.Windows.Forms.MonthCalendar;
    if (monthCalendar  != null)
    {
      monthCalendar.DateChanged += OnDateChanged;
    }
  }

  /// <summary>
  /// Mirrors SubscribeToEvents. Detaching a handler that was never attached does nothing.
  /// </summary>
  public override void UnSubscribeToEvents(object o)
  {
    base.UnSubscribeToEvents(o);
    
    var monthCalendar = o as System.Windows.Forms.MonthCalendar;
    if (monthCalendar  != null)
    {
      monthCalendar.DateChanged -= OnDateChanged;
    }
  }
  /// <summary>
  /// Senders that are not a MonthCalendar are ignored. Otherwise the event is raised under the
  /// control's broker id with e.Start and e.End as its two arguments.
  /// </summary>
  public virtual void OnDateChanged(object sender, System.Windows.Forms.DateRangeEventArgs e)
    {
    	System.Windows.Forms.MonthCalendar monthCalendar = sender as System.Windows.Forms.MonthCalendar;
    	if (monthCalendar  != null)
        ThrowEvent(
          Broker.GetObjectId(monthCalendar),
          "DateChanged",
          e.Start,
          e.End
        );
    }
  #endregion Methods
}
