using System;

using Torrovio.RaltaRix;

namespace RaltaRix.Server.Events
{
	/// <summary>
	/// ProcessEventDataArgs provides access to process event data.
	/// </summary>
	public class ProcessEventDataArgs : EventDataArgs
	{
		/// <summary>
		/// Stores the process key for this process event.
		/// </summary>
		private Guid mProcessKey;

		/// <summary>
		/// Stores the process name for this process event.
		/// </summary>
		private string mProcessName;

		/// <summary>
		/// Stores the process state for this process event.
		/// </summary>
		private ProcessState mProcessState;

		
		#region Constructors
		
		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		private ProcessEventDataArgs()
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <remarks>Event time defaults to now.</remarks>
		public ProcessEventDataArgs(string eventName, Torrovio.RaltaRix.EventSource eventSource, TimeZoneInfo timeZone)
			: base(eventName, eventSource, timeZone)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <param name="contextIdentity">Context identity.</param>
		/// <param name="contextKey">Context key.</param>
		/// <param name="contextStartTimeStamp">Context start timestamp.</param>
		/// <param name="contextTimeSinceStart">Context time since start.</param>
		/// <param name="contextLastEventName">Context last event name.</param>
		/// <param name="contextLastEventTimeStamp">Context last event time since start.</param>
		/// <param name="contextTimeSinceLastEvent">Context time since last event.</param>
		/// <remarks>Event time defaults to now.</remarks>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent)
			: base(
			eventName,
			eventSource,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="eventTimeStamp">Event time.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <param name="contextIdentity">Context identity.</param>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			DateTime eventTimeStamp,
			TimeZoneInfo timeZone,
			Guid contextIdentity)
			: base(eventName, eventSource, eventTimeStamp, timeZone, contextIdentity)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="eventTimeStamp">Event time.</param>
		/// <param name="timeZone">Event timezone.</param>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			DateTime eventTimeStamp,
			TimeZoneInfo timeZone)
			: base(eventName, eventSource, eventTimeStamp, timeZone)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="eventTimeStamp">Event time.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <param name="contextIdentity">Context identity.</param>
		/// <param name="contextKey">Context key.</param>
		/// <param name="contextStartTimeStamp">Context start timestamp.</param>
		/// <param name="contextTimeSinceStart">Context time since start.</param>
		/// <param name="contextLastEventName">Context last event name.</param>
		/// <param name="contextLastEventTimeStamp">Context last event time since start.</param>
		/// <param name="contextTimeSinceLastEvent">Context time since last event.</param>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			DateTime eventTimeStamp,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent)
			: base(
			eventName,
			eventSource,
			eventTimeStamp,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="eventTimeStamp">Event time.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <param name="contextIdentity">Context identity.</param>
		/// <param name="contextKey">Context key.</param>
		/// <param name="contextStartTimeStamp">Context start timestamp.</param>
		/// <param name="contextTimeSinceStart">Context time since start.</param>
		/// <param name="contextLastEventName">Context last event name.</param>
		/// <param name="contextLastEventTimeStamp">Context last event time since start.</param>
		/// <param name="contextTimeSinceLastEvent">Context time since last event.</param>
		/// <param name="metadata">Event metadata.</param>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			DateTime eventTimeStamp,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent,
			EventMetadata metadata)
			: base(
			eventName,
			eventSource,
			eventTimeStamp,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent,
			metadata)
		{ }

