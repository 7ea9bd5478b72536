using System;
using System.Data;
using System.Collections;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Services;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls.Data;

/// <summary>
/// Represents an encapsulated database query that internally houses data in a 
/// disconnected fashion to support binding
/// </summary>
[ToolboxBitmap(typeof(SqlCommand))]
[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
[Designer("RaltaRix.Controls.Design.Data.QueryDesigner, RaltaRix.Controls.Design")]
public abstract class BaseQuery : Component, ITableProvider, IDynamicMemberProvider, IDynamicMethodHandler, IPostInitialization
{
    #region Datamembers
    private const string NO_METADATA_ERROR = "No query metadata is available.  You may need to test the query to generate the metadata.";
    private const string NO_COLUMNS_ERROR = "There must be at least one column in a query that returns scalar data.";
    private const string ERROR_CAPTION = "Data Component Error";
    /// <summary>
    /// Only Tables[0] of this DataSet is ever read or filled. It holds both the schema persisted
    /// through TableSchema and the rows returned by GetTable.
    /// </summary>
    private DataSet mDataSet;
    /// <summary>
    /// DynamicMethodInfo collection.
    /// </summary>
    protected DynamicMemberCollection mDynamicMembers;
    /// <summary>
    /// Because the ReturnType setter returns early on an equal value, assigning ReturnsRows to a
    /// new instance never rebuilds Execute.
    /// </summary>
    private ReturnTypes mReturnType = ReturnTypes.ReturnsRows;
    /// <summary>
    ///Indicates whether the control is fully initialized.
    /// </summary>
    /// <value>
    ///Indicates whether the control is fully initialized.
    /// </value>
    protected bool mInitialized = false;
    #endregion

    #region Events
    /// <summary>
    /// Occurs when the CommandText property changes.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event EventHandler CommandTextChanged;
    #endregion //Events

    #region Constructor(s)/Destructor

    /// <summary>
    /// Initializes a new instance of BaseQuery.
    /// </summary>
    public BaseQuery()
    {
        // The DataSet name is written into the XML that TableSchema produces, so renaming it
        // changes the persisted schema text.
        mDataSet = new DataSet("QueryDataSet");
        mDynamicMembers = new DynamicMemberCollection(this);
    }
    #endregion  //Constructor(s)/Destructor

    #region Methods

    /// <summary>Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component" /> and optionally releases the managed resources.</summary>
    /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // After disposal mDataSet is null, so any later call that touches it throws
        // NullReferenceException.
        if  ( disposing && ( mDataSet != null ) )
        {
            mDataSet.Dispose();
            mDataSet = null;
        }
            
        base.Dispose(disposing);
    }

    /// <summary>
    /// Method called to notify parameter collection invalidation.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public void OnParametersChanged()
    {
        // This can throw ApplicationException when the return type is scalar and no schema has
        // been loaded yet.
        BuildExecuteMethod(this.mReturnType);
    }

    #endregion //Methods

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the class supports dynamic access it's internal members.
    /// </summary>
    /// <value>
    /// <b>true</b> if the class should support dynamic access to it's internal members; 
    /// otherwise, <b>false</b>.
    /// </value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public DynamicMemberCollection DynamicMembers
    {
        get
        {
            return mDynamicMembers;
        }
    }

    /// <summary>
    /// Indicates if the query will return rows of data, a scalar value or no data at all.
    /// </summary>
    [Category("Data")]
    [Description("Indicates if the query will return rows of data, a scalar value or no data at all.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public ReturnTypes ReturnType
    {
        set
        {
            // The value is checked by building Execute with it before mReturnType is committed. In
            // design mode, a failed build reports the error and keeps the old return type. Outside
            // design mode the value is stored without any check.
            bool success = true;
            if ( mReturnType == value )
                return;
            if ( DesignMode )
            {
                try
                {
                    BuildExecuteMethod(value);
                }
                catch ( Exception ex )
                {
                    success = false;
                    RaiseException(ex);
                }
            }
            if ( success )
                mReturnType = value;
        }
        get
        {
            return mReturnType;
        }
    }

    /// <summary>
    /// Gets or sets the string used to open a database.
    /// </summary>
    [Category("Data")]
    [Description("Gets or sets the string used to open a database.")]
    [Editor("RaltaRix.Controls.Design.Data.ConnectionStringEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
    public virtual string ConnectionString
    {
        set
        {
            DbConnection.ConnectionString = value;
        }
        get
        {
            return DbConnection.ConnectionString;
        }
    }

    /// <summary>
    /// Indicates or specifies how the CommandText property is interpreted.
    /// </summary>
    [Category("Data")]
    [Description("Indicates or specifies how the CommandText property is interpreted.")]
    public CommandType CommandType
    {
        set
        {
            // The old type is kept so it can be restored when the provider rejects the new value.
            // After a restore the comparison below finds no change and shows no message.
            var oldCommandType = DbCommand.CommandType;
            try
            {
                DbCommand.CommandType = value;
            }
            catch ( Exception ex )
            {
                RaiseException(ex);
                // caused a problem.  back it out
                DbCommand.CommandType = oldCommandType;
            }
            // Before OnInitializationComplete, properties are still being loaded, so this prompt
            // appears only for edits made after load in a sited component.
            if ( oldCommandType != this.CommandType && mInitialized && null != Site )
            {
                // notify user they should test the query
                IExtendedUIService uiService = (IExtendedUIService)Site.GetService(typeof(IExtendedUIService));
                if ( uiService != null )
                {
                    uiService.ShowMessage("Be sure to run 'Test Query' before deployment.", "Attention", MessageBoxButtons.OK);
                }
            }
        }
        get
        {
            return DbCommand.CommandType;
        }
    }

    /// <summary>
    /// Gets or sets the text command to run against the data source.
    /// </summary>
    [Category("Data")]
    [Description("Gets or sets the text command to run against the data source.")]
    [Editor("RaltaRix.Controls.Design.Data.CommandTextEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
    public string CommandText
    {
        set
        {
            // An unchanged value causes no parameter sync, no prompt and no CommandTextChanged
            // event.
            if ( DbCommand.CommandText == value )
                return;
            DbCommand.CommandText = value;
            //sync or create parameters for the command based on the command text type
            if ( mInitialized && null != Site && Site.DesignMode )
            {
                // Command types other than Text and StoredProcedure sync no parameters but still
                // show the prompt.
                switch ( this.DbCommand.CommandType )
                {
                    case CommandType.Text:
                        SyncParams();
                        break;
                    case CommandType.StoredProcedure:
                        SyncParamsStoredProcedure();
                        break;
                }
                //notify user they should test the query
                IExtendedUIService uiService = (IExtendedUIService)Site.GetService(typeof(IExtendedUIService));
                if ( uiService == null )
                    return;
                string msg = "Review the parameters property to configure any new or modified parameter types." + System.Environment.NewLine +
                    System.Environment.NewLine + "Also, be sure to run 'Test Query' before deployment.";
                uiService.ShowMessage(msg, "Attention", MessageBoxButtons.OK);
            }
            // The event fires only after the text and any parameter sync are applied, so handlers
            // see the updated parameters.
            if ( CommandTextChanged != null )
                CommandTextChanged(this, EventArgs.Empty);
        }
        get
        {
            return DbCommand.CommandText;
        }
    }

    /// <summary>
    /// Gets or sets the wait time before terminating the attempt to execute a command and generating an error.
    /// </summary>
    [Category("Data")]
    [Description("Gets or sets the wait time before terminating the attempt to execute a command and generating an error.")]
    public int CommandTimeout
    {
        set
        {
            // IDbCommand.CommandTimeout is measured in seconds.
            DbCommand.CommandTimeout = value;
        }
        get
        {
            return DbCommand.CommandTimeout;
        }
    }
    #endregion //Properties

    #region Protected Methods

    /// <summary>
    ///Method called to build the "Execute" DynamicMethodInfo.
    /// </summary>
    /// <param name="returnType">
    ///ReturnTypes to apply to the execute command.
    /// </param>
    protected virtual void BuildExecuteMethod(ReturnTypes returnType)
    {
        // Parameter infos are kept in DbCommand.Parameters order, and InvokeMethod relies on that
        // order to map its argument array back onto the parameters.
        DynamicParameterInfo[] paramInfos = new DynamicParameterInfo[DbCommand.Parameters.Count];
        int index = 0;
        foreach ( IDataParameter param in DbCommand.Parameters )
        {
            Type paramType = DbTypeMapper.ToNetType(param.DbType);
            bool isIn;
            bool isOut;
            if ( param.Direction == ParameterDirection.Input )
            {
                isIn = true;
                isOut = false;
            }
            else if ( param.Direction == ParameterDirection.Output )
            {
                isIn = false;
                isOut = true;
            }
            else if ( param.Direction == ParameterDirection.InputOutput )
            {
                isIn = true;
                isOut = true;
            }
            else if ( param.Direction == ParameterDirection.ReturnValue )
            {
                isIn = false;
                isOut = true;
            }
            else
            {
                isIn = true;
                isOut = false;
            }
            paramInfos[index] = new DynamicParameterInfo(param.ParameterName, paramType, isIn, isOut, index);
            index++;
        }
        Type returnValueType = typeof(void);
        // Before initialization a scalar Execute is typed void. After it, Execute returns the type
        // of the first column of the first table; a first column of Int32 gives an Int32 return.
        if ( returnType == ReturnTypes.ReturnsScalar && mInitialized )
        {
            if ( mDataSet.Tables.Count == 0 )
            {
                throw new ApplicationException(NO_METADATA_ERROR);
            }
            if ( mDataSet.Tables[0].Columns.Count == 0 )
            {
                throw new ApplicationException(NO_COLUMNS_ERROR);
            }
            returnValueType = this.mDataSet.Tables[0].Columns[0].DataType;
        }
        mDynamicMembers.AddDynamicMethod("Execute", paramInfos, returnValueType, true, default);
    }

    #endregion //Protected Methods

    #region Private Methods

    /// <summary>
    /// Sends notification of a non-visual change in a property that would 
    /// not otherwise be detected because no ChangedEventHandler was present.
    /// </summary>
    /// <param name="oldSchema">
    /// Previous schema.
    /// </param>
    private void NotifySchemaChanged(string oldSchema)
    {
        IComponentChangeService compChange =
            (IComponentChangeService)this.Site.GetService(typeof(IComponentChangeService));
        if ( compChange == null )
        {
            throw new ServiceNotAvailableException(typeof(IComponentIndexService));
        }

        // The property is looked up by the name "TableSchema". Renaming that property makes Find
        // return null. Passing the old and new schema lets the designer record a change it could
        // not otherwise detect.
        compChange.OnComponentChanged(this, (MemberDescriptor)TypeDescriptor.GetProperties(this).Find("TableSchema", false), oldSchema, this.TableSchema);
    }

    /// <summary>
    /// Checks if a parameter with the same name already exists in the Parameters collection
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    private bool ParamExistByName(string paramName)
    {
        foreach ( IDataParameter param in DataParams )
        {
            // Equals is an ordinal, case-sensitive match here, so "@Id" and "@id" count as
            // different parameters.
            if ( param.ParameterName.Equals(paramName) )
                return true;
        }
        return false;
    }
    #endregion //Pirvate Methods


    #region Helper Methods
    protected virtual ICollection<string> ExtractCommandTextParamNames(bool includeParamSymbol)
    {
        return ParsingHelper.ExtractParamNames(CommandText, includeParamSymbol, "?");
    }

    /// <remarks>
    /// If an IDataParameter object is available, the parameter name of that object will be processed for the parameter name to use in the array.
    /// In this case, the actual parameter name becomes the name accessable in the CommandText.
    /// </remarks>
    /// <param name="text"></param>
    /// <param name="paramSymbol"></param>
    /// <returns></returns>
    protected virtual string[] ExtractPositionalParameters(string text, string paramSymbol)
    {
        int pos = 0;
        int count = 0;
        List<string> paramNames = new List<string>();
        while ( true )
        {
            // The search resumes one character after each match. With one existing named parameter
            // "@x", the text "a = ? and b = ?" yields ["@x", "parm02"]. At 100 matches the format
            // still works and gives "parm100".
            int length = text.IndexOf(paramSymbol, pos);
            if ( length == -1 )
            {
                break;
            }
            count++;
            string paramName = $"parm{count:00}";
            // Change to support naming the parameters from the IDataParameter if available
            if ( DataParams.Count >= count )
            {
                IDataParameter dataParam = DataParams[count - 1] as IDataParameter;
                if ( null != dataParam && !String.IsNullOrEmpty(dataParam.ParameterName) )
                {
                    paramName = dataParam.ParameterName;
                }
            }
            paramNames.Add(paramName);
            pos = length + 1;
        }
        return paramNames.ToArray();
    }
    #endregion //Helper Methods

    #region Messaging

    /// <summary>
    /// Throws or displays exception.  Determines if it just needs to throw or use IExtendedUIService.
    /// </summary>
    /// <param name="ex">
    /// An Exception object.
    /// </param>
    protected void RaiseException(Exception ex)
    {
        // This requires a Site. When the UI service is available the exception is only displayed,
        // so execution continues after the call.
        IExtendedUIService extendedUIService = (IExtendedUIService)Site.GetService(typeof(IExtendedUIService));
        if ( extendedUIService == null )
        {
            // NOTE: always throw. The IComponent designer has a try/catch around this method that displays 
            // the error in a message box if this occurs in Design Time.
            throw new ServiceNotAvailableException(typeof(IExtendedUIService));
        }

        extendedUIService.ShowException(ex, "Query Exception");
    }

    /// <summary>
    /// Throws or displays message.  Determines if it just needs to throw or use IExtendedUIService.
    /// </summary>
    /// <param name="msg">
    /// The message to display.
    /// </param>
    protected void RaiseMessage(string msg)
    {
        IExtendedUIService extendedUIService = (IExtendedUIService)Site.GetService(typeof(IExtendedUIService));
        if ( extendedUIService == null )
        {
            // NOTE: always throw. The IComponent designer has a try/catch around this method that displays 
            // the error in a message box if this occurs in Design Time.
            throw new ServiceNotAvailableException(typeof(IExtendedUIService));
        }

        extendedUIService.ShowException(msg, "Query Exception");
    }

    #endregion

    #region Public Methods
    /// <summary>
    ///Method called to validate Query.  Called by the designer to validate the 
    /// input parameter collection.
    /// </summary>
    /// <returns>
    ///True if query is valid.
    /// </returns>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool ValidateQuery()
    {
        foreach ( IDataParameter iDP in this.DataParams )
        {
            if ( iDP.Direction == ParameterDirection.Input || iDP.Direction == ParameterDirection.InputOutput )
            {
                // An input value counts as missing when it is null, DBNull or renders as an empty
                // string. Output and return-value parameters are never checked, and an empty
                // collection is always valid.
                if ( iDP.Value == null || iDP.Value == System.DBNull.Value || String.IsNullOrEmpty(iDP.Value.ToString()) )
                    return false;
            }
        }
        return true;
    }

    /// <summary>Executes the query in SQL DataType and populates the associated DataSet.</summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public object ExecuteQuery()
    {
        try
        {
            // Closing first means a connection left open by an earlier call cannot make Open
            // throw. Closing an already closed ADO.NET connection does not fail.
            DbConnection.Close();
            DbConnection.Open();
            // The schema is captured before the run so the designer receives both the before and
            // after values.
            var oldTableSchema = DesignMode ? TableSchema : string.Empty;
            if ( ReturnType == ReturnTypes.ReturnsScalar )
            {
                // The result comes back directly, and the finally block still closes the
                // connection. A scalar query never reaches the schema notification below.
                return DbCommand.ExecuteScalar();
            }
            else if ( ReturnType == ReturnTypes.ReturnsRows )
            {
                // create data adapter and add table schema
                var dataAdapter = this.CreateDataAdapter();
                // Everything else reads table 0, so it must exist before it is filled.
                if ( mDataSet.Tables.Count == 0 )
                {
                    DataTable dt = new DataTable();
                    mDataSet.Tables.Add(dt);
                }
                // Clearing rows first stops repeated runs from piling up rows.
                mDataSet.Tables[0].Rows.Clear();
                if ( DesignMode )
                {
                    try
                    {
                        // In design mode the columns are cleared so the schema is rebuilt from
                        // this result instead of merged with old columns. A Fill error is
                        // displayed, and the schema notification still runs.
                        mDataSet.Tables[0].Columns.Clear();
                        dataAdapter.Fill(mDataSet, 0, 0, mDataSet.Tables[0].TableName);
                    }
                    catch ( Exception ex )
                    {
                        RaiseException(ex);
                    }
                }
                else
                    dataAdapter.Fill(mDataSet.Tables[0]);
            }
            if ( ReturnType == ReturnTypes.ReturnsNoData )
            {
                this.DbCommand.ExecuteNonQuery();
            }
            if ( DesignMode )
                NotifySchemaChanged(oldTableSchema);
        }
        finally
        {
            DbConnection.Close();
        }
        // Both row and no-data queries return null. Rows are read through GetTable.
        return null;
    }

    /// <summary>
    /// Re-generates Params property based on CommandText.  This will clear any 
    /// input data in the DataParams in the current design session.
    /// </summary>
    /// <example>
    /// <code>
    /// 	sqlDataSet1.SyncAndResetParams();
    /// </code>
    /// </example>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public void SyncAndResetParams()
    {
        //already handled by the CommandText property
        if ( this.CommandType != CommandType.Text )
            return;
        //save current params
        List<IDataParameter> iDPs = new List<IDataParameter>();
        //clear the Parameters collection.
        var symbols = ExtractCommandTextParamNames(false);
        // The parameters are copied to a list first, because removing items while enumerating the
        // collection would invalidate the enumerator.
        foreach ( IDataParameter iDP in this.DataParams )
        {
            iDPs.Add(iDP);
        }
        foreach ( IDataParameter iDP in iDPs )
        {
            this.DataParams.Remove(iDP);
        }
        //Add parameters from commandtext expression
        foreach ( String symbol in symbols )
        {
            IDataParameter iDP = DbCommand.CreateParameter();
            iDP.ParameterName = symbol;
            //unknown database types
            try
            {
                // Some providers reject DbType.Object, so String is the fallback type.
                iDP.DbType = DbType.Object;
            }
            catch
            {
                iDP.DbType = DbType.String;
            }
            // Every recreated parameter starts with no value, which discards any test values
            // entered at design time.
            DataParams.Add(iDP);
        }
        BuildExecuteMethod(this.ReturnType);
    }

    /// <summary>Re-sync parameters with design data.</summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public void SyncAndUpdateParams()
    {
        //already handled by the CommandText property
        if ( this.CommandType != CommandType.Text )
            return;
        //create a Dictionary with indexer as key
        Dictionary<int, string> htIndex = new Dictionary<int, string>();
        int pos = 0;
        // pos counts every name in the text, kept or missing, so each key is that name's position
        // in the command text.
        var symbols = ExtractCommandTextParamNames(false);
        //populate a temp list with all that are not in the param expression
        List<IDataParameter> delIDPs = new List<IDataParameter>();
        foreach ( IDataParameter iDP in this.DataParams )
        {
            if ( !symbols.Contains(iDP.ParameterName) )
                delIDPs.Add(iDP);
        }
        //clear them since they are not used in the command text
        foreach ( IDataParameter iDP in delIDPs )
        {
            this.DataParams.Remove(iDP);
        }
        //loop thru parameters (missing only)
        foreach ( var symbol in symbols )
        {
            if ( !ParamExistByName(symbol) )
            {
                //add the indexer with the parameter as value
                htIndex[pos] = symbol;
            }
            pos++;
        }
        //now iterate the Dictionary keys
        foreach ( int idx in htIndex.Keys )
        {
            //create an IDataParameter without adding it to the collection.
            IDataParameter iDP = DbCommand.CreateParameter();
            iDP.ParameterName = htIndex[idx];
            try
            {
                iDP.DbType = DbType.Object;
            }
            catch
            {
                iDP.DbType = DbType.String;
            }
            DataParams.Insert(idx, iDP);
        }
        BuildExecuteMethod(this.ReturnType);
    }

    /// <summary>
    /// Updates params for stored procedures.
    /// </summary>
    /// <example>
    /// <code>
    /// 	sqlDataSet1.SyncParamsStoredProcedure();
    /// </code>
    /// </example>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public void SyncParamsStoredProcedure()
    {
        // already handled by the CommandText property
        if ( this.CommandType != CommandType.StoredProcedure )
            return;
        // extract the parameters from the SQL and clean the stored proc name to remove parameter references
        var symbols = ExtractCommandTextParamNames(true);
        var cmdTxt = CommandText;
        // The procedure name ends at the first space, tab, quote, comma or semicolon. "GetOrders
        // @id, @date" becomes "GetOrders". Text that starts with a separator is left unchanged.
        int idx = cmdTxt.IndexOfAny(" \t',;".ToCharArray(), 0);
        if ( idx > 0 )
        {
            // found parms, update the SP name
            string tmp = cmdTxt.Substring(0, idx);
            // This writes to DbCommand directly, not through the CommandText property. Going
            // through the property would call this method again and raise CommandTextChanged.
            DbCommand.CommandText = tmp;
        }
        // remove any existing parameters if we found any in the SQL
        if ( symbols.Count > 0 )
        {
            //save current params
            List<IDataParameter> iDPs = new List<IDataParameter>();
            //clear the Parameters collection.
            foreach ( IDataParameter iDP in this.DataParams )
            {
                iDPs.Add(iDP);
            }
            foreach ( IDataParameter iDP in iDPs )
            {
                this.DataParams.Remove(iDP);
            }

            //Add parameters from commandtext expression
            foreach ( String symbol in symbols )
            {
                IDataParameter iDP = this.DbCommand.CreateParameter();
                iDP.ParameterName = symbol;
                //unknown database types
                try
                {
                    iDP.DbType = DbType.Object;
                }
                catch
                {
                    iDP.DbType = DbType.String;
                }
                this.DataParams.Add(iDP);
            }
        }
        this.BuildExecuteMethod(this.ReturnType);

        //now execute the stored proc only once it has been updated
        if ( this.Site.DesignMode )
        {
            if ( this.ValidateQuery() )
            {
                this.ExecuteQuery();
            }
        }
        else
        {
            this.ExecuteQuery();
        }
    }

    /// <summary>
    /// Translates and routes method invokation requests to this class' internal implementation.
    /// </summary>
    /// <param name="methodName">
    ///Name of the method to execute.
    /// </param>
    /// <param name="parameters">
    ///Array of parameters for the given method.
    /// </param>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public object InvokeMethod(string methodName, object[] parameters, string source)
    {
        int index = 0;
        //populate the databinder parameters from the array.
        foreach ( IDataParameter param in DbCommand.Parameters )
        {
            // The argument array must have at least one entry per command parameter, in the order
            // BuildExecuteMethod produced. A shorter array throws IndexOutOfRangeException.
            object val = parameters[index];
            if ( val == null )
            {
                // A null argument is sent as database NULL.
                val = System.DBNull.Value;
            }
            param.Value = val;
            index++;
        }
        //execute the query.
        var rslt = this.ExecuteQuery();
        //check each parameter for updated output value
        index = 0;
        foreach ( IDataParameter param in DbCommand.Parameters )
        {
            if ( param.Direction != ParameterDirection.Input )
            {
                // Output values are written back into the caller's array. A DBNull result leaves
                // the caller's original argument unchanged.
                if ( param.Value != System.DBNull.Value )
                {
                    parameters[index] = param.Value;
                }
            }
            index++;
        }
        //return the initial return value.
        return rslt;
    }

    /// <summary>
    /// Gets or sets the schema for this query, as held by the internal DataSet.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [ExtendedMetadata(true)]
    public string TableSchema
    {
        set
        {
            // Clearing the tables first makes the new schema replace the old one instead of
            // merging with it. A null value makes StringReader throw ArgumentNullException.
            mDataSet.Tables.Clear();
            StringReader sr = new StringReader(value);
            mDataSet.ReadXmlSchema(sr);
        }
        get
        {
            return mDataSet.GetXmlSchema();
        }
    }


    /// <summary>Gets the DataTable provided by the Query.</summary>
    [Description("Gets the DataTable provided by the Query.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DataTable GetTable()
    {
        // This returns null until a schema has been loaded or a row query has run.
        if ( mDataSet.Tables.Count == 0 )
            return null;
        return mDataSet.Tables[0];
    }

    /// <summary>
    /// Fetches more rows.  By default, returns false (and does nothing).
    /// Should be overridden by derived classes in order to support 
    /// batched loads.
    /// </summary>
    /// <returns>
    /// True if more rows were loaded.
    /// </returns>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual bool GetMoreRows()
    {
        return false;
    }
    #endregion

    #region "ReturnTypes" Enum

    /// <summary>
    /// Represents the type of query result expected from this query.
    /// </summary>
    public enum ReturnTypes
    {
        /// <summary>
        /// Default for typical query.
        /// </summary>
        ReturnsRows,
        /// <summary>
        /// Scalar return value query.
        /// </summary>
        ReturnsScalar,
        /// <summary>
        /// No return query.
        /// </summary>
        ReturnsNoData
    }

    #endregion

    #region Interface Implementations

    /// <summary>
    /// Returns the typed <see cref="IDbConnection"/> of the derived database implementation.
    /// </summary>
    protected abstract IDbConnection DbConnection { get; }

    /// <summary>
    /// Returns a the typed <see cref="DbCommand"/> for dure to typing differences across db implementations.
    /// </summary>
    protected abstract IDbCommand DbCommand { get; }

    /// <summary>
    /// Returns a the typed <see cref="IDataParameterCollection"/> for dure to typing differences across db implementations.
    /// </summary>
    protected abstract IDataParameterCollection DataParams { get; }

    /// <summary>Abstract factory method to create an appropriately typed DbDataAdapter.</summary>
    protected abstract DbDataAdapter CreateDataAdapter();

    /// <summary>
    /// Abstract property to allow the base class to synchronize internal parameters (required 
    /// because some &lt;Select&gt; complex parameter strut prohibit immediate syncing.
    /// </summary>
    protected abstract void SyncParams();

    /// <summary>
    /// Occurs once the control has been fully initialized, but before any page events occur.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void OnInitializationComplete(object sender)
    {
        // Setting this flag turns on parameter syncing from CommandText, the change prompts and
        // scalar return typing.
        mInitialized = true;
        if ( DesignMode && mDynamicMembers.Count == 0 )
        {
            // A new component at design time gets a parameterless void Execute, so the step can be
            // called before any parameters exist.
            mDynamicMembers.AddDynamicMethod("Execute", new DynamicParameterInfo[] { }, typeof(void), default);
        }
    }

    #endregion //Interface Implementations
}
