using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torrovio.RaltaRix;

namespace RaltaRix.Services
{
    /// <summary>
    /// Registers and hands out the event log instances of a run, one a log (name, source, machine), and writes to its
    /// own: the product's source in the log the Event Log component takes by default, made at its first use.
    /// </summary>
    [Service(typeof(IEventLoggingService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class EventLoggingService : IEventLoggingService
    {
        private readonly Dictionary<EventLogDescriptor, EventLogInstance> mInstances = new Dictionary<EventLogDescriptor, EventLogInstance>(EventLogDescriptorComparer.Instance);
        private EventLogInstance mInternal;

        private EventLogInstance Internal => mInternal ?? RegisterLogInstance(Descriptor, true, false);

        public bool Enabled { get => Internal?.Enabled ?? false; set { if (Internal != null) Internal.Enabled = value; } }
        public EventLogEntryType LogLevel { get => Internal?.LogLevel ?? EventLogInstance.DEFAULT_LOG_LEVEL; set { if (Internal != null) Internal.LogLevel = value; } }
        public string LogName => Descriptor.LogName;
        public string Source => Descriptor.Source;
        public string MachineName => Descriptor.MachineName;
        public EventLogDescriptor Descriptor => mInternal?.Descriptor ?? new EventLogDescriptor("OS_AUTOMATION", BrandingResourceManager.GetProductNameBase(), EventLogInstance.DEFAULT_MACHINE_NAME);
        public long MaximumKilobytes { get => Internal?.MaximumKilobytes ?? EventLogInstance.DEFAULT_EVENT_LOG_SIZE_KB; set { if (Internal != null) Internal.MaximumKilobytes = value; } }
        public int MinimumRetentionDays { get => Internal?.MinimumRetentionDays ?? EventLogInstance.DEFAULT_RETENTION_DAYS; set { if (Internal != null) Internal.MinimumRetentionDays = value; } }
        public OverflowAction OverflowAction { get => Internal?.OverflowAction ?? EventLogInstance.DEFAULT_OVERFLOW_ACTION; set { if (Internal != null) Internal.OverflowAction = value; } }

        public EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor) => RegisterLogInstance(descriptor, false, false);

        public EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor, bool replaceInternal) => RegisterLogInstance(descriptor, replaceInternal, false);

        /// <summary>
        /// The instance of the log, made and kept at its first registration; with replaceInternal it becomes the service's
        /// own. A log that cannot be made or attached to throws with throwException, else gives null.
        /// </summary>
        public EventLogInstance RegisterLogInstance(EventLogDescriptor descriptor, bool replaceInternal, bool throwException)
        {
            lock (mInstances)
            {
                if (!mInstances.TryGetValue(descriptor, out var instance))
                {
                    try
                    {
                        instance = new EventLogInstance(descriptor);
                    }
                    catch (Exception) when (!throwException)
                    {
                        // the instance has published why
                        return null;
                    }
                    mInstances.Add(descriptor, instance);
                }
                if (replaceInternal)
                    mInternal = instance;
                return instance;
            }
        }

        public void WriteLog(string eventMessage, EventLogEntryType eventType) => Internal?.WriteLog(eventMessage, eventType);
        public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId) => Internal?.WriteLog(eventMessage, eventType, eventId);
        public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, short categoryId) => Internal?.WriteLog(eventMessage, eventType, eventId, categoryId);
        public void WriteLog(string eventMessage, EventLogEntryType eventType, int eventId, short categoryId, byte[] rawData) => Internal?.WriteLog(eventMessage, eventType, eventId, categoryId, rawData);
        public void DeleteEventLog() => DeleteEventLog(Descriptor);
        public void ClearEventLog() => Internal?.ClearLog();

        public void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType) => RegisterLogInstance(descriptor)?.WriteLog(eventMessage, eventType);
        public void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId) => RegisterLogInstance(descriptor)?.WriteLog(eventMessage, eventType, eventId);
        public void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId, short categoryId) => RegisterLogInstance(descriptor)?.WriteLog(eventMessage, eventType, eventId, categoryId);
        public void WriteLog(EventLogDescriptor descriptor, string eventMessage, EventLogEntryType eventType, int eventId, short categoryId, byte[] rawData) => RegisterLogInstance(descriptor)?.WriteLog(eventMessage, eventType, eventId, categoryId, rawData);
        public void ClearEventLog(EventLogDescriptor descriptor) => RegisterLogInstance(descriptor)?.ClearLog();

        /// <summary>
        /// Deletes the log and forgets its instance; the service's own is made again at its next use.
        /// </summary>
        public void DeleteEventLog(EventLogDescriptor descriptor)
        {
            var instance = RegisterLogInstance(descriptor);
            lock (mInstances)
            {
                mInstances.Remove(descriptor);
                if (instance == mInternal)
                    mInternal = null;
            }
            instance?.DeleteLog();
        }
    }
}
