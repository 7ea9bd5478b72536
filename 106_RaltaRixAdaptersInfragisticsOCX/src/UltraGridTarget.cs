/*
 * Drives an UltraGrid that lives in another process through two IPC proxies: one for grid
 * operations and one for tree-view operations. Both are addressed by the object id taken from the
 * target's URI. InitializeVirtual must run before any other member, because every implemented
 * member passes mObjectId to one of the proxies it creates. The implemented operations read cell
 * values, column headers and counts, select a row, click or set a single cell, and expand or
 * collapse the tree. Tree-node events are stored under per-event keys by the container's handler
 * methods.
 */
using System;
using System.Data;
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.DotNetControls;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using DataGridCell = RaltaRix.DotNetControls.DataGridCell;

namespace RaltaRix.Adapters.InfragisticsOCX;
[Designer("RaltaRix.Adapters.InfragisticsOCX.Design.UltraGridDesigner,RaltaRix.Adapters.InfragisticsOCX.Design", 
          "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class UltraGridTarget : VirtualControlContainer, IDataGridTarget, ITreeViewTarget
{
    #region Protected
    /// <summary>
    /// Set from mUri in InitializeVirtual and then passed by ref to every proxy call, so all grid
    /// and tree calls address the same remote object.
    /// </summary>
    protected ObjectUri mObjectId;
    #endregion

    #region Private
    /// <summary>
    /// Created in InitializeVirtual; any grid member called before that runs against a null field.
    /// </summary>
    private IVirtualGrid mVirtualGrid;
    /// <summary>
    /// Created in InitializeVirtual after the grid proxy, from the same URI.
    /// </summary>
    private IVirtualTreeView mVirtualTreeView;
    #endregion
    
    #region Protected
    //declare event key constants
    protected static readonly object NodeSelectedEvent = new object();
    /// <summary>
    /// Each key is a distinct object instance, so handlers for the three node events are kept apart
    /// by reference identity.
    /// </summary>
    protected static readonly object NodeClickedEvent = new object();
    protected static readonly object NodeDoubleClickedEvent = new object();
    #endregion

    #region Public


    /// <summary>
    /// Both proxies are built from the same URI and invoke manager, and the last argument is true
    /// only when the child control's generic events support is None. A null proxy raises an
    /// exception at once, so if the grid proxy fails, the tree-view proxy is never created.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Standard)]
    public void InitializeVirtual()
    {
        mObjectId = new ObjectUri(mUri.ObjectId);

        //request the broker to prepare the interface
        mVirtualGrid = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true,
                                                                                mChildControlGenericEventsSupport == GenericEventsSupport.None);
        if (mVirtualGrid == null)
            throw new Exception("IVirtualGrid interface not implemented by broker");

        mVirtualTreeView = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualTreeView>(mUri, mContainerHelper.InvokeManager, true,
                                                                                mChildControlGenericEventsSupport == GenericEventsSupport.None);
        if (mVirtualTreeView == null)
            throw new Exception("IVirtualTreeView interface not implemented by broker");   
    }

    /// <summary>
    /// Builds an ObjectUri from the window handle, not from mObjectId, and asks the broker for its
    /// type string; with no broker it returns an empty string. The handle is widened to a 64-bit
    /// value, for example 0x1A2B becomes 6699.
    /// </summary>
    public string TypeString
    {
        get
        {
            if (mBroker != null)
            {
                ObjectUri uri = new ObjectUri((ulong)Handle.ToInt64());
                return mBroker.GetTypeString(ref uri);
            }
            else
            {
                return string.Empty;
            }
        }
    }
    #endregion

    #region ITreeViewTarget Members

    //---------------IVirtualTreeview impenentation-------------------

    public virtual void CollapseAll()
    {
        // Sends a newly constructed TreeNodeId rather than a node taken from the tree, so the
        // request names no particular node.
        TreeNodeId node = new TreeNodeId();;
        
        mVirtualTreeView.Collapse(ref mObjectId, ref node);
    }

    public virtual void ExpandAll()
    {
        // Same pattern as CollapseAll, with a new TreeNodeId passed to Expand.
        TreeNodeId node = new TreeNodeId();;
        
        mVirtualTreeView.Expand(ref mObjectId, ref node);
    }

    public virtual void ExpandAllSync(int nTimeout)
    {
        throw new NotImplementedException();
    }

    public void CheckNode(nint nodeHandle)
    {
        throw new NotImplementedException();
    }

    #endregion

    #region IDataGridTarget Members
    
    /// <summary>
    /// Row and column go to the grid proxy unchanged; no range check happens on this side, so bad
    /// indexes are handled by the remote end.
    /// </summary>
    public string GetCellValue(int row, int column)
    {
        return mVirtualGrid.GetCellValue(ref mObjectId, row, column);

    }

    public string GetCellValue(int row, int column, int length)
    {
        throw new System.NotImplementedException();
    }

    public string GetCellValue(int row, string columnName, out string reason)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Reads the column count once and then fetches one header per index, which costs count + 1
    /// proxy calls. For example, 3 columns mean 4 calls and headers for indexes 0, 1 and 2. A count
    /// of zero returns an empty array.
    /// </summary>
    public string[] GetColumnNames()
    {
        int count = mVirtualGrid.GetColumnCount(ref mObjectId);

        string[] res = new string[count];
        for ( int i = 0; i < count; i++ )
        {
            res[i] = mVirtualGrid.GetColumnHeader(ref mObjectId, i);
        }

        return res;
    }

    public void SelectCell(int row, int column)
    {
         throw new System.NotImplementedException();
    }

    public void SelectCell(int row, string columnName)
    {
        throw new System.NotImplementedException();
    }

    public void SelectCell(DataGridCell cell)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Always passes true as the proxy's third argument; this method offers no way to pass false.
    /// </summary>
    public void SelectRow(int row)
    {
        mVirtualGrid.SelectRow(ref mObjectId, row, true);
    }

    public void SelectCells(DataTable cells)
    {
        throw new System.NotImplementedException();
    }

    public void SelectRows(string rows)
    {
        throw new System.NotImplementedException();
    }

    public void SelectRowByText(string columnName, string searchValue)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Forwards the numeric row and column to the proxy as given, like GetCellValue.
    /// </summary>
    public void ClickCell(int row, int column)
    {
        mVirtualGrid.ClickCell(ref mObjectId, row, column);
    }

    public void ClickCell(int row, string columnName)
    {
        throw new System.NotImplementedException();
    }

    public void ClickCellByText(string columnName, string searchValue)
    {
        throw new System.NotImplementedException();
    }

    public void ClickRow(int row)
    {
        throw new System.NotImplementedException();
    }

    public void DoubleClickCell(int row, int column)
    {
        throw new System.NotImplementedException();
    }

    public void DoubleClickCell(int row, string columnName)
    {
        throw new System.NotImplementedException();
    }

    public void DoubleClickCellByText(string columnName, string searchValue)
    {
        throw new System.NotImplementedException();
    }

    public void DoubleClickRow(int row)
    {
        throw new System.NotImplementedException();
    }

    public void RightClickCell(int row, int column)
    {
        throw new System.NotImplementedException();
    }

    public void RightClickCell(int row, string columnName)
    {
        throw new System.NotImplementedException();
    }

    public void RightClickCellByText(string columnName, string searchValue)
    {
        throw new System.NotImplementedException();
    }

    public void RightClickRow(int row)
    {
        throw new System.NotImplementedException();
    }

    public void RightDoubleClickCell(int row, int column)
    {
        throw new System.NotImplementedException();
    }

    public void RightDoubleClickCell(int row, string columnName)
    {
        throw new System.NotImplementedException();
    }

    public void RightDoubleClickCellByText(string columnName, string searchValue)
    {
        throw new System.NotImplementedException();
    }

    public void RightDoubleClickRow(int row)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Sends the value for the addressed cell to the proxy without any check here; a null value is
    /// forwarded as it is.
    /// </summary>
    public void SetCellValue(int row, int column, string value)
    {
        mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
    }

    public void SetCellValue(int row, string columnName, string value)
    {
        throw new System.NotImplementedException();
    }

    public bool SelectRowByText(string columnName, string searchValue, out string reason)
    {
        throw new System.NotImplementedException();
    }

    public bool ClickCellByText(string columnName, string searchValue, out string reason)
    {
        throw new System.NotImplementedException();
    }

    public bool DoubleClickCellByText(string columnName, string searchValue, out string reason)
    {
        throw new System.NotImplementedException();
    }

    public bool RightClickCellByText(string columnName, string searchValue, out string reason)
    {
        throw new System.NotImplementedException();
    }

    public bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason)
    {
        throw new System.NotImplementedException();
    }
    #endregion

    #region ITreeViewTarget Members

    public ITreeViewTargetNode SelectedNode
    {
        get { throw new NotImplementedException(); }
    }

    public System.Collections.IList Nodes
    {
        get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Every read makes a new proxy call and nothing is cached, so using it in a loop condition
    /// costs one remote call per iteration.
    /// </summary>
    public int RowCount
    {
        get { return mVirtualGrid.GetRowCount(ref mObjectId); }
    }

    /// <summary>
    /// Same proxy query that GetColumnNames uses for its array length, and it is also not cached.
    /// </summary>
    public int ColumnCount
    {
        get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
    }

    public DataGridCell SelectedCell
    {
        get { throw new NotImplementedException(); }
    }

    public DataTable SelectedCells
    {
        get { throw new NotImplementedException(); }
    }

    public int SelectedRow
    {
        get { throw new NotImplementedException(); }
    }

    public DataTable SelectedRows
    {
        get { throw new NotImplementedException(); }
    }


    public bool MultiSelect
    {
      get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Adding a handler attaches to the window and stores the handler under NodeSelectedEvent;
    /// removing it uses the same key, so both sides must name the matching key.
    /// </summary>
    public event RaltaRix.Adapters.Targets.TreeViewTargetEventHandler NodeSelected
    {
        add
        {
            AttachWindowAndAddEventHandler(NodeSelectedEvent, value);
        }
        remove
        {
            RemoveEventHandler(NodeSelectedEvent, value);
        }
    }

    /// <summary>
    /// Same add and remove pattern as NodeSelected, keyed by NodeDoubleClickedEvent.
    /// </summary>
    public event RaltaRix.Adapters.Targets.TreeViewTargetEventHandler NodeDoubleClicked
    {
        add
        {
            AttachWindowAndAddEventHandler(NodeDoubleClickedEvent, value);
        }
        remove
        {
            RemoveEventHandler(NodeDoubleClickedEvent, value);
        }
    }

    /// <summary>
    /// Same add and remove pattern as NodeSelected, keyed by NodeClickedEvent.
    /// </summary>
    public event RaltaRix.Adapters.Targets.TreeViewTargetEventHandler NodeClicked
    {
        add
        {
            AttachWindowAndAddEventHandler(NodeClickedEvent, value);
        }
        remove
        {
            RemoveEventHandler(NodeClickedEvent, value);
        }
    }
    #endregion

    #region IDataGridTarget Members


    public event DataGridTargetEventHandler CellClicking
    {
        add
        {
        }
        remove
        {
        }
    }

    public event DataGridTargetEventHandler CellClicked
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellDoubleClicking
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellDoubleClicked
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellRightClicking
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellRightClicked
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellRightDoubleClicking
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellRightDoubleClicked
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler SelectionChanged
    {
        add { }
        remove { }
    }

    public event DataGridTargetEventHandler CellValueChanged
    {
        add { }
        remove { }
    }
    #endregion
}
