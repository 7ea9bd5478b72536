/*
 * Gives cursor-style, read-only navigation over a DataTable that is supplied by another component,
 * identified through a ReferenceIdentity, and exposes that table's columns to the automation
 * layer. The table is resolved through GetTableFromProvider, or rebuilt from an XML schema, and is
 * then assigned to Table. GenerateDynamicMembers turns each column into a dynamic property and
 * adds Next/Previous/First/Last/Current methods that take one parameter per column. InvokeMethod
 * dispatches those methods by name: it moves a CurrencyManager and copies the current row into the
 * caller's parameter array. DoLoop walks the rows by index, pushes column values through property
 * links and raises RowYielded, and BreakLoop can stop it. OnInitializationComplete creates the
 * CurrencyManager, so Position, navigation and current-value reads need it to have run first.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;

using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Security;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;

using Form = System.Windows.Forms.Form;
using Control = System.Windows.Forms.Control;
using CurrencyManager = System.Windows.Forms.CurrencyManager;
using UITypeEditor = System.Drawing.Design.UITypeEditor;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Controls.Data
{
	/// <summary>
	/// A component that provided cursor-like navigation over a table
	/// </summary>
	[
	Designer(typeof(Controls.Design.Data.TableViewDesigner)),
	DesignerCategory("Code"),
	System.Drawing.ToolboxBitmap(typeof(System.Data.DataView)),
	ToolboxItemFilter("RaltaRix.Automation.Automator",ToolboxItemFilterType.Require),
	ToolboxItemFilter("System.Windows.Forms",ToolboxItemFilterType.Require),
	Scope(ConnectableScope.Global,true),
	KnownDynamicMemberNames("Next","Previous","First","Last","Current","ApplyFilter")
	]
	public class TableView : System.Data.DataView , IDynamicMemberProvider,IDynamicMethodHandler,IDynamicPropertyHandler,IPostInitialization,IFixupNotification,IPostDeserialization
	{	 
		#region Member Variables
		/// <summary>
		/// Identity of the component that supplies the table. It starts as Empty, and the
		/// design-time change handler compares it with the identity of each changed component.
		/// </summary>
		private ReferenceIdentity mTableProvider = ReferenceIdentity.Empty;
		/// <summary>
		/// Holds one dynamic property per column plus the dynamic navigation and ApplyFilter
		/// methods; it is created in the constructor with this view as its owner.
		/// </summary>
		private DynamicMemberCollection mDynamicMembers;
		/// <summary>
		/// Assigned only in OnInitializationComplete. Until then it is null, so Position,
		/// MoveFirst/Last/Next/Previous and the current-value getters throw a
		/// NullReferenceException.
		/// </summary>
		private CurrencyManager mCurrencyManager;
		/// <summary>
		/// Row index that DoLoop is visiting. It is -1 before any loop has run, and after a loop
		/// completes it equals Count.
		/// </summary>
		private int mLoopIndex = -1;
		/// <summary>
		/// Assigned only when initialization happens in design mode; Dispose detaches its
		/// ComponentChanged handler.
		/// </summary>
		private IComponentChangeService mCompChangeService;
		/// <summary>
		/// Set by BreakLoop, reset at the start of each DoLoop, and checked once per loop step.
		/// </summary>
		private bool mLoopBroken = false;
		/// <summary>
		/// Becomes true at the very end of OnInitializationComplete. Until then the TableProvider
		/// setter only stores the identity when the view is sited outside design mode.
		/// </summary>
		private bool mInitialized;
		/// <summary>
		/// Schema text kept for the case where no table is attached; the TableSchema getter returns
		/// it only while Table is null.
		/// </summary>
		private string mSchema = string.Empty;
		private string mFilter;
		/// <summary>
		/// Sort expression that is applied to the view only when Table is assigned.
		/// </summary>
		private string mSort;
		/// <summary>
		/// Last RowFilter set through this class, kept so the Table setter can apply it again to a
		/// newly assigned table.
		/// </summary>
		private string mRowFilter;
		/// <summary>
		/// These names must match the KnownDynamicMemberNames attribute and the cases in
		/// InvokeMethod.
		/// </summary>
		const string NEXT = "Next";
		const string PREVIOUS = "Previous";
		const string FIRST = "First";
		const string LAST = "Last";
		const string CURRENT = "Current";
		const string APPLY_FILTER = "ApplyFilter";

		#endregion

		#region Events
		/// <summary>
		/// Occurs when the position of the table changes.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.User)]
		public event EventHandler PositionChanged;

		/// <summary>
		/// Occurs when a row is being pushed (loop step).
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Integration)]
		public event RaltaRix.Automation.ExecutionEventHandler RowYielded;

		/// <summary>
		/// Ocurrs when the loop was broken.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Integration)]
		public event RaltaRix.Automation.ExecutionEventHandler LoopBroken;

		/// <summary>
		/// Ocurrs when the loop completed.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Integration)]
		public event RaltaRix.Automation.ExecutionEventHandler LoopCompleted;

		#endregion

		#region Constructors
		/// <summary>
		/// Constructs a new instance
		/// </summary>
		public TableView()
			:base()
		{
			// The collection is bound to this instance, so the members it adds become members of
			// this view.
			mDynamicMembers = new DynamicMemberCollection(this);

			// Editing through the view is switched off; the component only reads and navigates
			// rows.
			this.AllowDelete = false;
			this.AllowEdit = false;
			this.AllowNew = false;
		}
		#endregion		

		#region Public Properties

		/// <summary>
		/// Gets or sets an XML schema representing the metadata for the data table.
		/// </summary>
		[Browsable(false),ExtendedMetadata(true),MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public string TableSchema
		{
			// GetXmlSchema belongs to DataSet, so a table without one is put into a temporary
			// DataSet just long enough to produce the schema. When the table already belongs to a
			// DataSet, the schema describes every table in that set.
			get
			{
				// With no table attached, the stored schema is returned; OnBeforeFixups relies on
				// this to rebuild the table.
				if (this.Table==null)
					return this.mSchema;

				DataSet ds = null;
				if (this.Table.DataSet==null)
				{
					ds = new DataSet();
					ds.Tables.Add(this.Table);	
				}
				string schema = this.Table.DataSet.GetXmlSchema();
				// The table is taken out of the temporary DataSet again, because a DataTable can
				// belong to only one DataSet and adding it to another one later would otherwise
				// throw.
				if (ds != null)
					ds.Tables.Remove(this.Table);
				return schema;
			}
			set
			{
				// Setting the schema only stores the text; it does not rebuild Table.
				this.mSchema = value;
			}
		}

		/// <summary>
		/// Gives code elsewhere in the assembly the row index DoLoop is currently visiting.
		/// </summary>
		internal int LoopIndex
		{
			get {return mLoopIndex;}
		}

		/// <summary>
		/// Gets whether the table contains any rows.
		/// </summary>
		[
            Browsable(false),MemberVisibility(MemberVisibilityLevel.User),
		Description("Indicates if the table contains any rows.")
		]
		public bool IsEmpty
		{
			// A missing table counts as empty. The count comes from the table's rows, not from the
			// filtered view.
			get { if (this.Table==null) return true;  return this.Table.Rows.Count == 0; }
		}

        /// <summary>
        /// Filter is no longer used.
        /// Please use RowFilter instead.
        /// </summary>
        [Category("Data"),
        Description("Expression used to filter rows.")]
        public string Filter
        {
            // Holds the template that ApplyFilter fills in; it is not applied to the view
            // directly.
            get { return this.mFilter; }
            // In design mode a changed value regenerates the ApplyFilter signature so its
            // parameters match the @names in the new text. Outside design mode the value is only
            // stored.
            set
            {
                if (this.mFilter != value)
                {
                    this.mFilter = value;
                    if (this.DesignMode)
                        this.GenerateApplyFilterMethod();
                }
            }
        }

		/// <summary>
		/// Gets the number of rows in the table.
		/// </summary>
		[Description("Number of rows in the table")]
		public int RowCount
		{
			// Counts every row of the underlying table and ignores RowFilter. The Move methods use
			// this count as their emptiness guard.
			get { if (this.Table == null) return 0; return Table.Rows.Count; }
		}

		/// <summary>
		/// Gets or sets whether new rows can be added to this view deleted.
		/// This property is always False.
		/// </summary>
		[Browsable(false)]
		public new bool AllowDelete
		{
			// Only forwards to the base member; the constructor sets it to false.
			get { return base.AllowDelete; }
			set { base.AllowDelete = value; }
		}

		/// <summary>
		/// Gets or sets whether rows can be edited.
		/// This property is always False.
		/// </summary>
		[Browsable(false)]
		public new bool AllowEdit
		{
			get { return base.AllowEdit;}
			set { base.AllowEdit = value; }
		}

		/// <summary>
		/// Gets or sets whether new rows can be added to this view deleted.
		/// This property is always False.
		/// </summary>
		[Browsable(false)]
		public new bool AllowNew
		{
			get { return base.AllowNew;}
			set { base.AllowNew = value; }
		}

		/// <summary>
		/// Gets or sets the expression used to filter which rows are viewed in the DataView.
		/// </summary>
		[Category("Data"),Description("Sets the expression used to filter which rows are viewed.")]
		public new String RowFilter
		{
			get { return base.RowFilter; }
			// The value is also kept in mRowFilter so the Table setter can apply it again when a
			// different table is assigned.
			set { base.RowFilter = mRowFilter = value; }
		}

		/// <summary>
		/// Gets or sets the sort column or columns, and sort order for the DataView.
		/// </summary>
		[Category("Data"),Description("Gets or sets the sort column or columns, and sort order for the view.")]
		public new string Sort
		{
			// Returns the stored expression, not base.Sort.
			get { return mSort; }
			// Only stores the expression; base.Sort is changed only when the Table setter runs
			// next.
			set { mSort = value; }
		}

		/// <summary>
		/// This property is not used.
		/// </summary>
		[Browsable(false),MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public DataViewRowState RowStateFilter
		{
			// Forwards to the base DataView without any extra handling.
			get { return base.RowStateFilter;}
			set { base.RowStateFilter = value;}
		}

		/// <summary>
		/// Gets or sets the source DataTable.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public new DataTable Table
		{
			// Returns the DataView's table, which may be null.
			get {return base.Table;}
			// A null table or one with an empty TableName detaches the view; for example, an
			// unnamed new DataTable() leaves base.Table null. Otherwise the stored filter and sort
			// are applied both to the table's DefaultView and to this view.
			set
			{
				
				if (string.IsNullOrEmpty(value?.TableName))
				{
					base.Table = null;
					return;
				}

				base.Table = value;

				// Checks the result after assignment and stops before the stored filter and sort
				// are applied.
				if (this.Table == null) return;
			
				this.Table.DefaultView.RowFilter = mRowFilter;
				base.RowFilter = mRowFilter;
	
				
				this.Table.DefaultView.Sort = mSort;
				base.Sort = mSort;
			}
		}

		/// <summary>
		/// Gets the current index of the table view.
		/// </summary>
		[Browsable(false),Description("Index of the current row in the table.")]
		public int Position
		{
			// Needs OnInitializationComplete to have created the CurrencyManager; the value is an
			// index into the view's filtered and sorted rows.
			get { return this.mCurrencyManager.Position; }
		}

		/// <summary>
		/// Gets the dynamically exposed members.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Content),MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public DynamicMemberCollection DynamicMembers
		{
			get {return mDynamicMembers;}
		}

		/// <summary>
		/// Gets the source DataTable.
		/// </summary>
		[Category("Data"),ExtendedMetadata(true),Editor("RaltaRix.Controls.Design.Data.TableProviderSelectionEditor, RaltaRix.Controls.Design",typeof(UITypeEditor)),
		MemberVisibility(MemberVisibilityLevel.Abstracted),
		Description("Component that provides associated DataTable.")]
		public ReferenceIdentity TableProvider
		{
			// Holds the identity as set, whether or not a table could be resolved from it.
			get {return mTableProvider;}
			set
			{
				// Returning on an equal value avoids resolving the table and rebuilding the
				// members again.
				if (mTableProvider==value) return; //nothing changed
				mTableProvider = value;
				// While sited at run time and not yet initialized, as during deserialization, only
				// the identity is kept; OnInitializationComplete or OnDeserializationComplete
				// resolve the table later.
				if (Site!=null && !Site.DesignMode && !mInitialized) return; //Lets not use reflection while we are being designer or deserialized.
				//otherwise get the DataTable

                if (Site!=null && !ComponentSite.InBuildMode(this))
				    Table = TableView.GetTableFromProvider(mTableProvider,Site);
				
				// Runs even when the table was not reassigned here, for example when the view is
				// unsited or in build mode, and then works with whatever Table is already
				// attached.
				GenerateDynamicMembers();
			}
		}

		/// <summary>
		/// Determines if the ,TableView has a filter applied to it.
		/// </summary>
		[Browsable(false),Description("Indicates if the TableView is filtered."),MemberVisibility(MemberVisibilityLevel.User)]
		public bool Filtered
		{
			// True when a non-empty RowFilter is applied, whether it was set directly or by
			// ApplyFilter.
			get { return this.RowFilter.Length > 0;}
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Reads the schema into a new DataSet and returns its first table, which stays inside that
		/// DataSet. It returns null for an empty string or for a schema that defines no tables.
		/// </summary>
		private static DataTable GetTableFromSchema(string tableSchema)
		{
			if (tableSchema == string.Empty)
				return null;

			//load in xml schema	
			DataSet ds = new DataSet();
			System.IO.StringReader sr = new StringReader(tableSchema);
			ds.ReadXmlSchema(sr);
			if (ds.Tables.Count == 0)
				return null;
			else
				return ds.Tables[0];
		}

		/// <summary>
		/// Does nothing when the table has no rows; otherwise it moves to the first row of the
		/// view.
		/// </summary>
		private void MoveFirst()
		{
			if (this.RowCount == 0)
				return;
			this.mCurrencyManager.Position = 0;
		}

		private void MoveLast()
		{
			if (this.RowCount == 0)
				return;
			// The last position is taken from the view's Count, so filtering matters: with 10
			// table rows and a filter that leaves 3, the position becomes 2.
			this.mCurrencyManager.Position = this.Count - 1;
		}

		/// <summary>
		/// CurrencyManager keeps Position within the range 0 to Count-1, so stepping past the end
		/// leaves it where it was. Comparing the old and new values detects this: with Count 3 at
		/// position 2, setting 3 leaves 2 and the method returns false.
		/// </summary>
		private bool MoveNext()
		{
			if (this.RowCount == 0)
				return false;
			int pos = this.mCurrencyManager.Position;
			this.mCurrencyManager.Position++;
			if (pos == this.mCurrencyManager.Position)
				return false; //no rows left
			else
				return true;
		}

		/// <summary>
		/// Works like MoveNext in the other direction: at position 0, decrementing leaves 0 and the
		/// method returns false.
		/// </summary>
		private bool MovePrevious()
		{
			if (this.RowCount == 0)
				return false;
			int pos = this.mCurrencyManager.Position;
			this.mCurrencyManager.Position--;
			if (pos == this.mCurrencyManager.Position)
				return false; //no rows left
			else
				return true;
		}

		/// <summary>
		/// Parses both schema strings into tables before comparing them; an empty schema becomes
		/// null.
		/// </summary>
		private bool CompareMetaData(string tableSchema1, string tableSchema2)
		{
			DataTable table1 = TableView.GetTableFromSchema(tableSchema1);
			DataTable table2 = TableView.GetTableFromSchema(tableSchema2);

			return this.CompareMetaData(table1,table2);
		}

		/// <summary>
		/// Two tables have the same layout only when they have the same number of columns and each
		/// position holds the same ColumnName and DataType; keys and constraints are not compared.
		/// For example, (Id:int, Name:string) and (Name:string, Id:int) differ.
		/// </summary>
		private bool CompareMetaData(DataTable table1, DataTable table2)
		{
			//if both are null they are equal
			if (table1 == null && table2 == null)
				return true;

			if (table1 == null || table2 == null)
				return false;

			if (table1.Columns.Count != table2.Columns.Count)
				return false;

			for (int i=0;i<table1.Columns.Count;i++)
			{
				DataColumn dc1 = table1.Columns[i];
				DataColumn dc2 = table2.Columns[i];
				if (dc1.DataType != dc2.DataType)
					return false;
				if (dc1.ColumnName != dc2.ColumnName)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Brings the dynamic properties into line with the current columns, matching them by name:
		/// existing properties are kept, new columns are added and properties with no column are
		/// removed. A kept property is not updated if its column's type changed. It then registers
		/// the navigation methods with one parameter per column.
		/// </summary>
		private void GenerateDynamicMembers()
		{
			if (this.Table == null) return;
			
			//Get the columns to turn into parameters
			DynamicParameterInfo[] parameters = new DynamicParameterInfo[this.Table.Columns.Count];
			// Lists the existing properties by name; whatever is still in the list after the
			// column pass no longer has a column.
			Hashtable props = new Hashtable();
			foreach (PropertyInfo pi in mDynamicMembers.GetProperties())
				props.Add(pi.Name,pi);
			for (int i=0;i<this.Table.Columns.Count;i++)
			{
				DataColumn dc = this.Table.Columns[i];
				// Each parameter is placed at its column's index so that PopulateOutParams can
				// fill it from ItemArray position by position.
				parameters[i] = new DynamicParameterInfo(dc.ColumnName,dc.DataType,false,true,i);
				//chech to see if it exists as a dynamic property
				if (props.Contains(dc.ColumnName))
					props.Remove(dc.ColumnName);
				else
					mDynamicMembers.AddProperty (dc.ColumnName,dc.DataType,true,false);
			}
			//Now remove the properties that never showed up, they are no longer applicable.
			foreach (string name in props.Keys)
				mDynamicMembers.RemoveProperty(name);

			// Next and Previous return bool for whether the position moved; First, Last and
			// Current return nothing. ApplyFilter is not registered here.
			mDynamicMembers.AddDynamicMethod(NEXT,parameters ,typeof(bool),true);
			mDynamicMembers.AddDynamicMethod(PREVIOUS,parameters ,typeof(bool),true);
			mDynamicMembers.AddDynamicMethod(FIRST,parameters ,typeof(void),true);
			mDynamicMembers.AddDynamicMethod(LAST,parameters ,typeof(void),true);
			mDynamicMembers.AddDynamicMethod(CURRENT,parameters ,typeof(void),true);

		}

		/// <summary>
		/// Copies the current view row into the caller's array, which acts as the out values. An
		/// empty view leaves the array untouched. A length that differs from the column count
		/// throws. DBNull values are copied as they are, unlike in GetValue.
		/// </summary>
		private void PopulateOutParams(object[] parameters)
		{
			if (this.Count == 0)
				return;

			if (parameters.Length != this.Table.Columns.Count)
				throw new ApplicationException("Method parameter count does not match the number of data columns");

			for (int i =0;i<parameters.Length;i++)
				parameters[i] = this[mCurrencyManager.Position].Row.ItemArray[i];
		}

        private void GenerateApplyFilterMethod()
        {
            //determine how many parameters in the filter
            ICollection<string> paramNames = TableView.ExtractParamNames(this.Filter,false);
            // The array length equals the number of names extracted, so a Filter without
            // placeholders gives an ApplyFilter with no parameters.
            DynamicParameterInfo[] parameters = new DynamicParameterInfo[paramNames.Count];
            int i = 0;
            foreach (string paramName in paramNames)
            {
                parameters[i] = new DynamicParameterInfo(paramName, typeof(string), true, false, i);
                i++;
            }

            // Registers ApplyFilter with the signature just built.
            this.mDynamicMembers.AddDynamicMethod(APPLY_FILTER, parameters, typeof(void), true);

        }

        private void HandleApplyFilterMethod(object[] parameters)
        {
            MethodInfo mi = Reflector.GetDynamicMethod(APPLY_FILTER, this);
            ParameterInfo[] pis = mi.GetParameters();
            // The number of arguments must match the signature currently registered for
            // ApplyFilter.
            if (pis.Length != parameters.Length)
                throw new ApplicationException("ApplyFilter() does have the expected number of parameters.");
            
            string filter = this.Filter;
            int i = 0;
            foreach (ParameterInfo pi in pis)
            {
                string val = (string)parameters[i];
                // The placeholder is built from the parameter name, which is stored without the @
                // sign.
                filter = Regex.Replace(filter, "@" + pi.Name, val);
                i++;
            }
            // Assigning through the RowFilter property also updates mRowFilter.
            this.RowFilter = filter;
        }
		#endregion
		
		#region Overrideable callback methods
		
		/// <summary>
		/// Design-time handler: it reacts only when TableSchema changes on the component that
		/// TableProvider points to. The table and the members are rebuilt only when the column
		/// layout differs; for example, adding a column changes the count and triggers a rebuild.
		/// </summary>
		private void mCompChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (!(e.Component is IComponent)) return;
			
			// Identifies the changed component so it can be compared with the stored provider
			// identity.
			ComponentIdentity compId = ((IComponent)e.Component).GetUniqueId();
			
			if (compId != this.mTableProvider) return;
			// Changes to any other member of the provider are ignored.
			if (e.Member==null || e.Member.Name != "TableSchema") return;
			//determine if a change occured
			string newSchema = (string)e.NewValue;
			string oldSchema = (string)e.OldValue;

			//Determine if it is the same
			if (!CompareMetaData(oldSchema,newSchema))
			{
				this.Table = GetTableFromSchema(newSchema);
				GenerateDynamicMembers();
			}
		}

		/// <summary>
		/// Passes the CurrencyManager's position change on as this component's PositionChanged
		/// event, with this view as the sender.
		/// </summary>
		private void mCurrencyManager_PositionChanged(object sender, EventArgs e)
		{
			if (this.PositionChanged!=null)
				PositionChanged(this,EventArgs.Empty);
		}

		#endregion

		#region Event Firing
		/// <summary>
		/// Fires the RowYielded event.
		/// </summary>
		/// <param name="e">ExecutionEventArgs generated before firing the event.</param>
		protected void FireRowYielded(RaltaRix.Automation.ExecutionEventArgs e)
		{
			// The null check means firing with no subscribers does nothing.
			if (this.RowYielded!=null)
				RowYielded(this,e);
		}

		/// <summary>
		/// Fires the LoopBroken event.
		/// </summary>
		/// <param name="e">ExecutionEventArgs generated before firing the event.</param>
		protected void FireLoopBroken(RaltaRix.Automation.ExecutionEventArgs e)
		{
			// Runs when a DoLoop sees the break flag set.
			if (this.LoopBroken!=null)
				LoopBroken(this,e);
		}
		/// <summary>
		/// Fires the LoopCompleted event.
		/// </summary>
		/// <param name="e">ExecutionEventArgs generated before firing the event.</param>
		protected void FireLoopCompleted(RaltaRix.Automation.ExecutionEventArgs e)
		{
			// Runs when a DoLoop ends without a break, including when there are no rows at all.
			if (this.LoopCompleted!=null)
				LoopCompleted(this,e);
		}

		#endregion		
	
		#region IDisposable Members


		/// <summary>
		/// Releases the unmanaged resources used by the component and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		protected override void Dispose(bool disposing)
		{
			// Removes the handler so the change service no longer calls into this view after it
			// has been disposed.
			if (this.mCompChangeService != null)
				this.mCompChangeService.ComponentChanged -= new ComponentChangedEventHandler(this.mCompChangeService_ComponentChanged);

			// The base class then disposes the underlying DataView.
			base.Dispose ( disposing );
		}

		#endregion

		
		/// <summary>
		/// Performs a loop through the datatable pushing column values. At each step RowYielded event is raised.
		/// </summary>
		/// <param name="linksToPush"></param>
		/// <param name="e"></param>
		internal void DoLoop(RaltaRix.Automation.Links.PropertyLink[] linksToPush,RaltaRix.Automation.ExecutionEventArgs e)
		{
			// Locking makes DoLoop calls on the same instance run one at a time. BreakLoop takes
			// no lock, so a RowYielded handler can set the flag while the loop is running.
			lock (this)
			{
				// Clears any break left over from a previous loop.
				this.mLoopBroken = false;
				//Loop through the table rows and push values through the links
				if (this.Table != null && this.Count > 0)
				{
					//Loop through rows
					mLoopIndex=0;
					// Checking the flag in the condition lets a break that was requested during
					// the last row's RowYielded still be handled. With Count 3 and a break during
					// row 2, the index becomes 3, the flag keeps the loop going and LoopBroken
					// fires instead of LoopCompleted.
					while (mLoopIndex < this.Count || mLoopBroken)
					{
						//We need to be able to break out of the while loop with a call to .Break() method
						if (mLoopBroken)
						{
							// LoopBroken is raised before leaving the loop.
							this.FireLoopBroken(e);
							break;
						}
						
						//set the output properties
						foreach (PropertyLink link in linksToPush)
							link.PushValue(GetValue (mLoopIndex,link.SourceMember.Name),e);
						
						//execute events for the downstream
						this.FireRowYielded(e);
						// The index moves forward only after RowYielded, so handlers see LoopIndex
						// pointing at the row that was just pushed.
						mLoopIndex++;
					}
				}
				// A missing table or an empty view still counts as a completed loop.
				if (!mLoopBroken)
					this.FireLoopCompleted(e);			
			}
		}
		
		/// <summary>
		/// Wraps the name in a TableViewColumn so the lookup by name and the bounds checks of the
		/// public overloads are reused.
		/// </summary>
		internal object GetCurrentValue(string columnName)
		{
			return this.GetValue(this.mCurrencyManager.Position,new TableViewColumn(columnName));
		}

		/// <summary>
		/// Name-based form of GetValue used by DoLoop with each link's source member name.
		/// </summary>
		internal object GetValue(int rowIndex,string columnName)
		{
			return this.GetValue(rowIndex,new TableViewColumn(columnName));
		}

		/// <summary>
		/// Loops through the rows providing the values of each column.
		/// </summary>
		[ConnectableType(typeof(TableViewLoop)),MemberVisibility(MemberVisibilityLevel.User),
		Description("Loops through rows providing values foreach column.")]
		public void Loop()
		{
		}

		/// <summary>
		/// Clears the features provided by any Filters so that all the table rows are accessible.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Clears the active filter and makes all table rows available.")]
		public void ClearFilter()
		{
			this.RowFilter = string.Empty;
		}

		/// <summary>
		/// Breaks the foreack loop that is in progress.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public void BreakLoop(object sender, RaltaRix.Automation.ExecutionEventArgs e) 
		{
			this.mLoopBroken = true;
		}

		/// <summary>
		/// Gets the value at a particular row index.
		/// </summary>
		/// <param name="rowIndex">index of the row to get value</param>
		/// <param name="columnIndex">index of the column</param>
		/// <returns>value</returns>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Gets the value at a particular row index and column index.")]
		public object GetValue(int rowIndex,int columnIndex)
		{
			// The table must be attached before any value can be read.
			if ( this.Table==null)
				throw new NullReferenceException ("DataView has not been assigned a DataTable from TableProvider");
			// rowIndex selects a row of the view in its filtered and sorted order, through the
			// indexer below.
			if (rowIndex >= this.Table.Rows.Count)
				throw new ArgumentException ("Invalid row index.");
			// Checks the column index against the number of columns in the table.
			if (columnIndex >= this.Table.Columns.Count)
				throw new ArgumentException ("Invalid column index.");

			// Reads one cell from the view row's data.
			object val = this[rowIndex].Row.ItemArray[columnIndex];
			// DBNull is returned as null, so callers never see DBNull from this method.
			if (val is DBNull)
				val = null;
			return val;
		}
		
		/// <summary>
		/// Gets the value at a particular row and column
		/// </summary>
		/// <param name="rowIndex">row index </param>
		/// <param name="column">column</param>
		/// <returns>the value</returns>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Gets the value at a particular row index and column.")]
		public object GetValue(int rowIndex,TableViewColumn column)
		{
			//Obtain the index of the column based on the name
			int colIdx = this.Table.Columns.IndexOf(column.ColumnName);  
			// A name that is not in the table's Columns throws, naming the column that was asked
			// for.
			if (colIdx == -1)
				throw new ArgumentException ("There is no column named: " + column.ColumnName ,"column");
			// Uses the index-based overload, so its checks and the DBNull handling apply here too.
			return this.GetValue(rowIndex,colIdx);
		}

		/// <summary>
		/// Gets the value of a column in the current row.
		/// </summary>
		/// <param name="columnIndex"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Get the value of the current row at the specified column index.")]
		public object GetCurrentValue(int columnIndex)
		{
			// Reads from the CurrencyManager's current position, so initialization must have run.
			return this.GetValue(this.mCurrencyManager.Position,columnIndex);
		}

		/// <summary>
		/// Gets the value of a column in the current row.
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Get the value of the current row at the specified column.")]
		public object GetCurrentValue(TableViewColumn column)
		{
			// Combines the lookup by column name with the current position.
			return this.GetValue(this.mCurrencyManager.Position,column);
		}

		/// <summary>
		/// Obtains all the values of a column from a table
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.User),Description("Gets a list of all values for a particular column.")]
		public object[] GetColumnValues(TableViewColumn column)
		{
			// Returns an empty array when no table is attached instead of throwing.
			if (this.Table==null)
				return new object[0];
			//Obtain the index of the column based on the name
			int idx = this.Table.Columns.IndexOf(column.ColumnName);  
			// A column name that is not in the table throws.
			if (idx == -1)
				throw new ArgumentException ("There is no column named: " + column.ColumnName,"column");

			// Reads the table's own rows in table order, so RowFilter and Sort are ignored and
			// DBNull is kept. With 5 rows and a filter that shows 2, 5 values are returned.
			object[] values = new object[this.Table.Rows.Count];
			for (int i = 0; i<values.Length;i++)
			{
				values[i] = this.Table.Rows[i].ItemArray[idx];
			}
			return values;
		}

		#region Static Methods
		/// <summary>
		/// Obtains the table from a TableProvider.
		/// </summary>
		/// <param name="tableProviderId"></param>
		/// <param name="serviceProvider"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Abstracted),ToolboxItem(false)]
		public static DataTable GetTableFromProvider(ComponentIdentity tableProviderId,IServiceProvider serviceProvider)
		{   
			//Grab from the Design Environment
			if (tableProviderId == null)
				throw new ArgumentNullException ("tableProviderId");
			// The service provider is needed to reach the component index service;
			// OnInitializationComplete passes Site here, so the view must be sited.
			if (serviceProvider == null)
				throw new ArgumentNullException ("serviceProvider");
			//Grab the indexer
			IComponentIndexService indexer = serviceProvider.GetService (typeof(IComponentIndexService)) as IComponentIndexService;
			// Throws when the service provider cannot supply the component index service.
			if (indexer ==null)
				throw new ServiceNotAvailableException (typeof(IComponentIndexService));
			//get the instance(s) of the control		
			IComponent provider = indexer.GetInstance(tableProviderId) ;
            // An identity that matches no component gives null, which the Table setter treats as
            // detaching the table.
            if (provider == null)
                return null;
			//Make sure we are working with tabular data provider
			Type providerType = Reflector.GetTypeFromInstance(provider,false);
			// The check uses the type that Reflector reports for the instance, so a design-time
			// ComponentTypeInfo passes when it stands for an ITableProvider type.
			if (!typeof(ITableProvider).IsAssignableFrom(providerType))
				throw new InvalidCastException (string.Format ("Component {0} must implement {1}.",typeof(TableView).Name,typeof(ITableProvider).Name));

			//obtain the table from the provider.
			DataTable tbl = null;
			if (provider is ComponentTypeInfo)
			{
				//Get the schema and make the table from that
				object schema = ((ComponentTypeInfo)provider).GetExtendedMetaData ("TableSchema");
				// No TableSchema metadata leaves the result null.
				if (schema != null)
					tbl = TableView.GetTableFromSchema((string)schema);
			}
			else if (provider is ITableProvider)
			{
				// A live provider is asked for its table directly.
				tbl = ((ITableProvider)provider).GetTable();
			}

			// The result can be null when a design-time provider has no schema.
			return tbl;
		}

		/// <summary>
		/// Obtains the DataTable.  If it is a ComponentTypeInfo instance, the DataTable is Schema obtained from Extended Meta Data.
		/// Otherwise it executes the GetTable() method of ITableProvier.
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Abstracted),ToolboxItem(false)]
		public static DataTable GetDataTable(object instance,IServiceProvider serviceProvider)
		{
			//If a server instance, see if the type is an explicit Type
			if (instance == null)
				throw new ArgumentNullException ("instance");

			//Ensure that it is a TableView 
			if (Reflector.GetTypeFromInstance(instance,false) != typeof(TableView))
				throw new ArgumentException (string.Format ("instance parameter must be of type {0}.",
					typeof(TableView).Name));  

			//Obtain the table
			DataTable tbl = null;
			// A live TableView returns its attached table; a ComponentTypeInfo looks up its
			// TableProvider metadata and resolves it through GetTableFromProvider. Any other
			// instance gives null.
			if (instance is TableView)
				tbl = ((TableView)instance).Table;
			else if (instance is ComponentTypeInfo)
			{
				// Assumes the TableProvider metadata holds a ComponentIdentity.
				ComponentIdentity cmpId = (ComponentIdentity)((ComponentTypeInfo)instance).GetExtendedMetaData ("TableProvider");
				tbl = TableView.GetTableFromProvider(cmpId,serviceProvider);
			}

			// The result can be null when the view has no table or the provider cannot be found.
			return tbl;
		}

        /// <summary>
        /// Gets the names of the parameters in the text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="includeParamSymbol"></param>
        /// <returns></returns>
        [ToolboxItem(false),MemberVisibility(MemberVisibilityLevel.Abstracted)]
        public static ICollection<string> ExtractParamNames(string text, bool includeParamSymbol)
        {
            // Uses "@" as the placeholder marker, the same one HandleApplyFilterMethod puts in
            // front of each name.
            return RaltaRix.Utils.ParsingHelper.ExtractParamNames(text, includeParamSymbol, "@");
        }

        #endregion

		#region Dynamic Members Interface
		/// <summary>
		/// Invokes a dynamic method
		/// </summary>
		/// <param name="methodName">name of the method to invoke</param>
		/// <param name="parameters">parameters passed to the method</param>
		/// <param name="source">source through which to invoke the method</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public object InvokeMethod(string methodName,object[] parameters,string source)
		{
			// Next and Previous return a bool; every other method returns null.
			object ret = null;
			// Each navigation case moves first and then fills the caller's parameter array in
			// place with the new current row.
			switch(methodName)
			{
				case NEXT:
					ret = this.MoveNext();
					// The array is filled even when the move failed, so calling Next at the last
					// row returns false along with that row's values again.
					this.PopulateOutParams(parameters);
					break;
				case PREVIOUS:
					ret = this.MovePrevious();
					this.PopulateOutParams(parameters);
					break;
				case FIRST:
					this.MoveFirst();
					this.PopulateOutParams(parameters);
					break;
				case LAST:
					this.MoveLast();
					this.PopulateOutParams(parameters);
					break;
				case CURRENT:
					// Current fills the array from the current position without moving.
					this.PopulateOutParams(parameters);
					break;
                case APPLY_FILTER:
                    // ApplyFilter changes RowFilter and does not touch the parameter array.
                    this.HandleApplyFilterMethod(parameters);
                    break;
				default:
					// Unknown method names throw.
					throw new ApplicationException("No dynamic method named: " + methodName);
			}
			// Returns the move result for Next and Previous, or null.
			return ret;
		}

		/// <summary>
		/// Called to see if all dynamic methods are available.
		/// </summary>
		/// <param name="sender"></param>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public void OnInitializationComplete(object sender)
		{
			// Any known method that was not restored from serialized state is added with no
			// parameters, so every name InvokeMethod knows exists. GenerateDynamicMembers replaces
			// the navigation methods with the column-based ones.
			if (Reflector.GetDynamicMethod(NEXT,this) == null)
				mDynamicMembers.AddDynamicMethod(NEXT,new DynamicParameterInfo[0],typeof(bool));
			if (Reflector.GetDynamicMethod(PREVIOUS,this) == null)
                mDynamicMembers.AddDynamicMethod(PREVIOUS, new DynamicParameterInfo[0], typeof(bool));
			if (Reflector.GetDynamicMethod(FIRST,this) == null)
                mDynamicMembers.AddDynamicMethod(FIRST, new DynamicParameterInfo[0], typeof(void));
			if (Reflector.GetDynamicMethod(LAST,this) == null)
                mDynamicMembers.AddDynamicMethod(LAST, new DynamicParameterInfo[0], typeof(void));
			if (Reflector.GetDynamicMethod(CURRENT,this) == null)
                mDynamicMembers.AddDynamicMethod(CURRENT, new DynamicParameterInfo[0], typeof(void));
			if (Reflector.GetDynamicMethod(APPLY_FILTER,this) == null)
                mDynamicMembers.AddDynamicMethod(APPLY_FILTER, new DynamicParameterInfo[0], typeof(void));

			// The table is attached before the CurrencyManager is created, so the manager starts
			// out over its rows.
			this.Table = TableView.GetTableFromProvider(this.mTableProvider,this.Site);

			// A new BindingContext gives this view a CurrencyManager of its own, not shared with
			// any form's binding context.
			mCurrencyManager = (CurrencyManager)new System.Windows.Forms.BindingContext()[this];
			// From here on, position changes are passed on as PositionChanged.
			this.mCurrencyManager.PositionChanged+=new EventHandler(mCurrencyManager_PositionChanged);
			
            // Only the designer provides the change service; the subscription is what keeps the
            // columns in step with the provider's schema at design time.
            if (this.DesignMode)
            {
                //Hook up into the componentchangeservice if it is inside the designer
                this.mCompChangeService = this.Site.GetService<IComponentChangeService>(true);
                // Dispose removes this handler again.
                this.mCompChangeService.ComponentChanged +=new ComponentChangedEventHandler(mCompChangeService_ComponentChanged);
            }

            // Set last, so the TableProvider setter only starts resolving tables once everything
            // above is in place.
            this.mInitialized = true;
		}

		/// <summary>
		/// Gets the value assocated with a property.
		/// </summary>
		/// <param name="propertyName">name of the property</param>
		/// <param name="source">The source through which this property should be accessed.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public object GetPropertyValue(string propertyName,string source)
		{
			// Returns null when there is no table, no rows or no columns, instead of throwing.
			if (this.Table == null || Table.Rows.Count == 0 || Table.Columns.Count == 0)
				return null;
			// Other property names go to the current row; an unknown name throws from GetValue.
			return this.GetCurrentValue(new TableViewColumn(propertyName));
		}

		/// <summary>
		/// Sets the value associated with a property.
		/// </summary>
		/// <param name="propertyName">name of the property</param>
		/// <param name="newValue">value to associate</param>
		/// <param name="source">The source through which this property should be accessed.</param>
		/// <exception cref="NotImplementedException">Always.</exception>
		[MemberVisibility(MemberVisibilityLevel.Abstracted)]
		public void SetPropertyValue(string propertyName,object newValue,string source)
		{
			// All dynamic properties are read-only.
			throw new NotImplementedException("TableView does not support writeable properties.");
		}

		/// <summary>
		/// Called after the deserialization of the component is complete.
		/// </summary>
		/// <param name="sender"></param>
		public void OnDeserializationComplete(object sender)
		{
			// Sited outside build mode, the table and the dynamic members are refreshed from the
			// provider once deserialization has finished.
			if (this.Site != null && !ComponentSite.InBuildMode(this))
			{
			    this.Table = TableView.GetTableFromProvider(mTableProvider,this.Site);
				GenerateDynamicMembers();
			}
		}

		/// <summary>
		/// Called before fixup phase.
		/// </summary>
		public void OnBeforeFixups()
		{
			//If the table is null and we are not in design mode, we need to load it from the TableSchema
			if (this.Table == null)
			{
				// At run time with no table yet, the table is rebuilt from the stored schema so
				// its columns exist when fixups run; TableSchema returns mSchema here because
				// Table is null.
				if (this.Site!=null && !this.Site.DesignMode)
					this.Table = GetTableFromSchema(this.TableSchema);
			}
		}

		/// <summary>
		/// Called after fixup phase.
		/// </summary>
		public void OnAfterFixups()
		{
		}
		
		#endregion
	}
	
	/// <summary>
	/// Defines a column in a TableView
	/// </summary>
	[TypeConverter(typeof(TableViewColumnConverter))]
	public class TableViewColumn
	{
		/// <summary>
		/// Column name used by the GetValue overloads to find a column by name; it defaults to an
		/// empty string.
		/// </summary>
		private string mColumnName=string.Empty;

		/// <summary>
		/// Constructs a new instance
		/// </summary>
		public TableViewColumn()
			:base()
		{}

		/// <summary>
		/// Constructs a new instance
		/// </summary>
		/// <param name="columnName">values of the column name</param>
		public TableViewColumn(string columnName)
		{
			// Stores the name as given, including null.
			this.mColumnName = columnName;
		}

		/// <summary>
		/// Gets or sets the value of the column name
		/// </summary>
		public string ColumnName
		{
			// Read when looking up the column's index in the table.
			get{ return this.mColumnName;}
			// Setting the name changes which column later lookups choose.
			set{ this.mColumnName = value;}
		}

		/// <summary>
		/// Overriden.  Output name of the column.
		/// </summary>
		public override string ToString()
		{
			// Returns the column name as the display text.
			return this.mColumnName;
		}
	}
}
