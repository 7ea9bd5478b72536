using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// Represents a tree grid.
    /// </summary>
    [ToolboxItem( false )]
    [ToolboxBitmap( typeof( DataGridView ) )]
    public class TreeGrid : Grid
    {
        #region IVirtualTreeGridCommands
        /// <summary>
        /// Gets the number of rows currently in the grid for the specified band.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the number of rows currently in the grid for the specified band." )]
        public int GetRowCount( string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.GetRowCount( path );
        }

        /// <summary>
        /// Gets the number of columns currently in the grid for the specified band.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the number of columns currently in the grid for the specified band." )]
        public int GetColumnCount( string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.GetColumnCount( path );

        }

        /// <summary>
        /// Gets the index of the column based on display name.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the index of the column based on display name." )]
        public int GetColumnIndexByHeader( string header, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.GetColumnIndexByHeader( header, path );
        }

        /// <summary>
        /// Returns a collection containing the columns headers defined in this grid for the specified band.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Returns a collection containing the columns headers defined in this grid for the specified band." )]
        public String[] ColumnHeaders( string path )
        {
            // The returned names include generated aliases for repeated headers. They therefore
            // match the column names used by the DataTable and by filter expressions, rather than
            // the raw header text.
            RebuildColumnNameMap( path );
            // A copy of the keys is returned, so the caller's array is not affected by later
            // rebuilds of the map.
            return new List<string>( ColumnNameMap.Keys ).ToArray();
        }

        /// <summary>
        /// Returns the index of the selected row.  Use GetSelectedRowPath to get the path to the row.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Returns the index of the selected row.  Use GetSelectedRowPath to get the path to the row." )]
        public int GetSelectedRow()
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.SelectedRow;
        }

        /// <summary>
        /// Returns the path of the selected row.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Returns the path of the selected row." )]
        public string GetSelectedRowPath()
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.SelectedRowPath;
        }

        /// <summary>
        /// Returns the index of the selected column. Use GetSelectedColumnPath to get the path to the column.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Returns the index of the selected column. Use GetSelectedColumnPath to get the path to the column." )]
        public int GetSelectedColumn()
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.SelectedColumn;
        }

        /// <summary>
        /// Returns the path of the selected column.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Returns the path of the selected column." )]
        public string GetSelectedColumnPath()
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.SelectedColumnPath;
        }
        /// <summary>
        /// Returns a read-only Data Table containing the contents of the grid for the specified band.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), MemberVisibility( MemberVisibilityLevel.System ), Description( "Returns a read-only Data Table containing the contents of the grid for the specified band." )]
        public virtual DataTable GetDataTable( string path )
        {
            // Each call reads every cell of the band from the target again. The caller owns the
            // table and should dispose it.
            ITreeGridTarget target = VerifyTreeGridTarget();
            return CreateDataTable( target, path );
        }

        #endregion

        #region ITreeGridCommands

        /// <summary>
        /// Gets the value of the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the value of the given cell in the specified band." )]
        public string GetCellValue( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            return target.GetCellValue( row, column, path );
        }

        /// <summary>
        /// Gets the value of the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the value of the given cell in the specified band." )]
        public string GetCellValue( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            // Names in the map, including aliases, are resolved from it; any other header is
            // resolved by the target, and a name missing from the band is handled there.
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            return target.GetCellValue( row, column, path );
        }

        /// <summary>
        /// Gets the value of the given cell in the specified band that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the value of the given cell in the specified band that matches the given expression and column index." )]
        public string GetCellValue( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            return target.GetCellValue( row, column, path );
        }

        /// <summary>
        /// Gets the value of the given cell in the specified band that matches the given expression and column name.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Gets the value of the given cell in the specified band that matches the given expression and column name." )]
        public string GetCellValue( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            // Finding the row builds a DataTable, which already rebuilds the map for this path;
            // the header is resolved after that.
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            return target.GetCellValue( row, column, path );
        }

        /// <summary>
        /// Sets the value of the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Sets the value of the given cell in the specified band." )]
        public virtual void SetCellValue( int row, int column, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.SetCellValue( row, column, value, path );
        }

        /// <summary>
        /// Sets the value of the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Sets the value of the given cell in the specified band." )]
        public virtual void SetCellValue( int row, string columnName, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.SetCellValue( row, column, value, path );
        }

        /// <summary>
        /// Sets the value of the given cell in the specified band that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Sets the value of the given cell in the specified band that matches the given expression and column index." )]
        public virtual void SetCellValue( string expression, int column, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.SetCellValue( row, column, value, path );
        }

        /// <summary>
        /// Sets the value of the given cell in the specified band that matches the given expression and column name.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Sets the value of the given cell in the specified band that matches the given expression and column name." )]
        public virtual void SetCellValue( string expression, string columnName, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.SetCellValue( row, column, value, path );
        }

        /// <summary>
        /// Clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Clicks the given cell in the specified band." )]
        public void ClickCell( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.ClickCell( row, column, path );
        }

        /// <summary>
        /// Clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Clicks the given cell in the specified band." )]
        public void ClickCell( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.ClickCell( row, column, path );
        }

        /// <summary>
        /// Clicks the cell in the first row in the specified band that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Clicks the cell in the first row in the specified band that matches the given expression and column index." )]
        public void ClickCell( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.ClickCell( row, column, path );
        }

        /// <summary>
        /// Clicks the cell in the first row in the specified that matches the given expression and column name.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Clicks the cell in the first row in the specified that matches the given expression and column name." )]
        public void ClickCell( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.ClickCell( row, column, path );
        }

        /// <summary>
        /// Double-clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Double-clicks the given cell in the specified band." )]
        public void DoubleClickCell( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.DoubleClickCell( row, column, path );
        }

        /// <summary>
        /// Double-clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Double-clicks the given cell in the specified band." )]
        public void DoubleClickCell( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.DoubleClickCell( row, column, path );
        }

        /// <summary>
        /// Double clicks the cell in the first row that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Double clicks the cell in the first row that matches the given expression and column index." )]
        public void DoubleClickCell( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.DoubleClickCell( row, column, path );
        }

        /// <summary>
        /// Double clicks the cell in the first row that matches the given expression and column name.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Double clicks the cell in the first row that matches the given expression and column name." )]
        public void DoubleClickCell( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.DoubleClickCell( row, column, path );

        }

        /// <summary>
        /// Right clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Right clicks the given cell in the specified band." )]
        public void RightClickCell( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.RightClickCell( row, column, path );
        }

        /// <summary>
        /// Right clicks the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Right clicks the given cell in the specified band." )]
        public void RightClickCell( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.RightClickCell( row, column, path );
        }

        /// <summary>
        /// Right clicks the cell in the first row that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Right clicks the cell in the first row that matches the given expression and column index." )]
        public void RightClickCell( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.RightClickCell( row, column, path );
        }

        /// <summary>
        /// Right clicks the cell in the first row that matches the given expression and column name.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.System ), Description( "Right clicks the cell in the first row that matches the given expression and column name." )]
        public void RightClickCell( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.RightClickCell( row, column, path );
        }

        /// <summary>
        /// Selects the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects the given cell in the specified band." )]
        public virtual void SelectCell( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.SelectCell( row, column, path );
        }

        /// <summary>
        /// Selects the given cell in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects the given cell in the specified band." )]
        public virtual void SelectCell( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.SelectCell( row, column, path );
        }

        /// <summary>
        /// Selects the cell in the first row that matches the given expression and column index.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects the cell in the first row that matches the given expression and column index." )]
        public virtual void SelectCell( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.SelectCell( row, column, path );
        }

        /// <summary>
        /// Selects the cell in the first row that matches the given expression and column name in the band of interest.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects the cell in the first row that matches the given expression and column name in the band of interest." )]
        public virtual void SelectCell( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.SelectCell( row, column, path );
        }

        /// <summary>
        /// Selects or unselects the given row in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects or unselects the given row in the specified band." )]
        public virtual void SelectRow( int row, bool value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.SelectRow( row, value, path );
        }

        /// <summary>
        /// Selects or unselects the rows that match the given expression in the band of interest.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects or unselects the rows that match the given expression in the band of interest." )]
        public virtual void SelectRow( string expression, bool value, string path )
        {
            // Unlike FindRows and FindRow, no exception is thrown here when nothing matches; the
            // call simply changes no rows.
            ITreeGridTarget target = VerifyTreeGridTarget();
            using( DataTable table = CreateDataTable( target, path ) )
            {
                // Every matching row is affected, not just the first one.
                DataRow[] rows = table.Select( expression );
                foreach( DataRow row in rows )
                {
                    // Column 0 of the snapshot holds the grid row index.
                    target.SelectRow( (int)row.ItemArray[ 0 ], value, path );
                }
            }
        }

        /// <summary>
        /// Scrolls until the given cell is visible in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Scrolls until the given cell is visible in the specified band." )]
        public void EnsureVisible( int row, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.EnsureVisible( row, column, path );
        }

        /// <summary>
        /// Scrolls until the given cell is visible in the specified band.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Scrolls until the given cell is visible in the specified band." )]
        public void EnsureVisible( int row, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.EnsureVisible( row, column, path );
        }

        /// <summary>
        /// Scrolls the cell in the first row in the specified band that matches the given expression and column index is visible.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Scrolls the cell in the first row in the specified band that matches the given expression and column index is visible." )]
        public void EnsureVisible( string expression, int column, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            target.EnsureVisible( row, column, path );
        }

        /// <summary>
        /// Scrolls the cell in the first row in the specified band that matches the given expression and column name is visible.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Scrolls the cell in the first row in the specified band that matches the given expression and column name is visible." )]
        public void EnsureVisible( string expression, string columnName, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            int row = FindRow( target, expression, path );
            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );
            target.EnsureVisible( row, column, path );
        }

        /// <summary>
        /// Searches the given column for the given value. The index of the first row where a match is found is returned.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Searches the given column for the given value. The index of the first row where a match is found is returned." )]
        public int FindRow( int column, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            // The row count is read once, so rows added during the scan are not searched.
            int rowCount = target.GetRowCount( path );
            for( int row = 0; row < rowCount; row++ )
            {
                // The match is string.Equals, which is ordinal and case-sensitive, against the
                // cell's text as returned by the target.
                if( target.GetCellValue( row, column, path ).Equals( value ) )
                    return row;
            }

            // The exception message carries the path, column and value so the failed lookup can be
            // identified in logs.
            throw new ExpressionMatchNotFoundException( this, string.Format( "Path: {0}, Column: {1} = {2}", path, column, value ) );
        }

        /// <summary>
        /// Searches the given column for the given value. The index of the first row where a match is found is returned.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Searches the given column for the given value. The index of the first row where a match is found is returned." )]
        public int FindRow( string columnName, string value, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            // The row count is read before the column is resolved, but neither step depends on the
            // other.
            int rowCount = target.GetRowCount( path );

            RebuildColumnNameMap( path );
            int column = ColumnNameMap.ContainsKey( columnName ) ? ColumnNameMap[ columnName ] : GetColumnIndexByHeader( columnName, path );

            for( int row = 0; row < rowCount; row++ )
            {
                if( target.GetCellValue( row, column, path ).Equals( value ) )
                    return row;
            }

            throw new ExpressionMatchNotFoundException( this, string.Format( "Path: {0}, Column Name: {1} = {2}", path, columnName, value ) );
        }

        /// <summary>
        /// Returns a list of row indexes that match the given expression.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Returns a list of row indexes that match the given expression." )]
        public int[] FindRows( string expression, string path )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            using( DataTable table = CreateDataTable( target, path ) )
            {
                DataRow[] rows = table.Select( expression );
                // An empty result is an error here, which differs from SelectRow with an
                // expression.
                if( rows.Length == 0 )
                    throw new ExpressionMatchNotFoundException( this, expression );

                int[] rowIndexes = new int[ rows.Length ];
                for( int i = 0; i < rowIndexes.Length; i++ )
                {
                    // Indexes come back in the order Select returns the rows, and each one
                    // addresses a row in the given band.
                    rowIndexes[ i ] = (int)rows[ i ].ItemArray[ 0 ];
                }
                return rowIndexes;
            }
        }

        /// <summary>
        /// Selects an item in a popup menu displayed by RightClickCell.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Wrapper ), Description( "Selects an item in a popup menu displayed by RightClickCell." )]
        public void PerformClick( string menuItem )
        {
            ITreeGridTarget target = VerifyTreeGridTarget();
            target.PerformClick( menuItem );
        }

        #endregion

        #region Protected methods
        protected virtual ITreeGridTarget VerifyTreeGridTarget()
        {
            // The 'as' cast returns null when the verified target does not implement
            // ITreeGridTarget, and every command in this class calls a member on the result
            // without a null check.
            return VerifyTarget() as ITreeGridTarget;
        }

        /// <summary>
        /// Resolves a filter expression to a single grid row index. It builds a DataTable snapshot
        /// of the band, runs DataTable.Select against it and takes the "Index" value of the first
        /// matching row. It throws ExpressionMatchNotFoundException when nothing matches, so
        /// callers never receive -1.
        /// </summary>
        protected int FindRow( ITreeGridTarget target, string expression, string path )
        {
            // -1 stays only when Select returns no rows, and the check below turns that case into
            // the exception.
            int rowIndex = -1;
            using( DataTable table = CreateDataTable( target, path ) )
            {
                // The expression uses DataColumn expression syntax over the column names built by
                // CreateDataTable. Those names are the header text, or an alias for a repeated
                // header. For example, a second "Qty" column in path "Orders" must be written as
                // [Orders_Qty_1].
                DataRow[] rows = table.Select( expression );
                if( rows.Length > 0 )
                    rowIndex = (int)rows[ 0 ].ItemArray[ 0 ];
            }

            if( rowIndex < 0 )
                throw new ExpressionMatchNotFoundException( this, expression );

            return rowIndex;
        }
        #endregion

        #region Control Overrides

        protected override void RegisterEvents()
        {
            // The base registration runs first. After it, only the tree grid events that already
            // have subscribers in Events are hooked to the target, which keeps this in step with
            // the add accessors below.
            base.RegisterEvents();
            System.ComponentModel.EventHandlerList events = this.Events;
            // A key with no handler is absent from the EventHandlerList, so target events nobody
            // listens to stay unhooked.
            if( events[ TreeGridCellClickedEvent ] != null )
                TreeGridTarget.TreeGridCellClicked += OnTreeGridCellClicked;

            if( events[ TreeGridCellDoubleClickedEvent ] != null )
                TreeGridTarget.TreeGridCellDoubleClicked += OnTreeGridCellDoubleClicked;

            if( events[ TreeGridCellSelectedEvent ] != null )
                TreeGridTarget.TreeGridCellSelected += OnTreeGridCellSelected;
        }

        protected override void UnregisterEvents()
        {
            // The unhook mirrors RegisterEvents exactly, so each target subscription made there is
            // removed once.
            base.UnregisterEvents();
            System.ComponentModel.EventHandlerList events = this.Events;
            if( events[ TreeGridCellClickedEvent ] != null )
                TreeGridTarget.TreeGridCellClicked -= OnTreeGridCellClicked;

            if( events[ TreeGridCellDoubleClickedEvent ] != null )
                TreeGridTarget.TreeGridCellDoubleClicked -= OnTreeGridCellDoubleClicked;

            if( events[ TreeGridCellSelectedEvent ] != null )
                TreeGridTarget.TreeGridCellSelected -= OnTreeGridCellSelected;
        }
        #endregion

        protected void OnTreeGridCellClicked( object sender, TreeGridEventArgs args )
        {
            // The target's args are passed on unchanged; the Row, Column and Path values are what
            // the event definition exposes.
            FireEventAsynchronously( TreeGridCellClickedEvent, args );
        }

        protected void OnTreeGridCellDoubleClicked( object sender, TreeGridEventArgs args )
        {
            FireEventAsynchronously( TreeGridCellDoubleClickedEvent, args );
        }

        protected void OnTreeGridCellSelected( object sender, TreeGridEventArgs args )
        {
            FireEventAsynchronously( TreeGridCellSelectedEvent, args );
        }

        /// <summary>
        /// Builds a snapshot of one band. Column 0 is "Index" and holds the grid row index; each
        /// later column holds the cell text of one grid column. The expression-based commands turn
        /// a match back into a grid row through the Index column, so it must stay first. The caller
        /// owns the returned table and should dispose it.
        /// </summary>
        protected virtual DataTable CreateDataTable( ITreeGridTarget gridTarget, string path )
        {
            // The table takes the control's Name.
            DataTable table = new DataTable(Name);
            // The column count is read here and again inside RebuildColumnNameMap. cells is sized
            // from the map, so the two counts must agree or the fill loop runs past the end of
            // cells.
            int columnCount = gridTarget.GetColumnCount( path );
            // A row count of zero gives a table with columns and no rows, so every Select on it
            // finds nothing.
            int rowCount = gridTarget.GetRowCount( path );

            // This must be added before the header columns, because the cells array below puts the
            // row index at position 0 and grid column j at position j + 1.
            table.Columns.Add( "Index", typeof( int ) );

            // Grid column j is written to data column j + 1, while data columns are added in the
            // map's key order. Headers and values line up only while ColumnNameMap enumerates its
            // keys in grid column order.
            RebuildColumnNameMap( path );
            //Build the column collection
            foreach( string header in ColumnNameMap.Keys )
            {
                table.Columns.Add( header, typeof( string ) );
            }

            //Construct the table
            for( int i = 0; i < rowCount; i++ )
            {
                object[] cells = new object[ table.Columns.Count ];
                // The row index is boxed as int, which matches the typeof(int) Index column.
                // Callers unbox it with (int)ItemArray[0], and any other type there would fail
                // that cast.
                cells[ 0 ] = i;

                for( int j = 0; j < columnCount; j++ )
                {
                    // Values are stored as strings returned by the target, so expressions compare
                    // text. For example, Qty = '5' compares as text, and a numeric comparison
                    // needs an explicit Convert.
                    cells[ j + 1 ] = gridTarget.GetCellValue( i, j, path );
                }

                table.Rows.Add( cells );
            }

            //Return the result
            return table;
        }

		/// <summary>
		/// This builds the column header maps.
		/// </summary>
		protected virtual void RebuildColumnNameMap( string path )
		{
			var target = VerifyTreeGridTarget();

			ColumnNameMap.Clear();

			for ( int i = 0, count = target.GetColumnCount( path ); i < count; i++ )
			{
				string header = target.GetColumnHeader( i, path );

				// A header seen for the first time keeps its own text as the key. Later columns
				// with the same text get an alias, so no column index is dropped.
				if ( !ColumnNameMap.ContainsKey( header ) )
					ColumnNameMap[ header ] = i;
				else
				{
					//Duplicate names can occur with headings like '', so we'll alias them and move along

					string aliasName;

					// The suffix starts at 1 for each duplicate and grows until the alias is
					// unused. For example, three "Qty" columns in path "Orders" become "Qty",
					// "Orders_Qty_1" and "Orders_Qty_2", because the first two aliases are already
					// taken by the time the third column is seen.
					int suffix = 1;

					do
					{
						aliasName = string.Format( "{0}_{1}_{2}", path, header, suffix++ );
					} while ( ColumnNameMap.ContainsKey( aliasName ) );

					// Aliasing is only traced; the rebuild carries on and raises nothing.
					Diagnostics.Diagnostic.TraceInfo( Diagnostics.TraceCategory.WINDOWS, Adapter, this,
					                                  string.Format( "TreeGrid.RebuildColumnNameMap: Column {0} with name {1} in path {2} is a duplicate of at least one other column.  Aliasing to {3}", i, header, path,
					                                  aliasName ) );

					ColumnNameMap[ aliasName ] = i;
				}
            }
        }

        #region Events

        /// <summary>
        /// Raised when a cell is clicked with the mouse.
        /// </summary>
        [EventName("TreeGridCellClicked")]
        protected static readonly object TreeGridCellClickedEvent = new object();

        /// <summary>
        /// Raised when a cell is clicked with the mouse.
        /// </summary>
        [ExpeditorPropertyDefinition("TreeGridCellClick", ValueSource.EventArgs, "Row,Column,Path", ValueSetTechnique.None, "")]
        [Description("Fires when a cell is clicked with the mouse.")]
        public event TreeGridTargetEventHandler TreeGridCellClicked
        {
            // The lambda attaches this control's relay handler to the target event. The same relay
            // is attached by RegisterEvents, and both paths must use the same method so that
            // removal detaches it.
            add { AddEventHandler( TreeGridCellClickedEvent, value, () => { TreeGridTarget.TreeGridCellClicked += OnTreeGridCellClicked; } ); }
            remove { RemoveEventHandler( TreeGridCellClickedEvent, value, () => { TreeGridTarget.TreeGridCellClicked -= OnTreeGridCellClicked; } ); }
        }

        /// <summary>
        /// Raised when a cell is double-clicked with the mouse.
        /// </summary>
        [EventName("TreeGridCellDoubleClicked")]
        protected static readonly object TreeGridCellDoubleClickedEvent = new object();

        /// <summary>
        /// Raised when a cell is double-clicked with the mouse.
        /// </summary>
        [ExpeditorPropertyDefinition("TreeGridCellDoubleClick", ValueSource.EventArgs, "Row,Column,Path", ValueSetTechnique.None, "")]
        [Description("Fires when a cell is double-clicked with the mouse.")]
        public event TreeGridTargetEventHandler TreeGridCellDoubleClicked
        {
            add { AddEventHandler( TreeGridCellDoubleClickedEvent, value, () => { TreeGridTarget.TreeGridCellDoubleClicked += OnTreeGridCellDoubleClicked; } ); }
            remove { RemoveEventHandler( TreeGridCellDoubleClickedEvent, value, () => { TreeGridTarget.TreeGridCellDoubleClicked -= OnTreeGridCellDoubleClicked; } ); }
        }

        /// <summary>
        /// Raised when a cell is selected with the mouse or keyboard.
        /// </summary>
        [EventName("TreeGridCellSelected")]
        protected static readonly object TreeGridCellSelectedEvent = new object();

        /// <summary>
        /// Raised when a cell is selected with the mouse or keyboard.
        /// </summary>
        [ExpeditorPropertyDefinition("TreeGridCellSelect", ValueSource.EventArgs, "Row,Column,Path", ValueSetTechnique.None, "")]
        [Description("Fires when a cell is selected with the mouse or keyboard.")]
        public event TreeGridTargetEventHandler TreeGridCellSelected
        {
            add { AddEventHandler( TreeGridCellSelectedEvent, value, () => { TreeGridTarget.TreeGridCellSelected += OnTreeGridCellSelected; } ); }
            remove { RemoveEventHandler( TreeGridCellSelectedEvent, value, () => { TreeGridTarget.TreeGridCellSelected -= OnTreeGridCellSelected; } ); }
        }
        #endregion

        #region Utility Properties

        private ITreeGridTarget TreeGridTarget
        {
            // This reads ControlTarget directly rather than going through VerifyTarget, and yields
            // null when the target does not implement ITreeGridTarget.
            get { return ControlTarget as ITreeGridTarget; }
        }
        #endregion
    }
}
