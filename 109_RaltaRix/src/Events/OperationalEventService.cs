using System;
using System.Globalization;
using RaltaRix.Design;
using RaltaRix.Server.Events;
using Torrovio.RaltaRix;

namespace RaltaRix.Events
{
    /// <summary>
    /// Puts the runtime's operational events (started, shut down, package loaded, fatal exception, the user's last
    /// login) on the agent's event bus as <see cref="EventSource.Operational"/> events named after what happened,
    /// with their details as metadata. It sends from the start until it is stopped; Start (or Initialize) sends again.
    /// </summary>
    [Service(typeof(IOperationalEventService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class OperationalEventService : IOperationalEventService
    {
        private readonly IEventDataService mEventDataService;
        private volatile bool mStopped;

        public OperationalEventService(IEventDataService eventDataService)
        {
            mEventDataService = eventDataService;
        }

        public void Initialize()
        {
            Start();
        }

        public void Start()
        {
            mStopped = false;
        }

        public void Stop()
        {
            mStopped = true;
        }

        public void SendRuntimeStarted()
        {
            Send(NewEvent("RuntimeStarted"));
        }

        public void SendRuntimeShutdown(bool userInitiated)
        {
            var args = NewEvent("RuntimeShutdown");
            args.AddData(EventMetadataInstance.Create("UserInitiated", EventMetadataType.Attribute, userInitiated.ToString()));
            Send(args);
        }

        public void SendPackageLoaded(string packageName, ComponentIdentity packageId, string packageVersion, string configurationName)
        {
            var args = NewEvent("PackageLoaded");
            args.AddData(EventMetadataInstance.Create("PackageName", EventMetadataType.Attribute, packageName));
            args.AddData(EventMetadataInstance.Create("PackageId", EventMetadataType.Dimension, packageId?.ToString()));
            args.AddData(EventMetadataInstance.Create("PackageVersion", EventMetadataType.Attribute, packageVersion));
            if (configurationName != null)
            {
                args.AddData(EventMetadataInstance.Create("ConfigurationName", EventMetadataType.Attribute, configurationName));
            }
            Send(args);
        }

        public void SendFatalException(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            var args = NewEvent("FatalException");
            args.AddData(EventMetadataInstance.Create("ExceptionType", EventMetadataType.Attribute, ex.GetType().FullName));
            args.AddData(EventMetadataInstance.Create("Message", EventMetadataType.Attribute, ex.Message));
            Send(args);
        }

        public void SendUserLastLogin(DateTime lastLoginTime)
        {
            var args = NewEvent("UserLastLogin");
            args.AddData(EventMetadataInstance.Create("LastLoginTime", EventMetadataType.Attribute, lastLoginTime.ToString("o", CultureInfo.InvariantCulture)));
            Send(args);
        }

        private static EventDataArgs NewEvent(string eventName)
        {
            return new EventDataArgs(eventName, EventSource.Operational, TimeZoneInfo.Local);
        }

        private void Send(EventDataArgs args)
        {
            if (!mStopped)
            {
                mEventDataService.OnEventDataOccurred(this, args);
            }
        }
    }
}
