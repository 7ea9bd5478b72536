/*
 * Wraps an ODBC connection and command as a query control. The shared BaseQuery logic reaches them
 * only through the abstract DbConnection, DbCommand and DataParams members. The command is bound
 * to the connection once at construction, and this control disposes both. A connection string
 * assigned in OleDb or SqlClient style is rewritten into ODBC form: keywords are renamed, the
 * provider is mapped to a driver, and keywords the chosen driver is not known to accept are
 * stripped before the result is stored. Text commands are parsed for positional '?' markers rather
 * than named parameters.
 */
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using RaltaRix;
using Torrovio.RaltaRix;
using System.Security.Principal;
using System.Security.Cryptography;
using RaltaRix.Controls.Data;
using RaltaRix.Utils;

namespace RaltaRix.Controls.Data
{
  /// <summary>
  /// The ODBC data control that allows exposure of ODBC databases to an RaltaRix (and Torrovio).
  /// </summary>
  [ToolboxBitmap(typeof(OdbcCommand))]
  [KnownDynamicMemberNames("Execute")]
  public class ODBCQuery : RaltaRix.Controls.Data.BaseQuery
  {
		#region Constructors

    public ODBCQuery()
    {
      // Binds the command to this control's connection once, so every execution and every adapter
      // built from the command uses the same connection without rebinding.
      this.mDbCommand.Connection = this.mDbConnection;
    }

    #endregion

    #region Implementation

