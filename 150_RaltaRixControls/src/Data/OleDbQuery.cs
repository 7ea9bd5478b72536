/*
 * Wraps an OleDb connection and command as a query control. BaseQuery reaches them only through
 * the abstract DbConnection, DbCommand and DataParams members. The command is bound to the
 * connection at construction, and both are disposed with the control. Unlike the ODBC control, the
 * connection string is stored exactly as given. Text commands are parsed for positional '?'
 * markers.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Torrovio.RaltaRix;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix;

namespace RaltaRix.Controls.Data
{
  /// <summary>
  /// An OleDb <see cref="RaltaRix.Controls.Data.BaseQuery"/> control wrapping the Microsoft .NET provider 'System.Data.OleDb.OleDbCommand'
  /// </summary>
  [ToolboxBitmap(typeof(OleDbCommand))]
  [KnownDynamicMemberNames("Execute")]
  public class OleDbQuery : RaltaRix.Controls.Data.BaseQuery
  {
		#region Constructors

    public OleDbQuery()
    {
      // Binding once here means every execution and every adapter built from the command share
      // this control's connection.
      this.mDbCommand.Connection = this.mDbConnection;
    }

		#endregion

    #region Implementation

    /// <summary>
    /// OleDb text parameters are positional, so this marker carries no name and parameters are
    /// matched by their order in CommandText.
    /// </summary>
    private const string PARAMETER_MARKER = "?";
    // Values for ConnectionString
    private OleDbConnection mDbConnection = new OleDbConnection();
    private OleDbCommand mDbCommand = new OleDbCommand();

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.Dispose(bool)"/>
    /// </summary>
    /// <param name="disposing">True if dispose has been called or False if Dispose should no longer be called (dtor called)</param>
    protected override void Dispose(bool disposing)
    {
      // If disposing equals true, dispose all managed
      // and unmanaged resources.
      if (disposing)
      {
        // Dispose managed resources.
        if (this.mDbConnection != null)
        {
          // Each object is disposed and then nulled, so a repeated Dispose(true) skips it;
          // base.Dispose runs only after this control's resources are released.
          this.mDbConnection.Dispose();
          this.mDbConnection = null;
        }
        if (this.mDbCommand != null)
        {
          this.mDbCommand.Dispose();
          this.mDbCommand = null;
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Strongly typed access to the Parameters exposed in the underlying Data Provider.
    /// </summary>
    /// <remarks>
    /// In the Visual studio DataAdapter wizard this property appears as OLEDBParameters
    /// in the SelectCommand Collection (the insert, update and delete commands do not
    /// provide the same collection and do not test the difference).  RaltaRix therefore
    /// cannot integrate a complete replacement for this property in these DataAdapter
    /// commands.
    /// </remarks>
  [
    Category("Data"),
    Description("The parameters of the SQL statement or stored procedure. The default is an empty collection."),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
    Editor("RaltaRix.Controls.Design.Data.DBParametersEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))
    ]
    public OleDbParameterCollection Parameters
    {
      get
      {
        // The same live collection that DataParams returns, typed as OleDbParameterCollection for
        // the designer's parameter editor.
        return this.mDbCommand.Parameters;
      }
    }

    /// <summary>
    /// Provides abstracted access to the Connection property.
    /// <see cref="P:RaltaRix.Controls.Data.BaseData.Connection"/>
    /// </summary>
    protected override IDbConnection DbConnection
    {
			get 
      { 
        return this.mDbConnection; 
      }
    }

    /// <summary>
    /// Overriden. <see cref="P:RaltaRix.Controls.Data.BaseQuery.DataParams"/>
    /// </summary>
    protected override IDataParameterCollection DataParams
    {
			get 
      { 
        return this.mDbCommand.Parameters; 
      }
    }

    /// <summary>
    /// Provides abstracted access to the DbCommand property.
    /// <see cref="P:RaltaRix.Controls.Data.BaseData.DbCommand"/>
    /// </summary>
    protected override IDbCommand DbCommand
    {
			get 
      { 
        return this.mDbCommand; 
      }
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.ExtractCommandTextParamNames(bool)"/>
    /// </summary>
    /// <param name="includeParameterSymbol">True if you want to include the parameter marker (i.e. '@') with the parameter name.</param>
    /// <returns>A collection of unique parameter names or an empty collection if <see cref="P:RaltaRix.Controls.Data.BaseQuery.CommandText"/>.Length == 0.</returns>
    protected override ICollection<string> ExtractCommandTextParamNames(bool includeParameterSymbol)
    {
      // In the OleDb text query model, if a command text uses parameters then they are positional (i.e. delimited with the '?' symbol).
      if (this.CommandType != CommandType.Text)
        return base.ExtractCommandTextParamNames(includeParameterSymbol);
      // Only text commands reach this line; other command types use the base implementation. The
      // includeParameterSymbol flag is not passed on, since positional markers have no name to
      // prefix.
      return this.ExtractPositionalParameters(this.CommandText, PARAMETER_MARKER);
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.CreateDataAdapter"/>
    /// </summary>
    /// <returns>An <see cref="System.Data.OleDb.OleDbDataAdapter"/> instance with the instance's current <see cref="P:RaltaRix.Controls.Data.OleDbQuery.Parameters"/>.</returns>
    protected override DbDataAdapter CreateDataAdapter()
    {
      // The adapter takes this command as its select command, so it shares connection, text and
      // parameters with this control.
      return new OleDbDataAdapter(this.mDbCommand);
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.SyncParams"/>
    /// </summary>
    protected override void SyncParams()
    {
      // OleDb, like ODBC, uses the reset variant of parameter synchronisation; the named-parameter
      // controls use the update variant.
      this.SyncAndResetParams();
    }

    #endregion

  }
}
