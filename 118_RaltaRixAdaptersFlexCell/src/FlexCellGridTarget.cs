/*
 * Exposes a FlexCell grid through IGridTarget by forwarding each query and action to an
 * IVirtualGrid proxy, passing the grid's object id by reference on every call. InitializeVirtual
 * must be called before any other member, because it creates both that id and the proxy from the
 * target's URI. Click notifications from the proxy are turned into GridCellClicked events. The
 * proxy subscription is made once for the first handler and dropped with the last. EnsureVisible,
 * GetColumnIndexByHeader and the Select methods throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.FlexCell;

[Designer("RaltaRix.Adapters.FlexCell.Design.FlexCellGridDesigner,RaltaRix.Adapters.FlexCell.Design",
          "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class FlexCellGridTarget : VirtualControlContainer,
                                    IGridTarget

{
  #region TargetMethods

  /// <summary>
  /// Gets the count of columns in the grid.
  /// </summary>
  [Description ("Gets the count of columns in the grid.")]
  public int ColumnCount
  {
    get
    {
      return mVirtualGrid.GetColumnCount (ref mObjectId);
    }
  }

  /// <summary>
  /// Gets the count of rows in the grid.
  /// </summary>
  [Description ("Gets the count of rows in the grid.")]
  public int RowCount
  {
    get
    {
      return mVirtualGrid.GetRowCount (ref mObjectId);
    }
  }

  #endregion

  public int SelectedRow { get { return mVirtualGrid.GetSelectedRow (ref mObjectId); } }
  public int SelectedColumn { get { return mVirtualGrid.GetSelectedColumn (ref mObjectId); } }

  public void ClickCell (int row, int column)
  {
    mVirtualGrid.ClickCell (ref mObjectId, row, column);
  }

  public void DoubleClickCell (int row, int column)
  {
    mVirtualGrid.DoubleClickCell (ref mObjectId, row, column);
  }

  public void EnsureVisible (int row, int column)
  {
    throw new NotSupportedException ();
  }

  public string GetCellValue (int row, int column)
  {
    return mVirtualGrid.GetCellValue (ref mObjectId, row, column);
  }

  public string GetColumnHeader (int column)
  {
    return mVirtualGrid.GetColumnHeader (ref mObjectId, column);
  }

  public int GetColumnIndexByHeader (string header)
  {
    throw new NotSupportedException ();
  }

  #region Methods

  protected static readonly object GridCellClickedEvent = new object ();

  /// <summary>
  /// Identifies the grid in every IVirtualGrid call; it is set by InitializeVirtual.
  /// </summary>
  protected ObjectUri mObjectId;

  /// <summary>
  /// Records which events are currently hooked on the proxy, so each is hooked at most once.
  /// </summary>
  private readonly List<Object> mSubscribedEvents = new List<Object> ();

  protected List<ITarget> mTargets = new List<ITarget> ();

  /// <summary>
  /// Occurs when a cell in the grid is Clicked.
  /// </summary>
  [Description ("Occurs when a cell in the grid is Clicked.")]
  public event GridTargetEventHandler GridCellClicked
  {
    add
    {
      AddEventHandler (GridCellClickedEvent, value);

      // The proxy is hooked only for the first handler; adding three handlers still hooks it a
      // single time.
      if ( !(  mSubscribedEvents.Contains (GridCellClickedEvent) ) )
      {
        mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate (VirtualGrid_GridCellClicked);
        mSubscribedEvents.Add (GridCellClickedEvent);
      }
    }

    remove
    {
      RemoveEventHandler (GridCellClickedEvent, value);

      // The proxy is unhooked only once the last handler is gone, when the Events entry becomes
      // null.
      if ( mSubscribedEvents.Contains (GridCellClickedEvent) && Events[GridCellClickedEvent] == null )
      {
        // While the target is being destroyed the proxy call is skipped. The bookkeeping entry is
        // still removed, so a later add would hook the proxy again.
        if ( !(  IsDestroying ) )
          mVirtualGrid.GridCellClicked -= new
          VirtualGridCellEventDelegate (VirtualGrid_GridCellClicked);

        mSubscribedEvents.Remove (GridCellClickedEvent);
      }
    }
  }

  /// <summary>
  /// Relays a proxy click as GridCellClicked with the same row and column, and always returns false
  /// to the proxy.
  /// </summary>
  private bool VirtualGrid_GridCellClicked (int row, int column)
  {
    FireEvent (GridCellClickedEvent, new GridEventArgs (row, column));
    return false;
  }

  /// <summary>
  /// Occurs when a cell in the grid is double Clicked.
  /// </summary>
  [Description ("Occurs when a cell in the grid is double Clicked.")]
  public event GridTargetEventHandler GridCellDoubleClicked { add {} remove {} }

  /// <summary>
  /// Occurs when a cell in the grid is Clicked.
  /// </summary>
  [Description ("Occurs when a cell in the grid is Clicked.")]
  public event GridTargetEventHandler GridCellSelected {add {} remove {} }



  #endregion

  [RaltaRix.TypeManagement.MemberVisibility (RaltaRix.TypeManagement.MemberVisibilityLevel.Internal)]
  public void InitializeVirtual()
  {
    // This id, taken from the same URI the proxy is built on, is what every proxy call receives by
    // reference.
    mObjectId = new ObjectUri (mUri.ObjectId);
    // The last argument is true only when the child control generic events support is None.
    mVirtualGrid = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualGrid> (mUri, mContainerHelper.InvokeManager, true,
                    mChildControlGenericEventsSupport == RaltaRix.Adapters.GenericEventsSupport.None);

    if ( mVirtualGrid == null  )
      throw ( new Exception ("IVirtualGrid interface not implemented by broker") );
  }

  public string TypeString
  {
    get
    {
      // Builds a URI from the window handle rather than using mObjectId; with no broker the result
      // is an empty string.
      if ( mBroker != null )
      {
        RaltaRix.Virtual.Interfaces.ObjectUri uri =
          new RaltaRix.Virtual.Interfaces.ObjectUri ((UInt64) Handle.ToInt64 ());

        return mBroker.GetTypeString (ref uri);
      }

      return String.Empty;
    }
  }

  private IVirtualGrid mVirtualGrid;

  public void SelectCell (int row, int column)
  {
    throw new NotSupportedException ();
  }

  public void SelectColumn (int column, bool value)
  {
    throw new NotSupportedException ();
  }

  public void SelectRow (int row, bool value)
  {
    throw new NotSupportedException ();
  }

  public void SetCellValue (int row, int column, string value)
  {
    mVirtualGrid.SetCellValue (ref mObjectId, row, column, value);
  }
}
