/*
 * Holds the identity of an event log target as three read-only strings, and supplies an equality
 * comparer so descriptors can serve as dictionary or set keys. The comparer treats two descriptors
 * as equal only when the log name, source and machine name all compare equal. Its hash sums the
 * three string hashes, so equal descriptors hash alike.
 */
using System;
using System.Collections.Generic;


namespace RaltaRix.Services
{
	/// <summary>
	/// Represents an event log to write events to.
	/// </summary>
	public class EventLogDescriptor
	{
		/// <summary>
		/// The name of the event log.
		/// </summary>
		public readonly string LogName;
		
		/// <summary>
		/// The source specifying the Windows application that is writing the event.
		/// </summary>
		public readonly string Source;
		
		/// <summary>
		/// The name of the machine where events should be written.
		/// </summary>
		public readonly string MachineName;
		
		/// <summary>
		/// Initializes a new instance of the EventLogDescriptor class.
		/// </summary>
		/// <param name="logName">The name of the event log.</param>
		/// <param name="source">The source that will be used to write log events.</param>
		/// <param name="machineName">The name of the machine where events should be written.</param>
		public EventLogDescriptor(string logName, string source, string machineName)
		{
			this.LogName = logName;
			this.Source = source;
			this.MachineName = machineName;
		}
	}
	
	/// <summary>
	/// Provides comparision for EventLogDescriptor objects.
	/// </summary>
	public class EventLogDescriptorComparer : IEqualityComparer<EventLogDescriptor>
	{
		private static int CompareEventLogDescriptor(EventLogDescriptor a, EventLogDescriptor b)
		{
			// String.Compare is culture-sensitive and case-sensitive; a null field sorts before
			// any non-null string, and two nulls compare equal.
			int logNameResult = String.Compare(a.LogName, b.LogName);
			int sourceResult = String.Compare(a.Source, b.Source);
			int machineNameResult = String.Compare(a.MachineName, b.MachineName);
			
			if (logNameResult == 0 && sourceResult == 0 && machineNameResult == 0)
			{
				return 0;
			}
			else if (logNameResult != 0)
			{
				// Log name decides first, then source, then machine name, so the result orders
				// like a three-part key; log names "A" and "B" give a negative result whatever the
				// other fields hold.
				return logNameResult;
			}
			else if (sourceResult != 0)
			{
				return sourceResult;
			}
			else if (machineNameResult != 0)
			{
				return machineNameResult;
			}
			
			return -1;
		}
		
		public static readonly EventLogDescriptorComparer Instance = new EventLogDescriptorComparer();
		
		public bool Equals(EventLogDescriptor x, EventLogDescriptor y)
		{
			return CompareEventLogDescriptor(x, y) == 0;
		}
		
		public int GetHashCode(EventLogDescriptor obj)
		{
			// Each field's GetHashCode is called directly, so a descriptor with a null field
			// throws here; an overflowing sum wraps silently in the default unchecked context.
			return obj.LogName.GetHashCode() + obj.Source.GetHashCode() + obj.MachineName.GetHashCode();
		}
	}
}
