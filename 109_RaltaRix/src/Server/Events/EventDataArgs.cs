/*
 * Holds one event's name, source, timestamps, identifiers, context timings, associated operation
 * ids and metadata, and converts it to and from an "Event" XML element. Every constructor that
 * reaches the protected parameterless constructor takes the next value of a process-wide sequence
 * counter, fills the user, process and session ids from static caches, and adds machine
 * environment metadata. Other constructors then set name, source, time and context, converting
 * timestamps to UTC. Serialize writes these values as attributes plus child nodes. Deserialize
 * reads them back, rebuilds the instance through the widest constructor and then overwrites the
 * fields those constructors cannot take.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;

namespace RaltaRix.Server.Events
{
    /// <summary>
    /// Contains serializable event data that can be used across AppDomains. 
    /// </summary>
    [Serializable]
    public class EventDataArgs : EventArgs, ISimpleSerialize<string>
    {
        // element/attribute names used for serializing/deserialing...
        #region attribute names
        private const string VALUE_ATTR = "value";
        /// <summary>
        /// These names are shared by Serialize and Deserialize, so renaming one changes the XML
        /// format and makes Deserialize unable to read XML written with the old name.
        /// </summary>
        private const string NAME_ATTR = "name";
        private const string ROOT_NODE = "Event";
        private const string EVENT_SOURCE_ATTR = "eventSource";
        private const string TIME_STAMP_ATTR = "timeStamp";
        private const string TIME_ZONE_ATTR = "timeZone";
        private const string EVENT_SEQUENCE_ATTR = "sequenceNumber";
        private const string EVENT_SESSION_ID_ATTR = "sessionId";
        private const string EVENT_PROCESS_ID_ATTR = "processId";
        private const string EVENT_USER_ID_ATTR = "userId";
        private const string EVENT_USER_EMAIL_ATTR = "UserEmail";
        private const string EVENT_OPERATION_ID_ATTR = "operationId";
        private const string ASSOCIATED_IDS_NODE = "AssociatedIds";
        private const string ID_ATTRIB = "id";
        private const string PROCESS_KEY_ATTR = "processKey";
        private const string PROCESS_NAME_ATTR = "processName";
        private const string PROCESS_STATE_ATTR = "processState";
        private const string CONTEXT_ID_ATTR = "contextId";
        private const string CONTEXT_KEY_ATTR = "contextKey";
        private const string START_TIME_ATTR = "startTime";
        private const string TIME_SINCE_START_ATTR = "timeSinceStart";
        private const string LAST_EVENT_NAME_ATTR = "lastEventName";
        private const string LAST_EVENT_TIME_ATTR = "lastEventTime";
        private const string TIME_SINCE_LAST_EVENT_ATTR = "timeSinceLastEvent";
        private const string METADATA_NODE = "Metadata";
        #endregion

        #region static members
        /// <summary>
        /// Static caches shared by every instance in the AppDomain: the session id is created on
        /// first use, and the user id is filled once a connection manager service supplies one.
        /// </summary>
        protected static Guid mInternalSessionId = Guid.Empty;
        protected static string mInternalUserId = string.Empty;
        #endregion
        /// <summary>
        /// Process-wide counter, advanced with Interlocked.Increment so concurrent constructors
        /// each get a distinct sequence number; the first event gets 1.
        /// </summary>
        protected static long mSafeEventSequence;
        /// <summary>
        /// Cached process id; 0 means it has not been read yet, so GetProcessId queries the process
        /// only while it is still 0.
        /// </summary>
        protected static int mInternalProcessId;

        #region member variables
        //-----------------------------------------------------------
        // GENERAL EVENT PROPERTIES
        protected readonly EventSource mEventSource;
        protected readonly string mEventName;
        protected readonly DateTime mEventTimeStamp;
        /// <summary>
        /// With binary serialization the TimeZoneInfo is skipped and arrives null, so only
        /// mTimeZoneName travels across the AppDomain boundary.
        /// </summary>
        [NonSerialized]
        protected readonly TimeZoneInfo mTimeZone;
        protected readonly string mTimeZoneName;
        /// <summary>
        /// Not readonly, because Deserialize overwrites it on the new instance with the value read
        /// from XML.
        /// </summary>
        protected long mEventSequenceNumber;
        protected int mProcessId;
        /// <summary>
        /// Filled by SetEventIdentifiers at construction; when still empty, the UserId getter tries
        /// again lazily.
        /// </summary>
        protected string mUserId = string.Empty;
        protected Guid mSessionId = Guid.Empty;
        protected Guid mOperationId = Guid.Empty;
        //-----------------------------------------------------------
        // CONTEXT PROPERTIES
        protected readonly Guid mContextIdentity = Guid.Empty;
        /// <summary>
        /// Context fields are readonly and set only by constructors; their defaults (MinValue,
        /// Zero, empty) are the values Serialize treats as "not set" and leaves out of the XML.
        /// </summary>
        protected readonly object mContextKey;
        protected readonly DateTime mContextStartTimeStamp = DateTime.MinValue;
        protected readonly TimeSpan mContextTimeSinceStart = TimeSpan.Zero;
        protected readonly string mContextLastEventName = string.Empty;
        protected readonly DateTime mContextLastEventTimeStamp = DateTime.MinValue;
        protected readonly TimeSpan mContextTimeSinceLastEvent = TimeSpan.Zero;
        /// <summary>
        /// Created with the instance; the copy constructor adds the source's ids, so the two lists
        /// do not share storage.
        /// </summary>
        protected readonly List<Guid> mAssociatedOperationIds = new List<Guid>();
        protected bool mAutomatedFlag;
        /// <summary>
        /// Every instance starts with an empty collection; constructors that take an EventMetadata
        /// replace it, discarding the environment entries the parameterless constructor added to
        /// this one.
        /// </summary>
        protected EventMetadata mMetadata = new EventMetadata();
        #endregion

        #region constructors
        /// <summary>
        /// Common start of most constructor chains: takes a sequence number, sets identifiers and
        /// adds environment metadata before the calling constructor assigns name, source and times.
        /// </summary>
        protected EventDataArgs()
        {
            // Increment returns the new value, so two threads constructing at once never see the
            // same number.
            mEventSequenceNumber = System.Threading.Interlocked.Increment(ref mSafeEventSequence);
            // try to set the event level identifiers
            SetEventIdentifiers();
            // add environment specific metadata
            AddEventEnvironmentMetadata();
        }

        /// <summary>
        /// Creates a new EventDataArgs instance.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventSource"></param>
        public EventDataArgs(string eventName, EventSource eventSource)
            : this()
        {
            // set event data
            mEventName = eventName;
            mEventSource = eventSource;
        }

        /// <summary>
        /// Creates a new EventDataArgs instance.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="timeZone"></param>
        /// <param name="eventSource"></param>
        /// <remarks>This constructor uses the <see cref="DateTime.UtcNow"/> property to assign the event 
        /// <see cref="DateTime"/>.</remarks>
        public EventDataArgs(string eventName, EventSource eventSource, TimeZoneInfo timeZone)
            : this(eventName, eventSource)
        {
            // set remaining properties
            mEventTimeStamp = DateTime.UtcNow;
            mTimeZone = timeZone;
            // GetTimeZoneName reads mEventTimeStamp, so the timestamp must be assigned first, as
            // the line above does; otherwise the DST check would run against DateTime's default
            // value.
            mTimeZoneName = GetTimeZoneName(timeZone);
        }

        /// <summary>
        /// Context timestamps here are stored exactly as passed, without UTC conversion, unlike the
        /// constructor that also takes an event timestamp.
        /// </summary>
        public EventDataArgs(string eventName, EventSource eventSource, TimeZoneInfo timeZone, Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName, DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent)
            : this(eventName, eventSource, timeZone)
        {
            // set the context data
            mContextIdentity = contextIdentity;
            mContextKey = contextKey;
            mContextStartTimeStamp = contextStartTimeStamp;
            mContextTimeSinceStart = contextTimeSinceStart;
            mContextLastEventName = contextLastEventName;
            mContextLastEventTimeStamp = contextLastEventTimeStamp;
            mContextTimeSinceLastEvent = contextTimeSinceLastEvent;
        }

        /// <summary>
        /// Chains through the four-argument constructor, so the event timestamp is converted to UTC
        /// before the context identity is set.
        /// </summary>
        public EventDataArgs(string eventName, EventSource eventSource, DateTime eventTimeStamp, TimeZoneInfo timeZone, Guid contextIdentity)
            : this(eventName, eventSource, eventTimeStamp, timeZone)
        {
            // set the context data
            mContextIdentity = contextIdentity;
        }

        /// <summary>
        /// Creates a new EventDataArgs instance
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventSource"></param>
        /// <param name="eventTimeStamp"></param>
        public EventDataArgs(string eventName, EventSource eventSource, DateTime eventTimeStamp, TimeZoneInfo timeZone)
            : this()
        {
            // set event data
            mEventName = eventName;
            mEventSource = eventSource;
            // set remaining properties
            mEventTimeStamp = AssignDateTimeUtc(eventTimeStamp);
            mTimeZone = timeZone;
            mTimeZoneName = GetTimeZoneName(timeZone);
        }

        /// <summary>
        /// Creates a new EventDataArgs instance
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventSource"></param>
        /// <param name="eventTimeStamp"></param>
        /// <param name="timeZone"></param>
        /// <param name="addEnvironmentMetadata">If true, the constructor will add additional <see cref="EventMetadata"/>
        /// to this instance related to the event environment (<see cref="EventEnvironment"/>).</param>
        public EventDataArgs(string eventName, EventSource eventSource, DateTime eventTimeStamp, TimeZoneInfo timeZone, bool addEnvironmentMetadata)
        {
            // Does not chain to the parameterless constructor, so it repeats its steps here,
            // letting the caller skip the environment metadata.
            mEventSequenceNumber = System.Threading.Interlocked.Increment(ref mSafeEventSequence);
            // try to set the event level identifiers
            SetEventIdentifiers();
            // add environment specific metadata
            if (addEnvironmentMetadata)
                AddEventEnvironmentMetadata();
            // set event data
            mEventName = eventName;
            mEventSource = eventSource;
            // set remaining properties
            mEventTimeStamp = AssignDateTimeUtc(eventTimeStamp);
            mTimeZone = timeZone;
            mTimeZoneName = GetTimeZoneName(timeZone);
        }

        /// <summary>
        /// Creates a new EventDataArgs instance
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventSource"></param>
        /// <param name="eventTimeStamp"></param>
        public EventDataArgs(string eventName, EventSource eventSource, DateTime eventTimeStamp, TimeZoneInfo timeZone, Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName, DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent)
            : this(eventName, eventSource, eventTimeStamp, timeZone, contextIdentity)
        {
            // set the context data
            mContextKey = contextKey;
            // Both context timestamps go through the same UTC conversion as the event timestamp;
            // MinValue is kept, so Serialize still omits them.
            mContextStartTimeStamp = AssignDateTimeUtc(contextStartTimeStamp);
            mContextTimeSinceStart = contextTimeSinceStart;
            mContextLastEventName = contextLastEventName;
            mContextLastEventTimeStamp = AssignDateTimeUtc(contextLastEventTimeStamp);
            mContextTimeSinceLastEvent = contextTimeSinceLastEvent;
        }

        public EventDataArgs(string eventName, string userId, EventSource eventSource,
            DateTime eventTimeStamp, TimeZoneInfo timeZone, Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
            DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, eventSource, eventTimeStamp, timeZone, contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent)
        {
            // Replaces the user id found by SetEventIdentifiers; an empty value here makes the
            // UserId getter look it up again on first read.
            mUserId = userId;
            // The passed collection becomes the event's metadata as-is, so environment entries are
            // present only if it already contains them.
            mMetadata = metadata;
        }

        public EventDataArgs(string eventName, EventSource eventSource,
            DateTime eventTimeStamp, TimeZoneInfo timeZone,
            Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
            DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, eventSource, eventTimeStamp, timeZone, contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent)
        {
            // The passed collection replaces the default one filled with environment entries by
            // the chained constructor.
            mMetadata = metadata;
        }

        public EventDataArgs(string eventName, EventSource eventSource, TimeZoneInfo timeZone,
            Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
            DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, eventSource, timeZone,
                contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent)
        {
            // Same replacement as above; this chain stamps the event with DateTime.UtcNow instead
            // of a supplied time.
            mMetadata = metadata;
        }

        /// <summary>
        /// Process-event form: the source is always EventSource.Process and the timestamp is the
        /// current UTC time.
        /// </summary>
        public EventDataArgs(Guid processKey, string processName, ProcessState processState, string eventName, TimeZoneInfo timeZone,
                Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
                DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, EventSource.Process, timeZone, contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent, metadata)
        {
            // Process fields are set after the chained constructors finish, since none of them
            // takes these values.
            mProcessKey = processKey;
            mProcessName = processName;
            mProcessState = processState;
        }

        public EventDataArgs(Guid processKey, string processName, ProcessState processState, string eventName, DateTime eventTimeStamp, TimeZoneInfo timeZone,
                Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
                DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, EventSource.Process, eventTimeStamp, timeZone, contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent, metadata)
        {
            mProcessKey = processKey;
            mProcessName = processName;
            mProcessState = processState;
        }

        public EventDataArgs(Guid processKey, string processName, ProcessState processState, string eventName, string userId, EventSource eventSource,
            DateTime eventTimeStamp, TimeZoneInfo timeZone, Guid contextIdentity, object contextKey, DateTime contextStartTimeStamp, TimeSpan contextTimeSinceStart, string contextLastEventName,
            DateTime contextLastEventTimeStamp, TimeSpan contextTimeSinceLastEvent, EventMetadata metadata)
            : this(eventName, userId, eventSource, eventTimeStamp, timeZone, contextIdentity, contextKey, contextStartTimeStamp, contextTimeSinceStart,
                contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent, metadata)
        {
            mProcessKey = processKey;
            mProcessName = processName;
            mProcessState = processState;
        }

        /// <summary>
        /// Shortest process form: current UTC time, local time zone and no context values.
        /// </summary>
        public EventDataArgs(Guid processKey, string processName, ProcessState processState, string eventName)
            : this(eventName, EventSource.Process, TimeZoneInfo.Local)
        {
            mProcessKey = processKey;
            mProcessName = processName;
            mProcessState = processState;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="eventDataArgs"></param>
        public EventDataArgs(EventDataArgs eventDataArgs)
        {
            // The copy constructor does not chain to the parameterless one, so it takes no new
            // sequence number and queries no identifiers; every value comes from the source
            // instance.
            mEventName = eventDataArgs.EventName;
            mEventSource = eventDataArgs.EventSource;
            mEventSequenceNumber = eventDataArgs.EventSequenceNumber;
            // The source timestamp is already UTC unless it is MinValue, so this conversion
            // normally returns it unchanged.
            mEventTimeStamp = AssignDateTimeUtc(eventDataArgs.TimeStamp);
            mTimeZone = eventDataArgs.TimeZone;
            mTimeZoneName = eventDataArgs.TimeZoneName;
            mContextIdentity = eventDataArgs.ContextIdentity;
            mContextKey = eventDataArgs.ContextKey;
            mContextStartTimeStamp = eventDataArgs.ContextStartTimeStamp;
            mContextTimeSinceStart = eventDataArgs.ContextTimeSinceStart;
            mContextLastEventName = eventDataArgs.ContextLastEventName;
            mContextLastEventTimeStamp = eventDataArgs.ContextLastEventTimeStamp;
            mContextTimeSinceLastEvent = eventDataArgs.ContextTimeSinceLastEvent;
            // Builds a new metadata collection from the source, so adding data to the copy does
            // not change the original's collection object.
            mMetadata = new EventMetadata(eventDataArgs.Data);
            mProcessKey = eventDataArgs.ProcessKey;
            mProcessName = eventDataArgs.ProcessName;
            mProcessState = eventDataArgs.ProcessState;
            mSessionId = eventDataArgs.SessionId;
            mProcessId = eventDataArgs.ProcessId;
            mOperationId = eventDataArgs.OperationId;
            // Reads the field rather than the UserId property, so copying does not trigger the
            // lazy user lookup.
            mUserId = eventDataArgs.mUserId;
            ParentOperationId = eventDataArgs.ParentOperationId;
            // Copies the ids into this instance's own list.
            mAssociatedOperationIds.AddRange(eventDataArgs.AssociatedOperationIds);
            mAutomatedFlag = eventDataArgs.Automated;
        }
        #endregion
        /// <summary>
        /// Set only by the process constructors and the copy constructor; Serialize writes all
        /// three only when the key is not Guid.Empty.
        /// </summary>
        private Guid mProcessKey;
        private string mProcessName;
        private ProcessState mProcessState = ProcessState.None;

        public Guid ProcessKey
        {
            get { return mProcessKey; }
        }

        public string ProcessName
        {
            get { return mProcessName; }
        }

        public ProcessState ProcessState
        {
            get { return mProcessState; }
        }



        #region properties
        public EventSource EventSource
        {
            get { return mEventSource; }
        }

        public string EventName
        {
            get { return mEventName; }
        }

        public DateTime TimeStamp
        {
            get { return mEventTimeStamp; }
        }

        /// <summary>
        /// Private because TimeZoneInfo is not serialized; the copy constructor uses it, and
        /// outside callers see only TimeZoneName.
        /// </summary>
        private TimeZoneInfo TimeZone
        {
            get { return mTimeZone; }
        }

        public string TimeZoneName
        {
            get { return mTimeZoneName; }
        }

        public long EventSequenceNumber
        {
            get { return mEventSequenceNumber; }
        }

        public Guid SessionId
        {
            get { return mSessionId; }
        }

        public int ProcessId
        {
            get { return mProcessId; }
        }

        public string UserId
        {
            get
            {
                // If construction found no user id, each read retries the static lookup until one
                // is found and cached.
                if (string.IsNullOrEmpty(mUserId))
                    mUserId = GetUserId();
                return mUserId;
            }
            set { mUserId = value; }
        }

        /// <summary>
        /// Hidden from property grids and from the MemberVisibility-aware tooling.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public Guid OperationId
        {
            get { return mOperationId; }
            set { mOperationId = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public Guid ParentOperationId { get; set; }

        public bool Automated
        {
            get { return mAutomatedFlag; }
        }

        public Guid ContextIdentity
        {
            get { return mContextIdentity; }
        }

        public object ContextKey
        {
            get { return mContextKey; }
        }

        public DateTime ContextStartTimeStamp
        {
            get { return mContextStartTimeStamp; }
        }

        public TimeSpan ContextTimeSinceStart
        {
            get { return mContextTimeSinceStart; }
        }

        public string ContextLastEventName
        {
            get { return mContextLastEventName; }
        }

        public DateTime ContextLastEventTimeStamp
        {
            get { return mContextLastEventTimeStamp; }
        }

        public TimeSpan ContextTimeSinceLastEvent
        {
            get { return mContextTimeSinceLastEvent; }
        }

        /// <summary>
        /// Returns the live collection, so changes made through it are written by the next
        /// Serialize call.
        /// </summary>
        public EventMetadata Data
        {
            get { return mMetadata; }
        }

        public ICollection<Guid> AssociatedOperationIds
        {
            get { return mAssociatedOperationIds; }
        }
        #endregion

        /// <summary>
        /// Gets a string representation of the Data property.
        /// </summary>
        public string GetDataAsXml()
        {
            // Serializes only the metadata collection, not the rest of the event.
            return EventMetadata.Serialize(mMetadata);
        }

        public void AddData(EventMetadataInstance data)
        {
            // Used by AddEventEnvironmentMetadata and by callers attaching their own metadata.
            mMetadata.Add(data);
        }

        public void AssociateOperationId(Guid operationId)
        {
            // Adds without a duplicate check; a repeated id appears twice in AssociatedIds.
            mAssociatedOperationIds.Add(operationId);
        }

        public override string ToString()
        {
            // Index 0 is the newline, so an event named "Save" from source Custom gives
            // "EventName=Save EventType=Custom TimeStamp=…", then the context id and the metadata
            // on the following lines.
            return string.Format("EventName={1} EventType={2} TimeStamp={3}{0}ContextIdentity={4}{0}Data:{0}{5}"
            , Environment.NewLine
            , mEventName, mEventSource, mEventTimeStamp, mContextIdentity
            , mMetadata);
        }
        /// <summary>
        /// Failures are reported via Diagnostic and swallowed; because the ids are assigned in
        /// order, a failure in one leaves the later ones at their defaults.
        /// </summary>
        private void SetEventIdentifiers()
        {
            try
            {
                mUserId = GetUserId();
                mProcessId = GetProcessId();
                mSessionId = GetSessionId();
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
        }

        private void AddEventEnvironmentMetadata()
        {
            // Each environment value is added only if the metadata has no entry of that name, with
            // a fresh Guid as its instance id; an exception stops the remaining additions and is
            // only published.
            try
            {
                // MAC address (a 'lowest level' identifier)
                if (!mMetadata.ContainsMetadataName(EventEnvironment.MACADDRESS_PROPERTY))
                    AddData(EventMetadataInstance.Create(Guid.NewGuid(), EventEnvironment.MACADDRESS_PROPERTY, EventMetadataType.Dimension, EventEnvironment.MACAddress));
                if (!mMetadata.ContainsMetadataName(EventEnvironment.USERNAME_PROPERTY))
                    AddData(EventMetadataInstance.Create(Guid.NewGuid(), EventEnvironment.USERNAME_PROPERTY, EventMetadataType.Dimension, EventEnvironment.UserName.ToLower()));
                if (!mMetadata.ContainsMetadataName(EventEnvironment.DOMAINNAME_PROPERTY))
                    AddData(EventMetadataInstance.Create(Guid.NewGuid(), EventEnvironment.DOMAINNAME_PROPERTY, EventMetadataType.Dimension, EventEnvironment.DomainName));
                if (!mMetadata.ContainsMetadataName(EventEnvironment.MACHINENAME_PROPERTY))
                    AddData(EventMetadataInstance.Create(Guid.NewGuid(), EventEnvironment.MACHINENAME_PROPERTY, EventMetadataType.Dimension, EventEnvironment.MachineName));
                if (!mMetadata.ContainsMetadataName(EventEnvironment.PRODUCTVERSION_PROPERTY))
                    AddData(EventMetadataInstance.Create(Guid.NewGuid(), EventEnvironment.PRODUCTVERSION_PROPERTY, EventMetadataType.Dimension, EventEnvironment.ProductVersion));
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Reads the user identity from the connection manager service at most once per AppDomain;
        /// while the service is null or returns empty, later calls try again.
        /// </summary>
        private string GetUserId()
        {
            if (string.IsNullOrEmpty(mInternalUserId))
            {
                try
                {
                    if (RaltaRixServerHelper.ConnectionManagerService != null)
                        mInternalUserId = RaltaRixServerHelper.ConnectionManagerService.UserIdentity;
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            return mInternalUserId;
        }

        /// <summary>
        /// The first call creates a random session id that every later event in the AppDomain
        /// reuses.
        /// </summary>
        private Guid GetSessionId()
        {
            if (mInternalSessionId.Equals(Guid.Empty))
            {
                // create a fake one
                mInternalSessionId = Guid.NewGuid();
            }
            return mInternalSessionId;
        }

        /// <summary>
        /// Reads the current process id once and caches it; if the lookup throws, 0 stays cached
        /// and the next call retries.
        /// </summary>
        private int GetProcessId()
        {
            if (mInternalProcessId == 0)
            {
                try
                {
                    // get the current process
                    Process currentProcess = Process.GetCurrentProcess();
                    if (currentProcess != null)
                        mInternalProcessId = currentProcess.Id;
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            return mInternalProcessId;
        }

        /// <summary>
        /// Picks the zone's daylight or standard name for the moment of this event's timestamp, not
        /// for the current time.
        /// </summary>
        private string GetTimeZoneName(TimeZoneInfo timeZone)
        {
            string timeZoneName;
            DateTime localTime;
            if (mEventTimeStamp.Kind == DateTimeKind.Utc)
                localTime = mEventTimeStamp.ToLocalTime();
            else
                localTime = mEventTimeStamp;

            if (timeZone.IsDaylightSavingTime(localTime))
                timeZoneName = timeZone.DaylightName;
            else
                timeZoneName = timeZone.StandardName;
            return timeZoneName;
        }

        /// <summary>
        /// Example: a Local 14:00 on a UTC+2 machine returns 12:00 UTC; an Unspecified value is
        /// treated as local time by ToUniversalTime.
        /// </summary>
        private static DateTime AssignDateTimeUtc(DateTime dateTime)
        {
            // if a datetime has never been set, we throw it back
            if (dateTime.Equals(DateTime.MinValue))
                return dateTime;
            // if the datetime is already utc, ok
            if (dateTime.Kind == DateTimeKind.Utc)
                return dateTime;
            // otherwise we convert the datetime to utc
            return dateTime.ToUniversalTime();
        }

        /// <summary>
        /// ToBinary keeps the Kind in the encoded value, so a UTC time comes back as UTC from
        /// DateTimeFromBinaryString.
        /// </summary>
        private static string DateTimeToBinaryString(DateTime dateTime)
        {
            return dateTime.ToBinary().ToString();
        }

        /// <summary>
        /// Any unparsable or out-of-range string yields DateTime.MinValue, which the rest of the
        /// class treats as "not set".
        /// </summary>
        private static DateTime DateTimeFromBinaryString(string dateTimeString)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                long dateTimeLong = Convert.ToInt64(dateTimeString);
                result = DateTime.FromBinary(dateTimeLong);
            }
            catch { }
            return result;
        }
        #region serialization
        /// <summary>
        /// Wraps one event in an Events element, the form that ConvertFromXml reads.
        /// </summary>
        public static string GetXml(EventDataArgs args)
        {
            return GetXml(new EventDataArgs[] { args });
        }

        /// <summary>
        /// Same as above, with the timestamp shifted by the given difference.
        /// </summary>
        public static string GetXml(EventDataArgs args, TimeSpan serverToClientTimeDifference)
        {
            return GetXml(new EventDataArgs[] { args }, serverToClientTimeDifference);
        }

        /// <summary>
        /// Concatenates the serialized events without an XML declaration inside a single Events
        /// root, giving one well-formed document.
        /// </summary>
        public static string GetXml(EventDataArgs[] argArray)
        {
            StringBuilder xmlResult = new StringBuilder();
            xmlResult.Append("<Events>");

            foreach (EventDataArgs args in argArray)
                xmlResult.Append(Serialize(args));

            xmlResult.Append("</Events>");
            return xmlResult.ToString();
        }

        /// <summary>
        /// Only each event's main timestamp is shifted; context timestamps are written unchanged.
        /// </summary>
        public static string GetXml(EventDataArgs[] argArray, TimeSpan serverToClientTimeDifference)
        {
            StringBuilder xmlResult = new StringBuilder();
            xmlResult.Append("<Events>");

            foreach (EventDataArgs args in argArray)
                xmlResult.Append(Serialize(args, serverToClientTimeDifference));

            xmlResult.Append("</Events>");
            return xmlResult.ToString();
        }

        /// <summary>
        /// Inverse of GetXml: each child of the document's root is deserialized as one Event.
        /// </summary>
        public static ICollection<EventDataArgs> ConvertFromXml(string xml)
        {
            List<EventDataArgs> results = new List<EventDataArgs>(10);
            // With XmlResolver set to null the document loads without resolving external
            // resources.
            XmlDocument xDoc = new XmlDocument() { XmlResolver = null };
            xDoc.LoadXml(xml);
            if (xDoc.DocumentElement != null)
            {
                // Each child is taken as an element and re-parsed from its OuterXml; one bad event
                // throws and no list is returned.
                foreach (XmlElement element in xDoc.DocumentElement.ChildNodes)
                    results.Add(Deserialize(element.OuterXml));
            }
            xDoc = null;
            return results;
        }

        #region ISimpleSerialize Members
        /// <summary>
        /// Instance form of the ISimpleSerialize contract, with no time shift.
        /// </summary>
        public string Serialize()
        {
            return Serialize(this);
        }

        /// <summary>
        /// Zero difference writes the stored UTC timestamp unchanged.
        /// </summary>
        public static string Serialize(EventDataArgs args)
        {
            return Serialize(args, TimeSpan.Zero);
        }

        /// <summary>
        /// Builds one Event element: always-present attributes first, then optional process and
        /// context attributes, the AssociatedIds child and the Metadata, and returns the element's
        /// XML text.
        /// </summary>
        public static string Serialize(EventDataArgs args, TimeSpan serverToClientTimeDifference)
        {
            // create a new xml document and add the root
            XmlDocument xDoc = new XmlDocument();
            // create root node
            XmlElement root = xDoc.CreateElement(ROOT_NODE);
            xDoc.AppendChild(root);
            // add attributes to the root node
            XmlAttribute attr = xDoc.CreateAttribute(NAME_ATTR);
            attr.Value = args.EventName;
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_SOURCE_ATTR);
            attr.Value = args.EventSource.ToString();
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(TIME_STAMP_ATTR);
            // Example: a timestamp of 10:00 UTC with a difference of +2 hours is written as 12:00
            // UTC in ToBinary form.
            attr.Value = DateTimeToBinaryString(args.TimeStamp.Add(serverToClientTimeDifference));
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(TIME_ZONE_ATTR);
            attr.Value = args.TimeZoneName;
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_SEQUENCE_ATTR);
            attr.Value = args.EventSequenceNumber.ToString();
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_SESSION_ID_ATTR);
            attr.Value = args.SessionId.ToString();
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_PROCESS_ID_ATTR);
            attr.Value = args.ProcessId.ToString();
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_USER_ID_ATTR);
            attr.Value = args.UserId;
            root.Attributes.Append(attr);

            attr = xDoc.CreateAttribute(EVENT_OPERATION_ID_ATTR);
            attr.Value = args.OperationId.ToString();
            root.Attributes.Append(attr);

            #region process
            // Process attributes are written only for process events; Deserialize uses the
            // presence of processKey to choose the process constructor.
            if (!args.ProcessKey.Equals(Guid.Empty))
            {
                attr = xDoc.CreateAttribute(PROCESS_KEY_ATTR);
                attr.Value = args.ProcessKey.ToString();
                root.Attributes.Append(attr);

                attr = xDoc.CreateAttribute(PROCESS_NAME_ATTR);
                attr.Value = args.ProcessName;
                root.Attributes.Append(attr);

                attr = xDoc.CreateAttribute(PROCESS_STATE_ATTR);
                attr.Value = args.ProcessState.ToString();
                root.Attributes.Append(attr);
            }
            #endregion

            attr = xDoc.CreateAttribute(CONTEXT_ID_ATTR);
            attr.Value = args.ContextIdentity.ToString();
            root.Attributes.Append(attr);

            // The context key is written with ToString(), so on reading it comes back as a string
            // whatever its original type.
            if (args.ContextKey != null)
            {
                attr = xDoc.CreateAttribute(CONTEXT_KEY_ATTR);
                try
                {
                    // If the key's ToString throws, the attribute is still written, with an empty
                    // value.
                    attr.Value = args.ContextKey.ToString();
                }
                catch
                {
                    attr.Value = string.Empty;
                }
                root.Attributes.Append(attr);
            }

            // Default context values are left out; Deserialize turns a missing attribute back into
            // the same default.
            if (args.ContextStartTimeStamp != DateTime.MinValue)
            {
                attr = xDoc.CreateAttribute(START_TIME_ATTR);
                attr.Value = DateTimeToBinaryString(args.ContextStartTimeStamp);
                root.Attributes.Append(attr);
            }

            // TimeSpans are written as total milliseconds, so 1.5 seconds becomes "1500".
            if (args.ContextTimeSinceStart != TimeSpan.Zero)
            {
                attr = xDoc.CreateAttribute(TIME_SINCE_START_ATTR);
                // Converted with the current culture, and Deserialize parses with the current
                // culture, so both sides need matching number formats for fractional values.
                attr.Value = args.ContextTimeSinceStart.TotalMilliseconds.ToString();
                root.Attributes.Append(attr);
            }

            if (!string.IsNullOrEmpty(args.ContextLastEventName))
            {
                attr = xDoc.CreateAttribute(LAST_EVENT_NAME_ATTR);
                attr.Value = args.ContextLastEventName;
                root.Attributes.Append(attr);
            }

            if (args.ContextLastEventTimeStamp != DateTime.MinValue)
            {
                attr = xDoc.CreateAttribute(LAST_EVENT_TIME_ATTR);
                attr.Value = DateTimeToBinaryString(args.ContextLastEventTimeStamp);
                root.Attributes.Append(attr);
            }

            if (args.ContextTimeSinceLastEvent != TimeSpan.Zero)
            {
                attr = xDoc.CreateAttribute(TIME_SINCE_LAST_EVENT_ATTR);
                attr.Value = args.ContextTimeSinceLastEvent.TotalMilliseconds.ToString();
                root.Attributes.Append(attr);
            }

            // write the ids
            if (args.AssociatedOperationIds != null && args.AssociatedOperationIds.Count > 0)
            {
                // Each id becomes an "id" child with a "value" attribute holding the Guid's
                // default string form.
                XmlNode idsRoot = xDoc.CreateElement(ASSOCIATED_IDS_NODE);
                foreach (Guid id in args.AssociatedOperationIds)
                {
                    XmlNode idNode = xDoc.CreateElement(ID_ATTRIB);
                    attr = xDoc.CreateAttribute(VALUE_ATTR);
                    attr.Value = id.ToString();
                    idNode.Attributes.Append(attr);
                    idsRoot.AppendChild(idNode);
                }
                root.AppendChild(idsRoot);
            }

            // append the metadata
            EventMetadata.Serialize(root, args.Data);

            // return the inner xml
            return xDoc.InnerXml;
        }

        /// <summary>
        /// Rebuilds an event from one Event element; a missing required attribute or a malformed
        /// Guid throws, while bad enum, number or date text falls back to defaults.
        /// </summary>
        public static EventDataArgs Deserialize(string xml)
        {
            #region root node
            XmlDocument xDoc = new XmlDocument() { XmlResolver = null };
            xDoc.LoadXml(xml);
            // Finds the element only when the document's root is named Event; an Events wrapper
            // must be split first, as ConvertFromXml does.
            XmlNode nRoot = xDoc.SelectSingleNode(ROOT_NODE);
            if (nRoot == null)
                throw new ApplicationException("Could not deserialize EventDataArgs.  Xml does not have 'Event' node.");
            #endregion

            #region common properties
            // name, timeStamp, timeZone, eventSource, sequenceNumber and processId must be
            // present, because their Value is read without a null check.
            string eventName = nRoot.Attributes[NAME_ATTR].Value;
            DateTime timeStamp = DateTimeFromBinaryString(nRoot.Attributes[TIME_STAMP_ATTR].Value);
            // The rebuilt event uses the local time zone in every case, and its TimeZoneName is
            // derived again from the local zone at the stored timestamp.
            TimeZoneInfo timeZone = TimeZoneInfo.Local;
            string timeZoneName = nRoot.Attributes[TIME_ZONE_ATTR].Value;
            if (string.IsNullOrEmpty(timeZoneName))
                timeZone = TimeZoneInfo.Local;
            EventSource eventSource = EventSource.Custom;
            // An unknown source name leaves EventSource.Custom.
            try { eventSource = (EventSource)Enum.Parse(typeof(EventSource), nRoot.Attributes[EVENT_SOURCE_ATTR].Value); }
            catch { }
            string eventSequenceString = nRoot.Attributes[EVENT_SEQUENCE_ATTR].Value;
            long eventSequence = 0;
            // A non-numeric sequence leaves 0; the value is applied after construction.
            try { eventSequence = Convert.ToInt64(eventSequenceString); }
            catch { }
            Guid sessionId = Guid.Empty;
            if (nRoot.Attributes[EVENT_SESSION_ID_ATTR] != null)
            {
                string sessionIdString = nRoot.Attributes[EVENT_SESSION_ID_ATTR].Value;
                // Unlike the numeric fields, an invalid Guid string is not caught and ends
                // deserialization with an exception.
                sessionId = new Guid(sessionIdString);
            }
            int processId = 0;
            string processIdString = nRoot.Attributes[EVENT_PROCESS_ID_ATTR].Value;
            try { processId = Convert.ToInt32(processIdString); }
            catch { }
            string userId = string.Empty;
            // A missing userId attribute gives an empty id, which the UserId getter later fills
            // from the static lookup.
            if (nRoot.Attributes[EVENT_USER_ID_ATTR] != null)
                userId = nRoot.Attributes[EVENT_USER_ID_ATTR].Value;

            Guid operationId = Guid.Empty;
            if (nRoot.Attributes[EVENT_OPERATION_ID_ATTR] != null)
            {
                string operationIdString = nRoot.Attributes[EVENT_OPERATION_ID_ATTR].Value;
                operationId = new Guid(operationIdString);
            }
            #endregion

            #region process
            Guid processKey = Guid.Empty;
            string processName = string.Empty;
            ProcessState processState = ProcessState.None;
            // Name and state are read only when a process key is present, matching what Serialize
            // writes.
            if (nRoot.Attributes[PROCESS_KEY_ATTR] != null)
            {
                string processKeyString = nRoot.Attributes[PROCESS_KEY_ATTR].Value;
                processKey = new Guid(processKeyString);
                if (nRoot.Attributes[PROCESS_NAME_ATTR] != null)
                    processName = nRoot.Attributes[PROCESS_NAME_ATTR].Value;
                if (nRoot.Attributes[PROCESS_STATE_ATTR] != null)
                {
                    processKeyString = nRoot.Attributes[PROCESS_STATE_ATTR].Value;
                    try { processState = (ProcessState)Enum.Parse(typeof(ProcessState), nRoot.Attributes[PROCESS_STATE_ATTR].Value); }
                    catch { }
                }
            }
            #endregion

            #region context
            Guid contextIdentity = Guid.Empty;
            if (nRoot.Attributes[CONTEXT_ID_ATTR] != null)
            {
                string contextIdentityString = nRoot.Attributes[CONTEXT_ID_ATTR].Value;
                contextIdentity = new Guid(contextIdentityString);
            }
            // Kept as a string, since only the key's ToString text was written.
            string _contextKey = null;
            if (nRoot.Attributes[CONTEXT_KEY_ATTR] != null)
                _contextKey = nRoot.Attributes[CONTEXT_KEY_ATTR].Value;
            DateTime contextStartTimeStamp = DateTime.MinValue;
            if (nRoot.Attributes[START_TIME_ATTR] != null)
                contextStartTimeStamp = DateTimeFromBinaryString(nRoot.Attributes[START_TIME_ATTR].Value);
            double timeInMilliseconds = 0;
            if (nRoot.Attributes[TIME_SINCE_START_ATTR] != null)
            {
                string contextTimeSinceStartString = nRoot.Attributes[TIME_SINCE_START_ATTR].Value;
                try { timeInMilliseconds = Convert.ToDouble(contextTimeSinceStartString); }
                catch { }
            }
            // A missing or unparsable value gives 0 ms, which is TimeSpan.Zero, the same value
            // Serialize omits.
            TimeSpan contextTimeSinceStart = TimeSpan.FromMilliseconds(timeInMilliseconds);
            string contextLastEventName = null;
            if (nRoot.Attributes[LAST_EVENT_NAME_ATTR] != null)
                contextLastEventName = nRoot.Attributes[LAST_EVENT_NAME_ATTR].Value;
            DateTime contextLastEventTimeStamp = DateTime.MinValue;
            if (nRoot.Attributes[LAST_EVENT_TIME_ATTR] != null)
                contextLastEventTimeStamp = DateTimeFromBinaryString(nRoot.Attributes[LAST_EVENT_TIME_ATTR].Value);
            timeInMilliseconds = 0;
            if (nRoot.Attributes[TIME_SINCE_LAST_EVENT_ATTR] != null)
            {
                string contextTimeSinceLastEventString = nRoot.Attributes[TIME_SINCE_LAST_EVENT_ATTR].Value;
                try { timeInMilliseconds = Convert.ToDouble(contextTimeSinceLastEventString); }
                catch { }
            }
            TimeSpan contextTimeSinceLastEvent = TimeSpan.FromMilliseconds(timeInMilliseconds);
            #endregion

            #region metadata
            // Without a Metadata child the event gets an empty collection, not the environment
            // entries, because this collection replaces the default one in the constructor.
            EventMetadata metadata = new EventMetadata();
            XmlNode nodeMetadata = nRoot.SelectSingleNode(METADATA_NODE);
            if (nodeMetadata != null)
                metadata = EventMetadata.Deserialize(nodeMetadata.OuterXml);
            #endregion

            #region deserialize
            EventDataArgs result;
            // A non-empty process key selects the process constructor; otherwise the general one
            // with user id and metadata is used.
            if (!processKey.Equals(Guid.Empty))
            {
                result = new EventDataArgs(processKey, processName, processState, eventName, userId, eventSource, timeStamp, timeZone, contextIdentity,
                    _contextKey, contextStartTimeStamp, contextTimeSinceStart, contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent, metadata);
            }
            else
                result = new EventDataArgs(eventName, userId, eventSource, timeStamp, timeZone, contextIdentity,
                    _contextKey, contextStartTimeStamp, contextTimeSinceStart, contextLastEventName, contextLastEventTimeStamp, contextTimeSinceLastEvent, metadata);
            // since these properties do not exist in the constructor, we set them here
            result.mEventSequenceNumber = eventSequence;
            // Construction ran the parameterless constructor, which advanced the shared counter
            // and set local session and process ids; these assignments replace those values with
            // the ones read from XML.
            result.mSessionId = sessionId;
            result.mProcessId = processId;
            result.OperationId = operationId;
            #endregion

            #region ids
            // Associated ids are added after construction, through the same method callers use.
            XmlNode nodeIds = nRoot.SelectSingleNode(ASSOCIATED_IDS_NODE);
            if (nodeIds != null)
            {
                foreach (XmlNode node in nodeIds.ChildNodes)
                    try 
                    { 
                        // A child without a value attribute or with an invalid Guid is skipped,
                        // and the remaining ids are still read.
                        string id = node.Attributes[VALUE_ATTR].Value;
                        result.AssociateOperationId(new Guid(id));
                    }
                    catch { }
            }
            #endregion

            // return
            return result;
        }
        #endregion
        #endregion
        #region private static class EventEnvironment
        /// <summary>
        /// This class is here to ensure the static ctor is completely thread safe.
        /// </summary>
        private static class EventEnvironment
        {
            #region const
            /// <summary>
            /// Metadata names under which AddEventEnvironmentMetadata stores the environment
            /// values; USEREMAIL_PROPERTY is not used by it.
            /// </summary>
            public const string MACADDRESS_PROPERTY = "MACAddress";
            public const string USERNAME_PROPERTY = "UserName";
            public const string DOMAINNAME_PROPERTY = "DomainName";
            public const string MACHINENAME_PROPERTY = "MachineName";
            public const string USEREMAIL_PROPERTY = "UserEmail";
            public const string PRODUCTVERSION_PROPERTY = "ProductVersion";
            #endregion

            /// <summary>
            /// Read-only after the static constructor has run, so every event in the AppDomain
            /// reports the same values.
            /// </summary>
            private static readonly string mMACAddress;
            private static readonly string mMACAddresses;
            private static readonly string mUserName;
            private static readonly string mMachineName;
            private static readonly string mDomainName;
            private static readonly string mProductVersion;

            /// <summary>
            /// The runtime runs this once per AppDomain, before the first member access, so the
            /// network interfaces are enumerated once and not on every event.
            /// </summary>
            static EventEnvironment()
            {
                mMachineName = Environment.MachineName;
                mUserName = Environment.UserName;
                mDomainName = Environment.UserDomainName;
                // The version comes from the assembly that defines Diagnostic, not from the
                // calling application.
                mProductVersion = Utils.RuntimeHelper.GetAssemblyFileVersion(typeof(Diagnostic).Assembly).ToString();

                // build the MAC address
                var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                // Takes the first interface that is up and supports IPv4; if none qualifies,
                // mMACAddress stays null.
                foreach (NetworkInterface ni in allNetworkInterfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up && ni.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        mMACAddress = ni.GetPhysicalAddress().ToString();
                        break;
                    }
                }
                // build the MAC address for all the network interface cards
                string macAddresses = string.Empty;
                // Lists every up interface, including those without IPv4, each followed by a
                // comma, so two interfaces give "A,B," with a trailing comma.
                foreach (NetworkInterface ni in allNetworkInterfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        macAddresses += ni.GetPhysicalAddress().ToString() + ",";
                    }
                }
                mMACAddresses = macAddresses;
            }

            /// <summary>
            /// Value stored as the MACAddress metadata dimension on each new event.
            /// </summary>
            public static string MACAddress
            {
                get { return mMACAddress; }
            }

            public static string MACAddresses
            {
                get { return mMACAddresses; }
            }

            public static string UserName
            {
                get { return mUserName; }
            }

            public static string MachineName
            {
                get { return mMachineName; }
            }

            public static string DomainName
            {
                get { return mDomainName; }
            }

            public static string ProductVersion
            {
                get { return mProductVersion; }
            }
        }
        #endregion
    }
}
