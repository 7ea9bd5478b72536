/*
 * Wraps one Windows event log and source: it registers the source on first use and holds an open
 * System.Diagnostics.EventLog handle for writes. The size, overflow and retention settings are
 * cached in fields at construction. An attached instance reads and writes these settings on the
 * live log and falls back to the cache when that fails, while a detached instance only touches the
 * cache. Each write must pass an enabled flag and a level filter before it reaches the log.
 * DeleteLog and Dispose release the handle, after which writes do nothing.
 */
using System;
using MSDIAGNOSTICS = System.Diagnostics;
namespace RaltaRix.Services {
  public class EventLogInstance : ICloneable, IDisposable {
    public const string DEFAULT_MACHINE_NAME = ".";
    public const int DEFAULT_RETENTION_DAYS = 7;
    /// <summary>
    /// CanLog passes every type whose numeric value is at or below this one, so FailureAudit (16),
    /// the highest of the standard entry types, lets every entry type through by default.
    /// </summary>
    public const MSDIAGNOSTICS.EventLogEntryType DEFAULT_LOG_LEVEL = MSDIAGNOSTICS.EventLogEntryType.FailureAudit;
    public const long DEFAULT_EVENT_LOG_SIZE_KB = 512;
    public const MSDIAGNOSTICS.OverflowAction DEFAULT_OVERFLOW_ACTION = MSDIAGNOSTICS.OverflowAction.OverwriteOlder;
    /// <summary>
    /// These bounds are enforced by ValidateRetentionProperties on the retention period, but only
    /// while the overflow action is OverwriteOlder.
    /// </summary>
    private const int MIN_RETENTION_DAYS = 1;
    private const int MAX_RETENTION_DAYS = 365;
    private const string EVENT_LOG_INITIALIZED_MSG = "RaltaRix event log interface initialized";
    /// <summary>
    /// This is null after DeleteLog or Dispose. WriteLog, ClearLog and the property accessors all
    /// check it before use.
    /// </summary>
    private MSDIAGNOSTICS.EventLog mLog = null;
    private bool mEnabled = true;
    private string mLogName = string.Empty;
    private string mSource = string.Empty;
    private string mMachineName = DEFAULT_MACHINE_NAME;
    private MSDIAGNOSTICS.EventLogEntryType mLogLevel = DEFAULT_LOG_LEVEL;
    /// <summary>
    /// Cached copies of the log's settings. They are the only source for a detached instance, and
    /// the fallback for an attached one when the live read or write fails.
    /// </summary>
    private long mMaximumKilobytes;
    private MSDIAGNOSTICS.OverflowAction mOverflowAction;
    private int mRetentionDays;
    /// <summary>
    /// Only the two constructors taking a detached flag set this. A detached instance still opens
    /// the log and can write entries, but its size, overflow and retention settings never reach the
    /// log.
    /// </summary>
    private readonly bool mDetached;
    private bool mDeleted;
    public EventLogInstance(string logName, string source) :this(logName, source, DEFAULT_MACHINE_NAME) {
    }
    public EventLogInstance(string logName, string source, string machineName) :this(new EventLogDescriptor(logName, source, machineName)) {
    }
    public EventLogInstance(string logName, string source, string machineName, bool detached) :this(logName, source, machineName) {
      this.mDetached = detached;
    }
    public EventLogInstance(EventLogDescriptor descriptor, bool detached) :this(descriptor) {
      this.mDetached = detached;
    }
    /// <summary>
    /// The source is registered and the log opened before any settings are read. Any exception that
    /// CreateOrAttachToEventLog rethrows therefore aborts construction.
    /// </summary>
    public EventLogInstance(EventLogDescriptor descriptor) {
      // A null descriptor is rejected with ArgumentException, not ArgumentNullException.
      if (descriptor == null) {
        throw new ArgumentException("Descriptor is null", "descriptor");
      }
      this.mLogName = descriptor.LogName;
      this.mSource = descriptor.Source;
      this.mMachineName = descriptor.MachineName;
      this.mLog = CreateOrAttachToEventLog(this.mLogName, this.mSource, this.mMachineName);
      //initialize the properties 
      try {
        // These values are read from the live log, possibly on another machine. If any read
        // throws, the failure is discarded and the remaining fields keep their type defaults, so
        // construction still succeeds.
        this.mMaximumKilobytes = this.mLog.MaximumKilobytes;
        this.mOverflowAction = this.mLog.OverflowAction;
        this.mRetentionDays = this.mLog.MinimumRetentionDays;
      }
      catch (Exception ex) {
      }
    }
    public bool Detached {
      get {
        return this.mDetached;
      }
    }
    public MSDIAGNOSTICS.EventLog EventLog {
      get {
        return this.mLog;
      }
    }
    public string Name {
      get {
        return this.mLogName;
      }
    }
    public string Source {
      get {
        return this.mSource;
      }
    }
    public string MachineName {
      get {
        return this.mMachineName;
      }
    }
    /// <summary>
    /// A new descriptor is built on every read. After DeleteLog it holds empty log and source names
    /// and the local machine name.
    /// </summary>
    public EventLogDescriptor Descriptor {
      get {
        return new EventLogDescriptor(this.mLogName, this.mSource, this.mMachineName);
      }
    }
    public bool Enabled {
      get {
        return this.mEnabled;
      }
      set {
        this.mEnabled = value;
      }
    }
    public bool Deleted {
      get {
        return this.mDeleted;
      }
    }
    public MSDIAGNOSTICS.EventLogEntryType LogLevel {
      get {
        return this.mLogLevel;
      }
      set {
        this.mLogLevel = value;
      }
    }
    /// <summary>
    /// An attached read goes to the live log; if that throws, the exception is published and the
    /// cached value is returned. A write always updates the cache, even when pushing the value to
    /// the log fails, so a later failing read still returns the last value set.
    /// </summary>
    public long MaximumKilobytes {
      get {
        if (this.mDetached) {
          return this.mMaximumKilobytes;
        }
        long result;
        if (this.mLog != null) {
          try {
            result = this.mLog.MaximumKilobytes;
          }
          catch (Exception ex) {
            RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
            result = this.mMaximumKilobytes;
          }
        }
        else {
          return this.mMaximumKilobytes;
        }
        return result;
      }
      set {
        if (this.mDetached) {
          this.mMaximumKilobytes = value;
          return;
        }
        if (this.mLog != null) {
          try {
            this.mLog.MaximumKilobytes = value;
          }
          catch (Exception ex) {
            RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
          }
          this.mMaximumKilobytes = value;
        }
        else {
          this.mMaximumKilobytes = value;
        }
      }
    }
    /// <summary>
    /// Reads follow the same live-then-cache pattern as MaximumKilobytes. The setter stores the
    /// value and then lets ValidateRetentionProperties correct and apply it, so the stored value
    /// can differ from the one assigned.
    /// </summary>
    public int MinimumRetentionDays {
      get {
        if (this.mDetached) {
          return this.mRetentionDays;
        }
        int result;
        if (this.mLog != null) {
          try {
            result = this.mLog.MinimumRetentionDays;
          }
          catch (Exception ex) {
            RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
            result = this.mRetentionDays;
          }
        }
        else {
          return this.mRetentionDays;
        }
        return result;
      }
      set {
        this.mRetentionDays = value;
        ValidateRetentionProperties();
      }
    }
    /// <summary>
    /// Setting the action also rewrites the retention days. Switching to OverwriteAsNeeded stores 0
    /// days; switching back to OverwriteOlder while 0 is stored resets the days to 7.
    /// </summary>
    public MSDIAGNOSTICS.OverflowAction OverflowAction {
      get {
        if (this.mDetached) {
          return this.mOverflowAction;
        }
        MSDIAGNOSTICS.OverflowAction result;
        if (this.mLog != null) {
          try {
            result = this.mLog.OverflowAction;
          }
          catch (Exception ex) {
            RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
            result = this.mOverflowAction;
          }
        }
        else {
          return this.mOverflowAction;
        }
        return result;
      }
      set {
        this.mOverflowAction = value;
        ValidateRetentionProperties();
      }
    }
    /// <summary>
    /// Every overload writes only when a handle is open, the entry type passes CanLog and the
    /// instance is enabled. A failed write is published rather than thrown, and this overload
    /// reports it under EventIdentity.UNKNOWN.
    /// </summary>
    public void WriteLog(string eventMessage, MSDIAGNOSTICS.EventLogEntryType eventType) {
      if (this.mLog != null && CanLog(eventType) && this.mEnabled) {
        try {
          this.mLog.WriteEntry(eventMessage, eventType);
        }
        catch (Exception ex) {
          WriteLogExceptionHandler(ex, (int) EventIdentity.UNKNOWN);
        }
      }
    }
    /// <summary>
    /// The caller's eventId is handed to the failure handler, which uses it to decide whether to
    /// publish.
    /// </summary>
    public void WriteLog(string eventMessage, MSDIAGNOSTICS.EventLogEntryType eventType, int eventId) {
      if (this.mLog != null && CanLog(eventType) && this.mEnabled) {
        try {
          this.mLog.WriteEntry(eventMessage, eventType, eventId);
        }
        catch (Exception ex) {
          WriteLogExceptionHandler(ex, eventId);
        }
      }
    }
    public void WriteLog(string eventMessage, MSDIAGNOSTICS.EventLogEntryType eventType, int eventId, short categoryId) {
      if (this.mLog != null && CanLog(eventType) && this.mEnabled) {
        try {
          this.mLog.WriteEntry(eventMessage, eventType, eventId, categoryId);
        }
        catch (Exception ex) {
          WriteLogExceptionHandler(ex, eventId);
        }
      }
    }
    public void WriteLog(string eventMessage, MSDIAGNOSTICS.EventLogEntryType eventType, int eventId, short categoryId, byte[] rawData) {
      if (this.mLog != null && CanLog(eventType) && this.mEnabled) {
        try {
          this.mLog.WriteEntry(eventMessage, eventType, eventId, categoryId, rawData);
        }
        catch (Exception ex) {
          WriteLogExceptionHandler(ex, eventId);
        }
      }
    }
    /// <summary>
    /// Clear is not wrapped in a try, so exceptions from the log reach the caller.
    /// </summary>
    public void ClearLog() {
      if (this.mLog != null) {
        this.mLog.Clear();
      }
    }
    /// <summary>
    /// Unregisters the source, then deletes the log itself only if it exists and is not
    /// Application, Security or System (compared case-insensitively). Deleted becomes true only
    /// when the log is removed. The handle is then closed and every field reset, leaving the
    /// instance disabled. Exceptions from the static EventLog calls propagate to the caller.
    /// </summary>
    public void DeleteLog() {
      if (MSDIAGNOSTICS.EventLog.SourceExists(this.mSource, this.mMachineName)) {
        MSDIAGNOSTICS.EventLog.DeleteEventSource(this.mSource, this.mMachineName);
      }
      if (string.Compare(this.mLogName, "Application", StringComparison.InvariantCultureIgnoreCase) != 0 && string.Compare(this.mLogName, "Security", StringComparison.InvariantCultureIgnoreCase) != 0 && string.Compare(this.mLogName, "System", StringComparison.InvariantCultureIgnoreCase) != 0 && MSDIAGNOSTICS.EventLog.Exists(this.mLogName, this.mMachineName)) {
        MSDIAGNOSTICS.EventLog.Delete(this.mLogName, this.mMachineName);
        mDeleted = true;
      }
      if (this.mLog != null) {
        this.mLog.Close();
        this.mLog = null;
      }
      SetDefaults();
    }
    /// <summary>
    /// Building the copy runs the full constructor, so the source is checked or registered again
    /// and a new handle is opened. The settings the constructor just read are then replaced with
    /// this instance's cached values, not values from the live log.
    /// </summary>
    public EventLogInstance DetachedCopy() {
      EventLogInstance copy = new EventLogInstance(Descriptor, true);
      copy.mEnabled = mEnabled;
      copy.mLogLevel = mLogLevel;
      copy.mMaximumKilobytes = mMaximumKilobytes;
      copy.mOverflowAction = mOverflowAction;
      copy.mRetentionDays = mRetentionDays;
      return copy;
    }
    /// <summary>
    /// Resets identity and settings to the class defaults and turns logging off; DeleteLog is its
    /// only caller.
    /// </summary>
    private void SetDefaults() {
      this.mLogName = string.Empty;
      this.mSource = string.Empty;
      this.mMachineName = DEFAULT_MACHINE_NAME;
      this.mLogLevel = DEFAULT_LOG_LEVEL;
      this.mMaximumKilobytes = DEFAULT_EVENT_LOG_SIZE_KB;
      this.mOverflowAction = DEFAULT_OVERFLOW_ACTION;
      this.mRetentionDays = DEFAULT_RETENTION_DAYS;
      this.mEnabled = false;
    }
    private static void WriteLogExceptionHandler(Exception ex, int eventIdentity) {
      if (eventIdentity != (int) EventIdentity.MISSING_PDB_FILE) { // BUG-37450 don't log this exception since it was already reported as a warning
        RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
      }
    }
    /// <summary>
    /// Keeps retention consistent with the overflow action. With OverwriteOlder, a value outside 1
    /// to 365 becomes 7 (for example, 400 becomes 7) and the result is false; with any other action
    /// the retention is forced to 0. An attached instance then applies both values in one
    /// ModifyOverflowPolicy call, and a failure there is published and also returns false.
    /// </summary>
    private bool ValidateRetentionProperties() {
      bool success = true;
      if (mOverflowAction == MSDIAGNOSTICS.OverflowAction.OverwriteOlder) {
        if (mRetentionDays < MIN_RETENTION_DAYS || mRetentionDays > MAX_RETENTION_DAYS) {
          mRetentionDays = DEFAULT_RETENTION_DAYS;
          success = false;
        }
      }
      else {
        mRetentionDays = 0;
      }
      if (this.mLog != null && !this.mDetached) {
        try {
          mLog.ModifyOverflowPolicy(mOverflowAction, mRetentionDays);
        }
        catch (Exception ex) {
          RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
          success = false;
        }
      }
      return success;
    }
    /// <summary>
    /// Compares the entry types by numeric value. With LogLevel set to Warning (2), Error (1) and
    /// Warning pass, while Information (4) and the audit types (8, 16) are dropped.
    /// </summary>
    private bool CanLog(MSDIAGNOSTICS.EventLogEntryType eventType) {
      if (eventType <= mLogLevel) {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Registers the source against logName when it is not yet registered; a SecurityException from
    /// that step is published and swallowed. A source already bound to a different log raises an
    /// ArgumentException, which the inner catch publishes and swallows, so the EventLog is still
    /// opened with the requested name. Any other failure is published and rethrown to the
    /// constructor.
    /// </summary>
    private MSDIAGNOSTICS.EventLog CreateOrAttachToEventLog(string logName, string source, string machineName) {
      MSDIAGNOSTICS.EventLog result = null;
      try {
        try {
          //brute force (this method will throw if something goes wrong
          if (!MSDIAGNOSTICS.EventLog.SourceExists(source, machineName)) {
            MSDIAGNOSTICS.EventSourceCreationData eventSource = new MSDIAGNOSTICS.EventSourceCreationData(source, logName);
            // This uses the field rather than the machineName argument; the constructor assigns
            // the field the same value before calling.
            eventSource.MachineName = this.mMachineName;
            MSDIAGNOSTICS.EventLog.CreateEventSource(eventSource);
          }
        }
        catch (System.Security.SecurityException se) {
          RaltaRix.Diagnostics.Diagnostic.PublishException(se, null);
        }
        try {
          //will throw if the source is already registered on another log
          //check that the registered event log aligns with the requsted event log name
          string registeredEventLogName = MSDIAGNOSTICS.EventLog.LogNameFromSourceName(source, machineName);
          if (string.Compare(registeredEventLogName, logName, StringComparison.InvariantCultureIgnoreCase) != 0) {
            string strLogicalException = string.Format("The source '{0}' is already registered on event log '{1}'.  An event log instance with the requested event log name '{2}' and source '{0}' cannot be created.  Please specify a different source name and retry.", source, registeredEventLogName, logName);
            throw new ArgumentException(strLogicalException);
          }
        }
        catch (Exception ex) {
          RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
        }
        result = new MSDIAGNOSTICS.EventLog(logName, machineName, source);
      }
      catch (Exception ex) {
        result = null;
        RaltaRix.Diagnostics.Diagnostic.PublishException(ex, null);
        throw;
      }
      return result;
    }
    /// <summary>
    /// Unlike DetachedCopy, the clone is attached. It copies the enabled flag, level, overflow
    /// action and retention, while its size limit comes from the live log read in its own
    /// constructor.
    /// </summary>
    public object Clone() {
      EventLogInstance clone = new EventLogInstance(this.mLogName, this.mSource, this.mMachineName);
      clone.mEnabled = this.mEnabled;
      clone.mOverflowAction = this.mOverflowAction;
      clone.mRetentionDays = this.mRetentionDays;
      clone.mLogLevel = this.mLogLevel;
      return clone;
    }
    /// <summary>
    /// When the handle is already null, Close throws inside the try and the exception is swallowed.
    /// A second Dispose, or one after DeleteLog, therefore has no effect.
    /// </summary>
    public void Dispose() {
      try {
        this.mLog.Close();
        this.mLog = null;
      }
      catch (Exception ex) {
      }
    }
  }
}
