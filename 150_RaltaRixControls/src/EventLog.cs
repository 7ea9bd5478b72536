/*
 * Wraps a registered event log instance as a site-hosted component, so automation can write
 * entries to the operating system event log and read the log back as a DataTable. Configuration is
 * held in fields until deserialization completes. OnDeserializationComplete then fetches the
 * logging and notification services from the site and registers the instance. After that, changing
 * the log name, source or machine name re-registers it, and the metric setters push their values
 * straight to the live instance. Every write, clear, delete and table request does nothing, or
 * returns null, while no instance is registered.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using RaltaRix.Design;
using RaltaRix.Messaging;
using System.Windows.Forms.Design;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix;
using System.Reflection;
namespace RaltaRix.Controls
{
	
	/// <summary>
	/// This component allows for attaching event log instances to the 
	/// Automation
	/// </summary>
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	[DefaultConnectableMember("WriteLog", MemberTypes.Method)]
	[StartingMember("WriteLog", MemberTypes.Method)]
	[System.Drawing.ToolboxBitmap(typeof(DiagnosticsLog), "DiagnosticsLog.bmp")]
	public class EventLog : System.ComponentModel.Component, IPostDeserialization, ITableProvider
	{
	
		/// <summary>
		/// Constructs the instance
		/// </summary>
		public EventLog()
		{
			// Starts in deserializing mode, so property assignments made while the designer loads
			// the component only store values and register nothing until OnDeserializationComplete
			// runs.
			this.mDeserializing = true;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

	
		/// <summary>
		/// Constructs the instance
		/// </summary>
		public EventLog(System.ComponentModel.IContainer container)
		{
			this.mDeserializing = true;
			// Adding the component to the container gives it the Site that
			// OnDeserializationComplete later queries for services.
			container.Add(this);
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region event log instance registration
		/// <summary>
		/// Format arguments are, in order, log name, source and machine name, matching the
		/// String.Format call in RegisterEventLogInstance.
		/// </summary>
		private const string EVENT_LOG_MSG = "Error:  Could not connect to, or create event log with name: {0} source {1} and machine {2}";
		private const string EVENT_LOG_CAPTION = "Event Log Error";
		/// <summary>
		/// Stays null in design mode, in build mode and when there is no site, because only
		/// OnDeserializationComplete assigns it; while it is null, registration is skipped.
		/// </summary>
		private IEventLoggingService mEventLoggingService;
		/// <summary>
		/// Null whenever registration has not happened, returned null or threw; every operation
		/// that uses it checks for null first.
		/// </summary>
		private EventLogInstance mLogInstance;
		private EventLogDescriptor mLogDescriptor;
		private string mLogName = "OS_AUTOMATION";
		private EventLogEntryType mEventType = EventLogEntryType.Information;
		private bool mEnabled = true;
		private string mSource = BrandingResourceManager.GetProductNameBase();
		private string mMachineName = ".";
		private EventLogEntryType mLogLevel = EventLogEntryType.FailureAudit;
		private long mMaximumKilobytes = 512;
		private int mMinimumRetentionDays = 7;
		private OverflowAction mOverflowAction = OverflowAction.OverwriteOlder;
		private INotificationService mNotificationService;
		/// <summary>
		/// True from construction until OnDeserializationComplete; while set,
		/// RegisterEventLogInstance returns without doing anything.
		/// </summary>
		private bool mDeserializing;
		
		/// <summary>
		/// Gets/sets the name of the event log for logging events to.
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
		[Category("Identity"), Description("Gets/sets the name of the event log for logging events to.")]
		[Editor("RaltaRix.Controls.Design.EventLogSelectionEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
		public string LogName
		
		{
			set 
			{
				// The comparison ignores case, so changing "Application" to "application" keeps
				// the current instance and does not re-register. A null value compares unequal to
				// a non-null name and is stored.
				if (String.Compare(value, mLogName, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					mLogName = value;
					this.RegisterEventLogInstance();
				} //END IF
			}
			get {return mLogName;}
		}
	
		/// <summary>
		/// Gets/sets the source used for logging events from this component
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
		[Category("Identity"), Description("Gets/sets the source used for logging events from this component")]
		[Editor("RaltaRix.Controls.Design.EventLogSelectionEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
		public string Source
		
		{
			set 
			{
				if (String.Compare(value, mSource, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					mSource = value;
					this.RegisterEventLogInstance();
				} //END IF
			}
			get {return mSource;}
		}
	
		/// <summary>
		/// Gets/sets the name of the computer to log event to.  By default this is the 
		/// local machine (.)
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Private),
         DefaultValue(".")]
		[Category("Identity"), Description("Gets/sets the name of the computer to log event to.  By default this is the local machine (.)")]
		public string MachineName
		
		{
			set 
			{
				if (String.Compare(value, mMachineName, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					mMachineName = value;
					this.RegisterEventLogInstance();
				} //END IF
			}
			get {return mMachineName;}
		}

		/// <summary>
		/// Sets the default event type used when logging event messages if
		/// the event type is not specified
		/// </summary>
		[DefaultValue(EventLogEntryType.Information)]
		[Category("Behavior"), Description("Sets the default event type used when logging event messages if the event type is not specified")]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		public EventLogEntryType EventType
		{
			// Only read by the single-argument WriteLog overload; it is not pushed to the
			// registered instance.
			set{mEventType = value;}
			get{return mEventType;}
		}
	
		/// <summary>
		/// Toggles the event logging on or off from this component
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Category("Behavior"), Description("Toggles the event logging on or off from this component")]
		[DefaultValue(true)]
		public bool Enabled
		{
			set	
			{
				mEnabled = value;
				// Enabled and LogLevel are pushed to the instance on every assignment, even an
				// unchanged one, unlike the metric setters below, which forward only on change.
				if(mLogInstance != null)
				{
					mLogInstance.Enabled = mEnabled;
				}//END IF
			}
			get{return mEnabled;}
		}
		
		/// <summary>
		/// Gets/sets the minimum severity of log entry type which gets 
		/// logged to the event log
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Category("Behavior"), Description("Gets/sets the minimum severity of log entry type which gets logged to the event log")]
		[DefaultValue(EventLogEntryType.FailureAudit)]
		public EventLogEntryType LogLevel
		{
			set
			{
				mLogLevel = value;
				if(mLogInstance != null)
				{
					mLogInstance.LogLevel = mLogLevel;
				}//END IF
			}
			get{return mLogLevel;}
		}
		
		/// <summary>
		/// Gets/sets the maximum event log size in kilobytes
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Category("Event Log Metrics"), Description("Gets/sets the maximum event log size in kilobytes")]
		[DefaultValue(512L)]
		public long MaximumKilobytes
		{
			set
			{
				// Before registration the new size is only stored; RegisterEventLogInstance copies
				// it to the instance once one exists.
				if(value != mMaximumKilobytes)
				{
					mMaximumKilobytes = value;
					if(mLogInstance != null)
					{
						mLogInstance.MaximumKilobytes = mMaximumKilobytes;
					}//END IF
				}//END IF
			}
			get{return mMaximumKilobytes;}
		}

		/// <summary>
		/// Gets/sets the number of days to retain entries in the event log.
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Category("Event Log Metrics"), Description("Gets/sets the number of days to retain entries in the event log.")]
		[DefaultValue(7)]
		public int MinimumRetentionDays
		{
			set
			{
				if(value != mMinimumRetentionDays)
				{
					mMinimumRetentionDays = value;
					if(mLogInstance != null)
					{
						mLogInstance.MinimumRetentionDays = mMinimumRetentionDays;
					}//END IF
				}//END IF
			}
			get{return mMinimumRetentionDays;}
		}

		/// <summary>
		/// Gets/sets the configured behavior for storing new entries 
		/// when the the event log reaches its maximum log file size. 
		/// </summary>
		[Category("Event Log Metrics"), Description("Gets/sets the configured behavior for storing new entries when the event log reaches its maximum log file size.")]
		[DefaultValue(OverflowAction.OverwriteOlder)]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		public OverflowAction OverflowAction
		{
			set
			{
				if(value != mOverflowAction)
				{
					mOverflowAction = value;
					if(mLogInstance != null)
					{
						mLogInstance.OverflowAction = mOverflowAction;
					}//END IF
				}//END IF
			}
			get{return mOverflowAction;}
		}
		
		//Used to auto-register the event log
		private void RegisterEventLogInstance()
		{
			// Both guards must pass. The service exists only after deserialization at run time,
			// and the flag clears only in OnDeserializationComplete, so the setters never register
			// during loading.
			if(mEventLoggingService != null)
			{
				if(!mDeserializing)
				{	
					// A fresh descriptor is built from the current identity each time, so a name,
					// source or machine change produces a separate registration rather than
					// altering the old one.
					mLogDescriptor = new EventLogDescriptor(this.mLogName, 
															this.mSource,
															this.mMachineName);
					try
					{
						// Whatever happens, this replaces the previous instance reference; on
						// failure the component is left with no instance rather than the old one.
						mLogInstance = mEventLoggingService.RegisterLogInstance(mLogDescriptor, false, true);
						if(mLogInstance == null)
						{
							if(mNotificationService != null)
							{
								mNotificationService.ShowError(String.Format(
									EVENT_LOG_MSG, mLogName, mSource, mMachineName), EVENT_LOG_CAPTION);
							}//END IF
						}
						else
						{
							// Settings made before registration live only in fields, so they are
							// all copied onto the new instance here; without this step it would
							// ignore the configured level, size, overflow and retention.
							mLogInstance.LogLevel = mLogLevel;
							mLogInstance.Enabled = mEnabled;
							mLogInstance.MaximumKilobytes = mMaximumKilobytes;
							mLogInstance.OverflowAction = mOverflowAction;
							mLogInstance.MinimumRetentionDays = mMinimumRetentionDays;
						}//END IF
					}
					catch(Exception ex)
					{
						// Clears the reference so a half-registered instance is never used, then
						// reports the exception instead of letting it escape to the property
						// setter that triggered it.
						mLogInstance = null;
						if(mNotificationService != null)
						{
							mNotificationService.ShowException(ex, EVENT_LOG_CAPTION);
						}//END IF
					}//END TRY
				}//END IF
			}//END IF
		}
		#endregion
		
		#region event log methods
		
		/// <summary>
		/// Gets the current name of the event log
		/// </summary>
		/// <returns>String</returns>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Gets the current name of the event log")]
		public string GetLogName()
		{
			return this.mLogName;
		}
		
		/// <summary>
		/// Gets the current source assigned to the event log component
		/// </summary>
		/// <returns>String</returns>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Gets the current source assigned to the event log component")]
		public string GetSource()
		{
			return this.mSource;
		}

		/// <summary>
		/// Gets the current machine name assigned to the event log component.
		/// </summary>
		/// <returns>String</returns>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Gets the current machine name assigned to the event log component.")]
		public string GetMachineName()
		{
			return this.mMachineName;
		}

		/// <summary>
		/// Sets the identifying properties on event log.  This can be used to create a new event log.
		/// </summary>
		/// <param name="logName"></param>
		/// <param name="source"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Sets the identifying properties on event log.  This can be used to create a new event log.")]
		public void SetEventLogIdentity(string logName, string source)
		{
			// Uses "." so the two-argument form always targets the local machine.
			this.SetEventLogIdentity(logName, source, ".");
		}

		/// <summary>
		/// Sets the identifying properties on event log.  This can be used to create a new event log.
		/// </summary>
		/// <param name="logName"></param>
		/// <param name="source"></param>
		/// <param name="machineName"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Sets the identifying properties on event log.  This can be used to create a new event log.")]
		public void SetEventLogIdentity(string logName, string source, string machineName)
		{
			// Re-registers once when any of the three values differs, ignoring case, rather than
			// once per value as separate property assignments would.
			if (String.Compare(logName, mLogName, StringComparison.InvariantCultureIgnoreCase) != 0 ||
                String.Compare(source, mSource, StringComparison.InvariantCultureIgnoreCase) != 0 ||
                String.Compare(machineName, mMachineName, StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				mLogName = logName;
				mSource = source;
				mMachineName = machineName;
				this.RegisterEventLogInstance();
			} //END IF
		}

		/// <summary>
		/// Logs event to event log
		/// </summary>
		/// <param name="eventMessage"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Description("Logs event to event log")]
		public void WriteLog(string eventMessage)
		{
			if(this.mLogInstance != null)
			{
				// Uses the component's EventType default; if the instance was never registered,
				// the message is dropped without error.
				this.mLogInstance.WriteLog(eventMessage, this.mEventType);
			}//END IF
		}

		/// <summary>
		/// Logs event to event log
		/// </summary>
		/// <param name="eventMessage"></param>
		/// <param name="eventType"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Description("Logs event to event log")]
		public void WriteLog(string eventMessage, EventLogEntryType eventType)
		{
			if(this.mLogInstance != null)
			{
				this.mLogInstance.WriteLog(eventMessage, eventType);
			}//END IF
		}

		/// <summary>
		/// Logs event to event log
		/// </summary>
		/// <param name="eventMessage"></param>
		/// <param name="eventType"></param>
		/// <param name="eventId"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Description("Logs event to event log")]
		public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId)
		{
			if(this.mLogInstance != null)
			{
				this.mLogInstance.WriteLog(eventMessage, eventType, eventId);
			}//END IF
		}

		/// <summary>
		/// Logs event to event log
		/// </summary>
		/// <param name="eventMessage"></param>
		/// <param name="eventType"></param>
		/// <param name="eventId"></param>
		/// <param name="categoryId"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Description("Logs event to event log")]
		public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, int categoryId)
		{
			if(this.mLogInstance != null)
			{
				// categoryId is narrowed to short before it is forwarded.
				this.mLogInstance.WriteLog(eventMessage, eventType, eventId, (short)categoryId);
			}//END IF
		}

		/// <summary>
		/// Logs event to event log
		/// </summary>
		/// <param name="eventMessage"></param>
		/// <param name="eventType"></param>
		/// <param name="eventId"></param>
		/// <param name="categoryId"></param>
		/// <param name="rawData"></param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		[Description("Logs event to event log")]
		public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, int categoryId, byte[] rawData)
		{
			if(this.mLogInstance != null)
			{
				// The raw data array is passed through unchanged along with the narrowed category.
				this.mLogInstance.WriteLog(eventMessage, eventType, eventId, (short)categoryId, rawData);
			}//END IF
		}
		
		/// <summary>
		/// Deletes the current event log
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Deletes the current event log")]
		public void DeleteLog()
		{
			if(this.mLogInstance != null)
			{
				this.mLogInstance.DeleteLog();
			}//END IF			
		}

		/// <summary>
		/// Clears the current event log
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Hidden)]
		[Description("Clears the current event log")]
		public void ClearLog()
		{
			if(this.mLogInstance != null)
			{
				this.mLogInstance.ClearLog();
			}//END IF
		}
		#endregion
		#region IPostDeserialization Members

		/// <summary>
		/// Called after the designer is fully deserialized.  This allows the component to do any work dependent on
		/// services or state on the design surface.
		/// </summary>
		/// <param name="sender">The sender.</param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
		public void OnDeserializationComplete(object sender)
		{
			// Services are resolved only at run time. In design or build mode the services stay
			// null, so the RegisterEventLogInstance call below returns without registering
			// anything.
			if(this.Site != null && !this.Site.DesignMode && !ComponentSite.InBuildMode(this))
			{
				this.mEventLoggingService = this.Site.GetService(typeof(IEventLoggingService)) as IEventLoggingService;
				if(this.mEventLoggingService == null)
				{
					// Throws out of deserialization completion, leaving mDeserializing true and no
					// instance registered.
					throw new ServiceNotAvailableException(typeof(IEventLoggingService));
				}//END IF
				this.mNotificationService = this.Site.GetService(typeof(INotificationService)) as INotificationService;
				if(this.mNotificationService == null)
				{
					throw new ServiceNotAvailableException(typeof(INotificationService));
				}//END IF
			}//END IF
			// The flag must be cleared before RegisterEventLogInstance, or that call would return
			// early and no instance would ever be created.
			this.mDeserializing = false;
			this.RegisterEventLogInstance();
		}

		#endregion
		/// <summary>
		/// Provides a DataTable of the event log entries in the current event log
		/// </summary>
		/// <returns>DataTable</returns>
		[Description("Provides a DataTable of the event log entries in the current event log"), MemberVisibility(TypeManagement.MemberVisibilityLevel.Public)]
		public DataTable GetTable()
		{
			// Returns null, not an empty table, when no instance is registered.
			return this.PrepareEventLogTableData();
		}

		#region Table Provider Implementation
		/// <summary>
		/// Provides table schema for event log table
		/// </summary>
		[ExtendedMetadata(true), Browsable(false)]
		[Description("Provides table schema for event log table"), MemberVisibility(MemberVisibilityLevel.Private)]
		public string TableSchema
		{
			get
			{
				// Builds a throwaway data set only to describe the schema; no entries are read.
				DataSet stubDataSet = this.InitializeData();
				return stubDataSet != null ? stubDataSet.GetXmlSchema() : String.Empty;
			}
		}


		private DataSet InitializeData()
		{
			// Column names match the EventLogEntry property names copied in
			// EventLogEntryToDataRow; adding a column here without filling it there leaves it
			// empty.
			DataSet dataSet = new DataSet("EventDataSet");
			DataTable eventLogTable = new DataTable("EventLogTable");
			
			// Columns added by name only get the default string type, so typed values such as the
			// times and the entry type are stored in string columns.
			eventLogTable.Columns.Add("Category");
			eventLogTable.Columns.Add("CategoryNumber");
			eventLogTable.Columns.Add("Data");
			eventLogTable.Columns.Add("EntryType");
			eventLogTable.Columns.Add("Index");
			eventLogTable.Columns.Add("InstanceId");
			eventLogTable.Columns.Add("MachineName");
			eventLogTable.Columns.Add("Message");
			eventLogTable.Columns.Add("Source");
			eventLogTable.Columns.Add("TimeGenerated");
			eventLogTable.Columns.Add("TimeWritten");
			eventLogTable.Columns.Add("UserName");

			dataSet.Tables.Add(eventLogTable);
			return dataSet;
		}
		
		private DataRow EventLogEntryToDataRow(DataTable dataTable, EventLogEntry entry)
		{
			// NewRow gives a detached row with this table's columns; the caller must add it to
			// Rows.
			DataRow row = dataTable.NewRow();
			row["Category"] = entry.Category;
			row["CategoryNumber"] = entry.CategoryNumber;
			row["Data"] = entry.Data;
			row["EntryType"] = entry.EntryType;
			row["Index"] = entry.Index;
			row["InstanceId"] = entry.InstanceId;
			row["MachineName"] = entry.MachineName;
			row["Message"] = entry.Message;
			row["Source"] = entry.Source;
			row["TimeGenerated"] = entry.TimeGenerated;
			row["TimeWritten"] = entry.TimeWritten;
			row["UserName"] = entry.UserName;
			return row;
		}

		private DataTable PrepareEventLogTableData()
		{	
			//Prepare the data
			if (this.mLogInstance != null)
			{	
				var dataSet = this.InitializeData();
				var dataTable = dataSet.Tables[0];
				dataTable.Rows.Clear();
				// Reads every entry of the instance's underlying EventLog in one pass, so a large
				// log produces a table of the same size.
				foreach(EventLogEntry entry in mLogInstance.EventLog.Entries)
				{
					dataTable.Rows.Add(this.EventLogEntryToDataRow(dataTable, entry));
				}
				// Returns the table, which still belongs to its new data set; callers get a fresh
				// table on each call.
				return dataTable;
			}
			return null;
		}
		#endregion Table Provider Implementation
		
		#region Component Designer Generated Code
		/// <summary>
		/// Holds designer-created subcomponents, created in InitializeComponent and released in
		/// Dispose.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose(bool disposing)
		{
			// The container is disposed only on explicit disposal, not during finalization.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion
	}
}
