/*
 * Wraps the managed Oracle provider's connection and command as a query control. BaseQuery reaches
 * them through the abstract DbConnection, DbCommand and DataParams members. Construction first
 * makes sure the OracleParameter descriptor override is registered, then binds the command to the
 * connection. Every Provider entry is removed from a connection string on assignment, and
 * parameters are named with a ':' prefix. An optional directory property points the process-wide
 * TNS_ADMIN variable at the folder holding tnsnames.ora.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using System.Drawing;
using System.Diagnostics;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using Oracle.ManagedDataAccess.Client;

namespace RaltaRix.Controls.Data
{
  /// <summary>
  /// An Oracle <see cref="RaltaRix.Controls.Data.BaseQuery"/> control wrapping the managed provider 'Oracle.ManagedDataAccess.Client.OracleCommand'
  /// </summary>
  [ToolboxBitmap(typeof(OracleCommand))]
  [KnownDynamicMemberNames("Execute")]
  public class OracleQuery : BaseQuery
  {
    /// <summary>
    /// Constructs an RaltaRix wrapper for the managed Oracle driver: Oracle.ManagedDataAccess.Client
    /// </summary>
    public OracleQuery()
    {
      // Runs on every construction, but only the first call in the process registers anything. It
      // runs before any parameter is added, so a designer editing this control's parameters
      // already sees the editable Value.
      OracleParameterInitializer.Initialize();
      // Binds the command once, so executions and adapters built from it share this control's
      // connection.
      this.mDbCommand.Connection = this.mDbConnection;
    }

    #region Implementation

    /// <summary>
    /// Oracle parameters are named and the marker precedes the name, as in ":id".
    /// </summary>
    private const string PARAMETER_MARKER = ":";
    /// <summary>
    /// Holds the directory after blank input has become null and GetSecureFileName has run; null
    /// when unset.
    /// </summary>
    private string mOracleConfigDirectory;

    // Values for ConnectionString
    private OracleConnection mDbConnection = new OracleConnection();
    private OracleCommand mDbCommand = new OracleCommand();

    /// <summary>
    /// The variable is set for the whole process, so all OracleQuery instances share it and the
    /// last directory assigned wins.
    /// </summary>
    private const string TNS_ADMIN_ENVIRONMENT_VARIABLE = "TNS_ADMIN";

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
          // base.Dispose runs last.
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
    public OracleParameterCollection Parameters
    {
      get
      {
        // The same live collection that DataParams returns, typed for the designer's parameter
        // editor.
        return this.mDbCommand.Parameters;
      }
    }


    /// <summary>
    /// Overriden. <see cref="P:RaltaRix.Controls.Data.BaseQuery.ConnectionString"/>
    /// </summary>
		public override string ConnectionString
    {
      get
      {
        return base.ConnectionString;
      }
      set
      {
        // The managed Oracle driver does not accept the Provider keyword that an OleDb style
        // connection string carries, so every Provider entry is removed before the value is stored.
        string newValues = string.Empty;
        // For example, "Provider=X;Data Source=db;User Id=u" is stored as "Data Source=db;User
        // Id=u". A token counts as a Provider entry only if it starts with exactly "Provider",
        // with no leading space. Leading empty tokens are dropped while later ones stay, so
        // ";A=1;;B=2" becomes "A=1;;B=2".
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
    /// Each assignment also updates the process environment, so this property affects every Oracle
    /// connection in the process, not only this control.
    /// </summary>
    [
    Category("Data"),
    Description("Absolute path to the directory containing the tnsnames.ora configuration file."),
    Editor("RaltaRix.Adapters.Design.Editors.DirectoryEditor, RaltaRix.Adapters.Design", typeof(System.Drawing.Design.UITypeEditor)),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
    ]
    public string TnsFileDirectory
    {
      get { return this.mOracleConfigDirectory; }
      set {
            // Blank or whitespace-only input becomes null, so clearing the property stores null.
            if (String.IsNullOrWhiteSpace(value))
            {
              value = null;
            }
            this.mOracleConfigDirectory = SecurityUtils.GetSecureFileName(value, false);
            // Called on every assignment, including null. A missing directory only logs, so
            // clearing the property leaves any earlier TNS_ADMIN value in place.
            ConfigureTnsAdminEnvironment();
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
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.ExtractCommandTextParamNames(bool)"/>
    /// </summary>
    /// <param name="includeParameterSymbol">True if you want to include the parameter marker (i.e. ':') with the parameter name.</param>
    /// <returns>A collection of unique parameter names or an empty collection if <see cref="P:RaltaRix.Controls.Data.BaseQuery.CommandText"/>.Length == 0.</returns>
    protected override ICollection<string> ExtractCommandTextParamNames(bool includeParameterSymbol)
    {
      // Unlike the ODBC and OleDb controls, named markers are parsed for every CommandType, and
      // includeParameterSymbol decides whether ':' stays on each returned name.
      return ParsingHelper.ExtractParamNames(this.CommandText, includeParameterSymbol, PARAMETER_MARKER); // SDIS-45080
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.CreateDataAdapter"/>
    /// </summary>
    /// <returns>An <see cref="Oracle.ManagedDataAccess.Client.OracleDataAdapter"/> instance with the instance's current <see cref="P:RaltaRix.Controls.Data.OracleQuery.Parameters"/>.</returns>
    protected override DbDataAdapter CreateDataAdapter()
    {
      // The adapter takes this command as its select command, sharing connection, text and
      // parameters with this control.
      return new OracleDataAdapter(this.mDbCommand);
    }

     /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.SyncParams"/>
    /// </summary>
    protected override void SyncParams()
    {
      // Uses the update variant of parameter synchronisation, as SqlQuery does, rather than the
      // reset variant of the positional controls.
      this.SyncAndUpdateParams();
    }

    private void ConfigureTnsAdminEnvironment()
    {
      string functionId = "OracleQuery.ConfigureTnsAdminEnvironment";
      // Directory.Exists returns false for null, so an unset property also takes this branch.
      if (!Directory.Exists(this.mOracleConfigDirectory))
      {
        Diagnostic.TraceWarning(TraceCategory.RUNTIME, $"{functionId}: Specified directory '{this.mOracleConfigDirectory}' does not exist.");
        Diagnostic.TraceWarning(TraceCategory.RUNTIME, $"Will not set the TNS_ADMIN environment variable.");
        return; // If the directory is missing, the driver will not try to load a TNS configuration file
      }

      try
      {
        // The Process target changes only this process's environment block, not user or machine
        // settings.
        Environment.SetEnvironmentVariable(TNS_ADMIN_ENVIRONMENT_VARIABLE, this.mOracleConfigDirectory, EnvironmentVariableTarget.Process);
        Diagnostic.TraceInfo(TraceCategory.RUNTIME, $"{functionId}:{TNS_ADMIN_ENVIRONMENT_VARIABLE} environment variable set to '{this.mOracleConfigDirectory}'.");
      }
      catch (Exception ex)
      {
        // The failure is logged and published but not rethrown, so the TnsFileDirectory setter
        // still completes with the directory stored.
        Diagnostic.TraceError(TraceCategory.RUNTIME, $"{functionId}: Exception setting environment variable '{TNS_ADMIN_ENVIRONMENT_VARIABLE}' with value:{this.mOracleConfigDirectory}");
        Diagnostic.TraceError(TraceCategory.RUNTIME, $"{functionId}: Data Source Alias name might not function correctly with the provided ConnectionString.");
        Diagnostic.PublishException(ex);
      }
    }
    #endregion
  }
}