    /// <summary>
    /// ODBC text parameters are positional, so this marker carries no name and parameters are
    /// matched by their order in CommandText.
    /// </summary>
    private const string PARAMETER_MARKER = "?";
    // Values for ConnectionString
    private OdbcConnection mDbConnection = new OdbcConnection();
    private OdbcCommand mDbCommand = new OdbcCommand();
    /// <summary>
    /// These keyword names are upper case because CleanConnectionString upper-cases each builder
    /// key before looking it up among the accepted keywords.
    /// </summary>
    private const string DSN = "DSN";
    private const string DRIVER = "DRIVER";
    private const string SQL = "SQL";
    private const string UID = "UID";
    private const string PWD = "PWD";
    private const string PERSIST_SECURITY_INFO = "PERSIST SECURITY INFO";
    private const string ORACLE = "ORACLE";
    private const string DBQ = "DBQ";
    private const string SERVER = "SERVER";
    private const string ACCESS = "ACCESS";
    private const string DATABASE = "DATABASE";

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
          // Each object is disposed and then set to null, so a second Dispose(true) skips it;
          // base.Dispose runs only after this control's own resources are released.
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
    [
    Category("Data"),
    Description("Gets or sets the string used to open a database."),
    Editor("RaltaRix.Controls.Design.Data.ConnectionStringEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))
    ]
		public override string ConnectionString
    {
      get
      {
        return base.ConnectionString;
      }
      set
      {
        // Many of the ODBC rules are similar to those applying to the Sql and OleDb providers
        base.ConnectionString = this.CleanConnectionString(value);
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
        // Returns the command's own collection, so parameters added through DataParams or
        // Parameters are the same objects the command executes with.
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
    public OdbcParameterCollection Parameters
    {
      get
      {
        // The same live collection that DataParams returns, typed as OdbcParameterCollection so
        // the designer editor works on OdbcParameter objects.
        return this.mDbCommand.Parameters;
      }
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.ExtractCommandTextParamNames(bool)"/>
    /// </summary>
    /// <param name="includeParameterSymbol">True if you want to include the parameter marker (i.e. '@') with the parameter name.</param>
    /// <returns>A collection of unique parameter names or an empty collection if <see cref="P:RaltaRix.Controls.Data.BaseQuery.CommandText"/>.Length == 0.</returns>
    protected override ICollection<string> ExtractCommandTextParamNames(bool includeParameterSymbol)
    {
      // In ODBC, if a command text uses parameters then they are positional (i.e. delimited with the '?' symbol).
      if (this.CommandType != CommandType.Text)
        return base.ExtractCommandTextParamNames(includeParameterSymbol);
      // Only text commands reach this line. The includeParameterSymbol flag is not passed on,
      // because positional markers have no name to prefix.
      return this.ExtractPositionalParameters(this.CommandText, PARAMETER_MARKER);
    }

    /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.CreateDataAdapter"/>
    /// </summary>
    /// <returns>An <see cref="System.Data.Odbc.OdbcDataAdapter"/> instance with the instance's current <see cref="P:RaltaRix.Controls.Data.ODBCQuery.Parameters"/>.</returns>
    protected override DbDataAdapter CreateDataAdapter()
    {
      // The adapter takes this command as its select command, so it shares the command's
      // connection, text and parameters rather than copies of them.
      return new OdbcDataAdapter(this.mDbCommand);
    }

     /// <summary>
    /// Overriden. <see cref="M:RaltaRix.Controls.Data.BaseQuery.SyncParams"/>
    /// </summary>
    protected override void SyncParams()
    {
      // ODBC uses the reset variant of parameter synchronisation, as OleDb does, while the
      // named-parameter SqlClient and Oracle controls use the update variant.
      this.SyncAndResetParams();
    }

    /// <summary>
    /// Converts the given connection string to be compliant with ODBC connection strings.
    /// </summary>
    /// <param name="connectionString">The connection string to convert</param>
    /// <returns>The converted connection string</returns>
    private string CleanConnectionString(string connectionString)
    {
      // Replace is case-sensitive and acts on every occurrence, so only these exact spellings are
      // renamed; for example "User ID=u;Initial Catalog=db" becomes "UID=u;Database=db".
      connectionString = connectionString.Replace("User ID=", "UID=");
      connectionString = connectionString.Replace("Password=", "PWD=");
      connectionString = connectionString.Replace("Initial Catalog=", "Database=");
      // The Microsoft Access connection string extended properties section like
      // Extended Properties="MS Access;PWD=CC"
      // will not work in a driver style connection string if it is surrounded by double quotes.  It must be
      // Extended Properties=MS Access;PWD=CC
      // In the RaltaRix Database Connection string builder, the double quotes are added by the co-design host to prevent
      // the property sheet from assuming all the text after the equals causes the extended properties to be expanded in that
      // property sheet (making a mess of the interface).
      //
      // Here we remove the double quotes as it is appropriate.
      int start = connectionString.IndexOf("Extended Properties=\"");
      // The key and its opening quote are removed together, then the first quote at or after the
      // same index, which is the closing one, is removed. For example, A=1;Extended
      // Properties="X;PWD=CC";B=2 becomes A=1;X;PWD=CC;B=2, leaving the inner keywords inline.
      if (start >= 0)
      {
        connectionString = connectionString.Replace("Extended Properties=\"", "");
        start = connectionString.IndexOf("\"", start);
        if (start >= 0)
          connectionString = connectionString.Remove(start, 1);
      }

      // if DSN is absetn, then copy the OleDb driver name into the driver name specific to ODBC
      string oledbProvider = string.Empty;
      // Looks for tokens beginning with "Provider" and keeps the text between the first and second
      // '='. If several match, the last one wins; a matching token with no '=' is ignored.
      foreach (string token in connectionString.Split(";".ToCharArray()))
      {
        if (token.StartsWith("Provider"))
        {
          string[] tokenSplit = token.Split("=".ToCharArray());
          if (tokenSplit.Length >= 2)
            oledbProvider = tokenSplit[1];
        }
      }
      // Every Provider keyword becomes an ODBC driver keyword, so the OleDb provider name is
      // carried over as the driver name.
      connectionString = connectionString.Replace("Provider=", "driver=");
      if (!string.IsNullOrEmpty(oledbProvider))
      {
        // The upper-cased provider name decides how Data Source is renamed. For example,
        // "SQLOLEDB.1" starts with "SQL", so Data Source=srv becomes server=srv. Oracle is tested
        // before Access, and any unrecognised provider maps Data Source to a DSN. When no Provider
        // token was found, Data Source is left untouched.
        string oledb = oledbProvider.ToUpperInvariant();
        // Check for named providers 
        if (oledb.Contains(ORACLE))
          connectionString = connectionString.Replace("Data Source=", "server=");
        else if (oledb.Contains(ACCESS))
          connectionString = connectionString.Replace("Data Source=", "DBQ=");
        else if (oledb.StartsWith(SQL))
          connectionString = connectionString.Replace("Data Source=", "server=");
        else
          connectionString = connectionString.Replace("Data Source=", "dsn=");
      }

      // use the ODBC connection string builder to strip illegal keywords away
      OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(connectionString);
      // Based on the driver, strip out certain keywords
      Hashtable validKeywords = new Hashtable();
      validKeywords.Clear();
      // It is important to copy out illegal keywords or you'll get a runtime exception when setting ConnectionString
      validKeywords.Add(UID, null);
      validKeywords.Add(PWD, null);
      validKeywords.Add(PERSIST_SECURITY_INFO, null);
      bool cleanKeywords = true;

      // A DSN takes precedence: when one is set, only DSN and the credential keywords survive,
      // even if a driver is also given.
      if (!builder.Dsn.Equals(string.Empty))
      {
        validKeywords.Add(DSN, null);
      }
      else if (!builder.Driver.Equals(string.Empty))
      {
        validKeywords.Add(DRIVER, null);
        // The driver name is matched case-insensitively. A driver containing "SQL" keeps SERVER
        // and DATABASE, one containing "ORACLE" keeps SERVER, and one containing "ACCESS" keeps
        // DBQ.
        string upper = builder.Driver.ToUpperInvariant();
        if (upper.Contains(SQL))
        {
          validKeywords.Add(SERVER, null);
          validKeywords.Add(DATABASE, null);
        }
        else if (upper.Contains(ORACLE))
        {
          validKeywords.Add(SERVER, null);
        }
        else if (upper.Contains(ACCESS))
        {
          validKeywords.Add(DBQ, null);
        }
        else
        {
          // For an unrecognised driver nothing is stripped, so every keyword passes through to the
          // stored string.
          cleanKeywords = false;
        }
      }

      // When neither a DSN nor a driver is set, cleaning still runs with only the credential
      // keywords allowed, so every other keyword is dropped.
      if (cleanKeywords)
      {
        foreach (string key in builder.Keys)
        {
          // Keys are upper-cased before the lookup, so "server" and "SERVER" match the same entry.
          string name = key.ToUpperInvariant();
          if (!validKeywords.ContainsKey(name))
            builder.Remove(key);
        }
      }
      // re-extract the one built by the builder
      return builder.ConnectionString;
    }

    #endregion

  }

}
