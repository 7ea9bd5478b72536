/*
 * Sets the shared contract and event plumbing for list-style targets: derived classes supply
 * Count, SelectedIndex and item reading, while this class keeps the SelectedIndexChanged and
 * Updated handler lists keyed by static objects. Updated events are coalesced: RaiseUpdatedOnIdle
 * subscribes RaiseUpdated to Process.Idle once, and RaiseUpdated unsubscribes itself and fires the
 * event on the next idle pass.
 */
namespace RaltaRix.Adapters.Windows.Targets {

  using System;
  using System.ComponentModel;
  using System.Drawing;

  using RaltaRix.Adapters.Targets;

  [ToolboxBitmap(typeof(System.Windows.Forms.ListBox))]
  [Designer("RaltaRix.Adapters.Windows.Design.ListBoxDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
  public abstract class ListControl : Control, IListControlTarget {

    /// <summary>
    /// Static keys shared by all instances; each one identifies an event's handler list in
    /// AddEventHandler, RemoveEventHandler and FireEvent.
    /// </summary>
    protected static readonly Object SelectedIndexChangedEvent = new(); 
    protected static readonly Object UpdatedEvent = new(); 
    /// <summary>
    /// True while a RaiseUpdated subscription to Process.Idle is pending, so a second subscription
    /// is never added.
    /// </summary>
    private bool mRaiseUpdatedOnIdle;
    #region Properties			

    public abstract int Count{
      get;
    }

    public abstract int SelectedIndex{
      get;
      set;
    }

    #endregion    

    #region Methods

    public abstract string[] GetItems(bool gdi);
   
    #endregion

    #region IListControlTarget Members

    public virtual event System.EventHandler SelectedIndexChanged {
       add {
        // SelectedIndexChanged handlers are added through AttachWindowAndAddEventHandler, while
        // Updated handlers use plain AddEventHandler.
        AttachWindowAndAddEventHandler(SelectedIndexChangedEvent, value);
       }
       remove {
        RemoveEventHandler(ListControl.SelectedIndexChangedEvent, value);
       }
    }

    public virtual event System.EventHandler Updated {
       add {
        AddEventHandler(ListControl.UpdatedEvent, value);
       }
       remove {
        RemoveEventHandler(ListControl.UpdatedEvent, value);
       }
    }

    protected virtual void OnSelectedIndexChanged(EventArgs args) {
      FireEvent(ListControl.SelectedIndexChangedEvent, args);
    }

    protected virtual void OnUpdated(EventArgs args) {
      FireEvent(ListControl.UpdatedEvent, args);
    }

    #endregion

    #region EventHandler Support

    /// <summary>
    /// Called by our <see cref="Process.Idle"/> event handler - marks this instance as idle
    /// then calls <see cref="OnUpdated"/> - derived types should not use this method.
    /// </summary>
    /// <param name="sender">Not used.</param>
    /// <param name="args">Not used.</param>
    protected virtual void RaiseUpdated(Object sender, EventArgs args) {
      // remove this event handler on the first run
      Process.Idle -= new EventHandler<IdleEventArgs>(RaiseUpdated);
      // Cleared before OnUpdated runs, so a change reported from inside an Updated handler
      // schedules a fresh event instead of being lost.
      mRaiseUpdatedOnIdle = false;
      OnUpdated(EventArgs.Empty);
    }

    /// <summary>
    /// Is called by subclasses who know when they're changed.
    /// This internal call will mark that we need to raise
    /// our <see cref="Updated"/> event the next time the system
    /// is idle. Additional calls to this method prior to the
    /// next idle run will not raise additional events - rather
    /// they do nothing.
    /// </summary>
    protected virtual void RaiseUpdatedOnIdle() {
      // Repeated calls before the next idle pass find the flag set and do nothing, so five content
      // messages in a row still raise Updated only once.
      if (!this.mRaiseUpdatedOnIdle) {
        Process.Idle +=new EventHandler<IdleEventArgs>(RaiseUpdated);
        mRaiseUpdatedOnIdle = true;
      }
    }
    #endregion

  }
}