		/// <summary>
		/// Instantiates a new ProcessEventDataArgs.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventSource">Event source.</param>
		/// <param name="timeZone">Event timezone.</param>
		/// <param name="contextIdentity">Context identity.</param>
		/// <param name="contextKey">Context key.</param>
		/// <param name="contextStartTimeStamp">Context start timestamp.</param>
		/// <param name="contextTimeSinceStart">Context time since start.</param>
		/// <param name="contextLastEventName">Context last event name.</param>
		/// <param name="contextLastEventTimeStamp">Context last event time since start.</param>
		/// <param name="contextTimeSinceLastEvent">Context time since last event.</param>
		/// <param name="metadata">Event metadata.</param>
		/// <remarks>Event time defaults to now.</remarks>
		public ProcessEventDataArgs(string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent,
			EventMetadata metadata)
			: base(
			eventName,
			eventSource,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent,
			metadata)
		{ }


		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="processKey">The process key.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processState">State of the process.</param>
		public ProcessEventDataArgs(Guid processKey, string processName, ProcessState processState)
			: this()
		{
			// This chains through the private parameterless constructor, so the base part comes
			// from the base's parameterless constructor. No event name, source or time zone is
			// passed here.
			this.mProcessKey = processKey;
			this.mProcessName = processName;
			this.mProcessState = processState;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="processKey">The process key.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processState">State of the process.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="eventSource">The event source.</param>
		/// <param name="timeZone">The time zone.</param>
		/// <param name="contextIdentity">The context identity.</param>
		/// <param name="contextKey">The context key.</param>
		/// <param name="contextStartTimeStamp">The context start time stamp.</param>
		/// <param name="contextTimeSinceStart">The context time since start.</param>
		/// <param name="contextLastEventName">Last name of the context event.</param>
		/// <param name="contextLastEventTimeStamp">The context last event time stamp.</param>
		/// <param name="contextTimeSinceLastEvent">The context time since last event.</param>
		/// <param name="metadata">The metadata.</param>
		public ProcessEventDataArgs(Guid processKey,
			string processName,
			ProcessState processState,
			string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent,
			EventMetadata metadata)
			: this(
			eventName,
			eventSource,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent,
			metadata)
		{
			// This chains to the constructor that forwards metadata to the base, so the event time
			// defaults as noted there. The process fields are set only after the whole chain has
			// run.
			this.mProcessKey = processKey;
			this.mProcessName = processName;
			this.mProcessState = processState;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="processKey">The process key.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processState">State of the process.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="eventSource">The event source.</param>
		/// <param name="eventTimeStamp">The event time stamp.</param>
		/// <param name="timeZone">The time zone.</param>
		/// <param name="contextIdentity">The context identity.</param>
		/// <param name="contextKey">The context key.</param>
		/// <param name="contextStartTimeStamp">The context start time stamp.</param>
		/// <param name="contextTimeSinceStart">The context time since start.</param>
		/// <param name="contextLastEventName">Last name of the context event.</param>
		/// <param name="contextLastEventTimeStamp">The context last event time stamp.</param>
		/// <param name="contextTimeSinceLastEvent">The context time since last event.</param>
		/// <param name="metadata">The metadata.</param>
		public ProcessEventDataArgs(Guid processKey,
			string processName,
			ProcessState processState,
			string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			DateTime eventTimeStamp,
			TimeZoneInfo timeZone,
			Guid contextIdentity,
			object contextKey,
			DateTime contextStartTimeStamp,
			TimeSpan contextTimeSinceStart,
			string contextLastEventName,
			DateTime contextLastEventTimeStamp,
			TimeSpan contextTimeSinceLastEvent,
			EventMetadata metadata)
			: base(
			eventName,
			eventSource,
			eventTimeStamp,
			timeZone,
			contextIdentity,
			contextKey,
			contextStartTimeStamp,
			contextTimeSinceStart,
			contextLastEventName,
			contextLastEventTimeStamp,
			contextTimeSinceLastEvent,
			metadata)
		{
			// Unlike the overload above, the event time comes from eventTimeStamp rather than the
			// default.
			this.mProcessKey = processKey;
			this.mProcessName = processName;
			this.mProcessState = processState;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="processKey">The process key.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processState">State of the process.</param>
		/// <param name="eventName">Name of the event.</param>
		public ProcessEventDataArgs(Guid processKey, string processName, ProcessState processState, string eventName)
			: base(eventName, Torrovio.RaltaRix.EventSource.Process, System.TimeZoneInfo.Local)
		{
			// The source is always EventSource.Process and the time zone is always the machine's
			// local zone, whatever the caller's context.
			this.mProcessKey = processKey;
			this.mProcessName = processName;
			this.mProcessState = processState;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="processKey">The process key.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processState">State of the process.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="eventSource">The event source.</param>
		/// <param name="timeZone">The time zone.</param>
		/// <param name="metadata">The metadata.</param>
		public ProcessEventDataArgs(Guid processKey, 
			string processName,
			ProcessState processState,
			string eventName,
			Torrovio.RaltaRix.EventSource eventSource,
			TimeZoneInfo timeZone,
			EventMetadata metadata)
			: this(
			eventName,
			eventSource,
			timeZone,
			Guid.Empty,
			null,
			DateTime.MinValue,
			TimeSpan.Zero,
			null,
			DateTime.MinValue,
			TimeSpan.Zero,
			metadata)
		{
			this.mProcessKey = processKey;
			this.mProcessName = processName;
			this.mProcessState = processState;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessEventDataArgs"/> class.
		/// </summary>
		/// <param name="eventDataArgs">The ProcessEventDataArgs to clone.</param>
		public ProcessEventDataArgs(ProcessEventDataArgs eventDataArgs) : base(eventDataArgs)
		{
			// eventDataArgs must not be null, because its process fields are read directly after
			// the base copy.
			this.mProcessKey = eventDataArgs.ProcessKey;
			this.mProcessName = eventDataArgs.ProcessName;
			this.mProcessState = eventDataArgs.ProcessState;
		}
		
		#endregion Constructors
		
		#region Properties

		/// <summary>
		/// Gets the key for the agent process.
		/// </summary>
		/// <value>The process key.</value>
		public Guid ProcessKey
		{
			// There are no setters, so key, name and state are fixed at construction. They cannot
			// change while the same args instance is shared by handlers on several pool threads.
			get
			{
				return this.mProcessKey;
			}
		}

		/// <summary>
		/// Gets the name of the agent process.
		/// </summary>
		/// <value>The name of the process.</value>
		public string ProcessName
		{
			get
			{
				return this.mProcessName;
			}
		}

		/// <summary>
		/// Gets the state of the agent process.
		/// </summary>
		/// <value>The state of the process.</value>
		public ProcessState ProcessState
		{
			get
			{
				return this.mProcessState;
			}
		}
		#endregion Properties
	}
}
