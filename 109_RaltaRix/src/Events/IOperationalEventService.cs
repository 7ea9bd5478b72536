/*
 * Operational event sender with Initialize, Start and Stop lifecycle calls and one Send method per
 * event kind. The events cover runtime start and shutdown, package loads, fatal exceptions and
 * last login time.
 */
using System;
using RaltaRix.Design;
using VeracodeAttributes;

namespace RaltaRix.Events
{
    public interface IOperationalEventService
    {
        void Initialize();
        void Start();
        void Stop();
        void SendRuntimeStarted();
        /// <summary>
        /// The flag tells whether the user started the shutdown.
        /// </summary>
        void SendRuntimeShutdown( bool userInitiated );
        void SendPackageLoaded(string packageName, ComponentIdentity packageId, string packageVersion, string configurationName);
        void SendFatalException(Exception ex);
        void SendUserLastLogin(DateTime lastLoginTime );
    }
}
