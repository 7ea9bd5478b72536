/*
 * Writes to an event log through System.Diagnostics types. It has settings for enabling, level,
 * size, retention and overflow, and registers further log instances by descriptor. WriteLog
 * overloads add event id, category id and raw data one step at a time. Write, delete and clear
 * each exist twice, once for the service's own log and once taking an EventLogDescriptor.
 */
using System.Diagnostics;

namespace RaltaRix.Services
{
	public interface IEventLoggingService
	{
		bool Enabled { get; set; }
		EventLogEntryType LogLevel { get; set; }

		string LogName { get; }
		string Source { get; }
		string MachineName { get; }
		EventLogDescriptor Descriptor { get; }
		/// <summary>
		/// MaximumKilobytes, MinimumRetentionDays and OverflowAction share their names and types
		/// with the matching System.Diagnostics EventLog settings.
		/// </summary>
		long MaximumKilobytes { get; set; }
		int MinimumRetentionDays { get; set; }
		OverflowAction OverflowAction { get; set; }

		EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor);
		EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor, bool replaceInternal);
		/// <summary>
		/// Longest registration overload, which adds replaceInternal and throwException to the
		/// descriptor.
		/// </summary>
		EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor, bool replaceInternal, bool throwException);

		void WriteLog(string eventMessage, EventLogEntryType eventType);
		void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId);
		/// <summary>
		/// categoryId is a short, matching the 16-bit category of System.Diagnostics EventLog
		/// entries.
		/// </summary>
		void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, short categoryId);
		void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, short categoryId, byte[] rawData);

		void DeleteEventLog();
		void ClearEventLog();

		/// <summary>
		/// Descriptor overloads repeat the operations above for the log named by the descriptor.
		/// </summary>
		void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType);
		void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId);
		void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId, short categoryId);
		void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId, short categoryId, byte[] rawData);

		void DeleteEventLog(EventLogDescriptor descriptor);
		void ClearEventLog(EventLogDescriptor descriptor);
	}
}
