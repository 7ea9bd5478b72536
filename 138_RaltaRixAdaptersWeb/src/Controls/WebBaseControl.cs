/*
 * Base class for web controls that turns native HTML element events into the control's own events
 * and manages hooking those events onto the target. Handlers are keyed by the static event
 * objects. AddEventHandler and RemoveEventHandler marshal onto the hosting Process thread when
 * needed, then install the target-side hook only when a group's first handler arrives and remove
 * it only when the last one leaves; GetAssociatedEvents groups Click with Clicking and DoubleClick
 * with DoubleClicking. The On... methods are the entry points from the element: click and double
 * click fire a cancellable -ing event synchronously and pass its result back to the browser, while
 * other events are fired asynchronously. Attach absorbs ignorable web failures by cleaning up and
 * returning false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Controls {
  /// <summary>
  /// A displayable proxy for a Web control
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public abstract class WebBaseControl : RaltaRix.Adapters.MatchControl {

    #region ---- Event Definitions ------------------------------------------

    /// <summary>
    /// Identifies the click event (fired after clicking event)
    /// </summary>
    [EventName("Click")]
    protected readonly static object ClickEvent = new object();

    /// <summary>
    /// Identifies the clicking event (fired before click event)
    /// </summary>
    [EventName("Clicking")]
    protected readonly static object ClickingEvent = new object();

    /// <summary>
    /// Identifies the double click event (fired after double clicking event)
    /// </summary>
    [EventName("DoubleClick")]
    protected readonly static object DoubleClickEvent = new object();

    /// <summary>
    /// Identifies the double clicking event (fired before double click event)
    /// </summary>
    [EventName("DoubleClicking")]
    protected readonly static object DoubleClickingEvent = new object();

    /// <summary>
    /// Identifies the lost focus event.
    /// </summary>
    [EventName("LostFocus")]
    protected readonly static object LostFocusEvent = new object();

    /// <summary>
    /// Identifies the got focus event.
    /// </summary>
    [EventName("GotFocus")]
    protected readonly static object GotFocusEvent = new object();

    /// <summary>
    /// Identifies the key down event.
    /// </summary>
    [EventName("KeyDown")]
    protected readonly static object KeyDownEvent = new object();

    /// <summary>
    /// Identifies the key press event.
    /// </summary>
    [EventName("KeyPress")]
    protected readonly static object KeyPressEvent = new object();

    /// <summary>
    /// Identifies the key up event.
    /// </summary>
    [EventName("KeyUp")]
    protected readonly static object KeyUpEvent = new object();

    /// <summary>
    /// Identifies the mouse down event.
    /// </summary>
    [EventName("MouseDown")]
    protected readonly static object MouseDownEvent = new object();

    /// <summary>
    /// Identifies the mouse up event.
    /// </summary>
    [EventName("MouseUp")]
    protected readonly static object MouseUpEvent = new object();

    /// <summary>
    /// Identifies the text change event.
    /// </summary>
    [EventName("TextChanged")]
    protected readonly static object TextChangedEvent = new object();

    #endregion ---- Event Definitions


    /// <summary>
    /// These typed delegates let AddEventHandler and RemoveEventHandler call themselves again
    /// through ISynchronizeInvoke.Invoke on the Process thread.
    /// </summary>
    private delegate void AddEventHandlerDelegate(object eventKey, Delegate handler, MethodInvoker targetEventSetup);

    private delegate void RemoveEventHandlerDelegate(object eventKey, Delegate handler, MethodInvoker targetEventTeardown);

    /// <summary>
    /// Created on the first cross-thread call and reused afterwards, so repeated marshalling does
    /// not allocate a new delegate each time.
    /// </summary>
    private AddEventHandlerDelegate mAddEventHandlerDelegate;

    private RemoveEventHandlerDelegate mRemoveEventHandlerDelegate;

    /// <summary>
    /// The process hosting the web target
    /// </summary>
    protected abstract RaltaRix.Adapters.Windows.IWindowsProcess Process { get; }


    #region ---- Private/Protected Methods ----------------------------------

    /// <summary>
    /// Click event handler
    /// </summary>
    /// <param name="sender">Source of event</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnClick(object sender, EventArgs args) {
      // The cast requires the target to raise this handler with HtmlElementEventArgs; any other
      // args type throws InvalidCastException.
      HtmlElementEventArgs desktopArgs = (HtmlElementEventArgs)args;

      CancelEventArgs clicking = new CancelEventArgs(false);
      // Clicking is fired synchronously so its handlers can set Cancel before the browser acts on
      // the click.
      FireEvent(WebBaseControl.ClickingEvent, clicking);

      // A cancel already set on the native event is left untouched; otherwise both Cancel and
      // CancelBubble take the Clicking result. For example, if a Clicking handler sets Cancel to
      // true, the browser's default action and bubbling are stopped and Click is never raised.
      if (!desktopArgs.Cancel) {
        desktopArgs.CancelBubble = clicking.Cancel;
        desktopArgs.Cancel = clicking.Cancel;
      }

      if (!clicking.Cancel) {
        // Click itself is raised asynchronously with empty args, so its handlers cannot influence
        // the native event.
        FireEventAsynchronously(WebBaseControl.ClickEvent, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Double click event handler
    /// </summary>
    /// <param name="sender">Source event</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnDoubleClick(object sender, EventArgs args) {
      HtmlElementEventArgs desktopArgs = (HtmlElementEventArgs)args;

      CancelEventArgs clicking = new CancelEventArgs(false);
      // Follows the same pattern as OnClick, using the DoubleClicking and DoubleClick pair.
      FireEvent(WebBaseControl.DoubleClickingEvent, clicking);

      if (!desktopArgs.Cancel) {
        desktopArgs.CancelBubble = clicking.Cancel;
        desktopArgs.Cancel = clicking.Cancel;
      }

      if (!clicking.Cancel) {
        FireEventAsynchronously(WebBaseControl.DoubleClickEvent, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Event fired when the control gets focus
    /// </summary>
    /// <param name="sender">Source object for event</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnGotFocus(object sender, EventArgs args) {
      // Focus, key, mouse and text notifications are only forwarded asynchronously; none of them
      // can cancel the native event.
      FireEventAsynchronously(WebBaseControl.GotFocusEvent, EventArgs.Empty);
    }

    /// <summary>
    /// Event fired when the control loses focus
    /// </summary>
    /// <param name="sender">Source object for event</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnLostFocus(object sender, EventArgs args) {
      FireEventAsynchronously(WebBaseControl.LostFocusEvent, EventArgs.Empty);
    }

    /// <summary>
    /// Event fired when key is pressed
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnKeyDown(object sender, KeyEventArgs args) {
      // Key and mouse handlers pass the original args object on, unlike the focus and text-change
      // handlers, which send EventArgs.Empty.
      FireEventAsynchronously(WebBaseControl.KeyDownEvent, args);
    }

    /// <summary>
    /// Event fired when key is pressed
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnKeyPress(object sender, KeyPressEventArgs args) {
      FireEventAsynchronously(WebBaseControl.KeyPressEvent, args);
    }

    /// <summary>
    /// Event fired when key pressed combination state changes to 
    /// not be pressed
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnKeyUp(object sender, KeyEventArgs args) {
      FireEventAsynchronously(WebBaseControl.KeyUpEvent, args);
    }

    /// <summary>
    /// Event fired when mouse is pressed
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnMouseDown(object sender, MouseEventArgs args) {
      FireEventAsynchronously(WebBaseControl.MouseDownEvent, args);
    }

    /// <summary>
    /// Event fired when mouse state changes to not pressed
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnMouseUp(object sender, MouseEventArgs args) {
      FireEventAsynchronously(WebBaseControl.MouseUpEvent, args);
    }

    /// <summary>
    /// Event fired when a property of the underlying target changes
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments</param>
    protected virtual void OnTextChanged(object sender, EventArgs args) {
      // Any detail in args is dropped; subscribers receive EventArgs.Empty and learn only that a
      // change happened.
      FireEventAsynchronously(WebBaseControl.TextChangedEvent, EventArgs.Empty);
    }

    #endregion ---- Private/Protected Methods


    #region ---- Public methods ---------------------------------------------

    /// <summary>
    /// Determine if a target matches this MatchControl
    /// </summary>
    /// <param name="target">Target to test</param>
    /// <returns>
    /// A value indicating if the target qualifies for attachment to this control
    /// </returns>
    public override bool IsMatch(ITarget target, bool designMode) {
      // If we are not in designmode, let's not bother going through all the trouble; just return true
      return designMode ? base.IsMatch(target) : true;
    }

    /// <summary>
    /// Attach to a control target
    /// </summary>
    /// <param name="target">Target to attach to</param>
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override bool Attach(ITarget target) {
      // Stays false when an ignorable exception is swallowed below, so callers see a failed attach
      // rather than an exception.
      bool attachSuccess = false;

      try {
        attachSuccess = base.Attach(target);
      }
      catch (Exception ex) {
        // Only exceptions that WebAdapter.IsIgnorableWebException accepts are absorbed; anything
        // else is rethrown with its original stack by the bare throw.
        if (WebAdapter.IsIgnorableWebException(ex)) {
          Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, string.Format("WebBaseControl.Attach : {0} occurred for control '{1}'; skipping control", ex.GetType().Name, this.Name));
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, ex.ToString());

          // Clean up after self
          if (this.IsCreated || this.Target != null) {
            // Detach runs if the control was created or still holds a target; a failure is
            // published rather than thrown so the remaining cleanup still runs.
            try {
              this.Detach();
            }
            catch (Exception ignore) {
              System.Collections.Specialized.NameValueCollection tmpCustomProperties = new System.Collections.Specialized.NameValueCollection();
              tmpCustomProperties.Add("Additional Information:", string.Format("An exception occurred while detaching WebBaseControl {0}", this));
              Diagnostic.PublishException(ignore, tmpCustomProperties);
            }
          }
          // Rechecked after Detach so DetachTarget runs only if a target is still held; that
          // unregisters events before the base releases the target.
          if (this.Target != null) {
            try {
              this.DetachTarget();
            }
            catch (Exception ignore) {
              System.Collections.Specialized.NameValueCollection tmpCustomProperties = new System.Collections.Specialized.NameValueCollection();
              tmpCustomProperties.Add("Additional Information:", string.Format("An exception occurred while detaching target for WebBaseControl {0}", this));
              Diagnostic.PublishException(ignore, tmpCustomProperties);
            }
          }
        }
        else {
          throw;
        }
      }

      return attachSuccess;
    }

    #endregion ---- Public methods


    #region ---- Protected methods ------------------------------------------

    /// <summary>
    /// Attach the control to a target
    /// </summary>
    /// <param name="target">Target to attach to</param>
    protected override void AttachTarget(ITarget target) {
      // Base attachment and RegisterEvents happen under the same lock as the add and remove logic,
      // so no handler change can see a target that is attached but not yet wired.
      lock (this.TargetSynchronizationObject) {
        base.AttachTarget(target);
        this.RegisterEvents();
      }
    }

    /// <summary>
    /// Detach the control and leave to await a new target
    /// </summary>
    protected override void DetachTarget() {
      // Events are unregistered first, while the target is still attached, so UnregisterEvents
      // code in derived classes can still reach it.
      this.UnregisterEvents();
      base.DetachTarget();
    }

    /// <summary>
    /// Register for WebBaseControl events
    /// </summary>
    protected virtual void RegisterEvents() {
    }

    /// <summary>
    /// Unregister from WebBaseControl events
    /// </summary>
    protected virtual void UnregisterEvents() {
    }

    /// <summary>
    /// Associate a handler with a target event or events and initialize the target event or events
    /// </summary>
    /// <param name="eventKey">
    /// An object uniquely identifying the event, which may 
    /// be different from the key associated to the target event or events
    /// </param>
    /// <param name="handler">
    /// Delegate to be invoked when the event fires
    /// </param>
    /// <param name="targetEventSetup">Initializes the target event or events</param>
    protected void AddEventHandler(object eventKey, Delegate handler, MethodInvoker targetEventSetup) {
      // Marshalling is only attempted once the control is created; before that, target setup is
      // skipped and the handler is simply stored.
      if (this.IsCreated) {
        ISynchronizeInvoke invoker = this.Process;
        if (invoker.InvokeRequired) {
          if (mAddEventHandlerDelegate == null) {
            // Binds to the three-argument overload, so the marshalled call re-enters this method
            // on the Process thread, where InvokeRequired is false and the work below runs.
            mAddEventHandlerDelegate = this.AddEventHandler;
          }
          invoker.Invoke(mAddEventHandlerDelegate, new object[] { eventKey, handler, targetEventSetup });
          return;
        }
      }

      lock (this.TargetSynchronizationObject) {
        EventHandlerList events = this.Events;

        if (this.IsCreated) {
          bool initialize = true;
          // Setup runs only if no handler exists yet anywhere in the associated group. For
          // example, with a Clicking handler present, adding a Click handler finds Clicking
          // non-null and skips setup, because the target hook already serves both.
          foreach (object associatedEvent in GetAssociatedEvents(eventKey)) {
            if (events[associatedEvent] != null) {
              initialize = false;
              break;
            }
          }
          if (initialize) {
            targetEventSetup();
          }
        }
      }

      // The handler is added after the check; adding it first would make the group look non-empty
      // and setup would never run.
      this.AddEventHandler(eventKey, handler);
    }

    /// <summary>
    /// Remove a handler from a target event or events and reset the target event or events if necessary
    /// </summary>
    /// <param name="eventKey">
    /// An object uniquely identifying the event, which may 
    /// be different from the key associated to the target event or events
    /// </param>
    /// <param name="handler">
    /// Handler to be removed from the event
    /// </param>
    /// <param name="targetEventTeardown">Resets the target event or events</param>
    protected void RemoveEventHandler(object eventKey, Delegate handler, MethodInvoker targetEventTeardown) {
      if (this.IsCreated) {
        ISynchronizeInvoke invoker = this.Process;
        if (invoker.InvokeRequired) {
          if (mRemoveEventHandlerDelegate == null) {
            mRemoveEventHandlerDelegate = this.RemoveEventHandler;
          }
          invoker.Invoke(mRemoveEventHandlerDelegate, new object[] { eventKey, handler, targetEventTeardown });
          return;
        }
      }

      // Removal comes before the check, the reverse of AddEventHandler, so the departing handler
      // is not counted as remaining.
      this.RemoveEventHandler(eventKey, handler);

      lock (this.TargetSynchronizationObject) {
        EventHandlerList events = this.Events;

        if (this.IsCreated) {
          bool remainingHandlers = false;
          foreach (object associatedEvent in GetAssociatedEvents(eventKey)) {
            if (events[associatedEvent] != null) {
              remainingHandlers = true;
              break;
            }
          }

          // Teardown happens only when the whole group is empty. For example, removing the last
          // Click handler while a Clicking handler remains keeps the target hook in place.
          if (!remainingHandlers) {
            targetEventTeardown();
          }
        }
      }
    }

    /// <summary>
    /// The events associated with the specified event key
    /// </summary>
    /// <param name="eventKey">The event key</param>
    /// <returns>The keys of the associated events</returns>
    protected virtual object[] GetAssociatedEvents(object eventKey) {
      object[] eventKeys;
      // Keys without an entry form a group of one, so ordinary events are set up and torn down on
      // their own.
      if (!mAssociatedEventsMap.TryGetValue(eventKey, out eventKeys)) {
        eventKeys = new object[] { eventKey };
      }

      return eventKeys;
    }

    /// <summary>
    /// Static and shared by all instances; each paired key maps to both members of its pair, so
    /// looking up either side yields the same group. Derived classes can change the grouping by
    /// overriding GetAssociatedEvents.
    /// </summary>
    private static readonly Dictionary<object, object[]> mAssociatedEventsMap = new Dictionary<object, object[]> { { WebBaseControl.ClickEvent, new object[] { WebBaseControl.ClickEvent, WebBaseControl.ClickingEvent } }, { WebBaseControl.ClickingEvent, new object[] { WebBaseControl.ClickEvent, WebBaseControl.ClickingEvent } }, { WebBaseControl.DoubleClickEvent, new object[] { WebBaseControl.DoubleClickEvent, WebBaseControl.DoubleClickingEvent } }, { WebBaseControl.DoubleClickingEvent, new object[] { WebBaseControl.DoubleClickEvent, WebBaseControl.DoubleClickingEvent } } };

    #endregion ---- Protected methods
  }
}
