/*
 * Wraps the SqlClient connection and command as a query control. BaseQuery reaches them through
 * the abstract DbConnection, DbCommand and DataParams members. The command is bound to the
 * connection at construction, and both are disposed with the control. The connection string is
 * stored without any Provider entry but reported with an OleDb provider prefix. Parameters are
 * named with '@'.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Utils;
using System.Data.SqlClient;

namespace RaltaRix.Controls.Data
{
  /// <summary>
  /// A SQL Server <see cref="RaltaRix.Controls.Data.BaseQuery"/> control wrapping the Microsoft .NET provider 'System.Data.SqlClient.SqlCommand'
  /// </summary>
  [KnownDynamicMemberNames("Execute")]
  public class SqlQuery : BaseQuery
  {
    public SqlQuery()
    {
      // Binds the command once, so executions and adapters built from it share this control's
      // connection.
      this.mDbCommand.Connection = this.mDbConnection;
    }

    #region Implementation

    private const string PARAMETER_MARKER = "@";
    // Values for ConnectionString
    private SqlConnection mDbConnection = new SqlConnection();
    private SqlCommand mDbCommand = new SqlCommand();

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
          // base.Dispose runs only after these are released.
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
    /// Overriden. <see cref="P:RaltaRix.Controls.Data.BaseQuery.ConnectionString"/>
    /// </summary>
		public override string ConnectionString
    {
      get
      {
        // For example, assigning "Provider=SQLOLEDB.1;Data Source=s" stores "Data Source=s", and
        // this getter returns "Provider=SQLOLEDB.1;Data Source=s" again. An empty stored value
        // returns just "Provider=SQLOLEDB.1;".
        return "Provider=SQLOLEDB.1;" + base.ConnectionString;
      }
      set
      {
        // The SqlClient driver does not accept the Provider keyword, so every Provider entry
        // is removed before the value is stored; the getter puts the OleDb provider back in front.
        string newValues = string.Empty;
        // The filtering matches OracleQuery's: a token is dropped only if it starts with exactly
        // "Provider", and leading empty tokens disappear while later ones are kept.
        string[] oledbStrings = value.Split(";".ToCharArray());
        foreach (string item in oledbStrings)
        {
          if (!item.StartsWith("Provider"))
          {
            if (newValues != string.Empty)
            newValues += ";";
            newValues += item;
          }
        }
        base.ConnectionString = newValues;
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
    public SqlParameterCollection Parameters
    {
      get
      {
        // The same live collection that DataParams returns, typed as SqlParameterCollection for
        // the designer's parameter editor.
        return this.mDbCommand.Parameters;
      }
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.ExtractCommandTextParamNames(bool)"/>
    /// </summary>
    /// <param name="includeParamSymbol">True if you want to include the parameter marker (i.e. '@') with the parameter name.</param>
    /// <returns>A collection of unique parameter names or an empty collection if <see cref="P:RaltaRix.Controls.Data.BaseQuery.CommandText"/>.Length == 0.</returns>
    protected override ICollection<string> ExtractCommandTextParamNames(bool includeParamSymbol)
    {
      // Named markers are parsed for every CommandType, and includeParamSymbol decides whether '@'
      // stays on each returned name.
      return ParsingHelper.ExtractParamNames(this.CommandText, includeParamSymbol, PARAMETER_MARKER); // SDIS-45081
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.CreateDataAdapter"/>
    /// </summary>
    /// <returns>A <see cref="System.Data.SqlClient.SqlDataAdapter"/> instance with the instance's current <see cref="P:RaltaRix.Controls.Data.SqlQuery.Parameters"/>.</returns>
    protected override DbDataAdapter CreateDataAdapter()
    {
      // The adapter takes this command as its select command, sharing connection, text and
      // parameters with this control.
      return new SqlDataAdapter(this.mDbCommand);
    }

     /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.SyncParams"/>
    /// </summary>
    protected override void SyncParams()
    {
      // Named-parameter controls use the update variant of parameter synchronisation; the
      // positional ODBC and OleDb controls use the reset variant.
      this.SyncAndUpdateParams();
    }

    #endregion
  }

}
