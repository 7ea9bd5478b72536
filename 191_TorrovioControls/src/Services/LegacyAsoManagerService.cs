/*
 * Exposes the assisted sign-on manager's operations as an injectable service by forwarding every
 * call, unchanged, to the IAsoManagerService given to the constructor. Each operation comes in two
 * overloads: one returns nothing, and the other returns a bool plus an out message produced by the
 * inner service. Keys, domains, user names and passwords pass straight through. The class keeps no
 * state apart from the inner service reference, so every effect belongs to that service.
 */
using Torrovio.RaltaRix;
using RaltaRixAssistedSignOn = RaltaRix.ApplicationFramework.AssistedSignOn;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Make the RaltaRixAssistedSignOn.IAsoManagerService injectable.
    /// </summary>
    [AutomationDisplayName("AsoManager")]
    [Service(typeof(ILegacyAsoManagerService), ServiceType.Bean)]
    public class LegacyAsoManagerService : ILegacyAsoManagerService
    {
        /// <summary>
        /// The only field, so all behaviour depends on what the container supplies here; a null
        /// would surface as a NullReferenceException on the first call.
        /// </summary>
        readonly RaltaRixAssistedSignOn.IAsoManagerService mAsoManagerService;

        public LegacyAsoManagerService(RaltaRixAssistedSignOn.IAsoManagerService asoManagerService)
        {
            mAsoManagerService = asoManagerService;
        }

        /// <summary>
        /// No group or category is passed in this overload; the inner four-argument overload alone
        /// determines what applies.
        /// </summary>
        public void AddApplication( string applicationKey, string domain, string userName, string password )
        {
            mAsoManagerService.AddApplication( applicationKey, domain, userName, password );
        }

        /// <summary>
        /// The bool result and the message come directly from the inner service, and nothing here
        /// checks or rewrites them.
        /// </summary>
        public bool AddApplication( string applicationKey, string domain, string userName, string password, out string message )
        {
            return mAsoManagerService.AddApplication( applicationKey, domain, userName, password, out message );
        }

        public void AddApplication( string applicationKey, string domain, string userName, string password, string group, string category )
        {
            mAsoManagerService.AddApplication( applicationKey, domain, userName, password, group, category );
        }

        public bool AddApplication( string applicationKey, string domain, string userName, string password, string group, string category, out string message )
        {
            return mAsoManagerService.AddApplication( applicationKey, domain, userName, password, group, category, out message );
        }

        /// <summary>
        /// Both ClearPasswords overloads affect only the inner service; nothing here keeps a copy
        /// of credentials to clear.
        /// </summary>
        public void ClearPasswords()
        {
            mAsoManagerService.ClearPasswords();
        }

        public bool ClearPasswords( out string message )
        {
            return mAsoManagerService.ClearPasswords( out message );
        }

        public void RemoveApplication( string applicationKey )
        {
            mAsoManagerService.RemoveApplication( applicationKey );
        }

        public bool RemoveApplication( string applicationKey, out string message )
        {
            return mAsoManagerService.RemoveApplication( applicationKey, out message );
        }

        /// <summary>
        /// No method in this class calls SaveAsoFile by itself, so saving after changes is left to
        /// the caller.
        /// </summary>
        public void SaveAsoFile()
        {
            mAsoManagerService.SaveAsoFile();
        }

        public bool SaveAsoFile( out string message )
        {
            return mAsoManagerService.SaveAsoFile( out message );
        }

        /// <summary>
        /// Sets domain, user name and password in one call. SetDomain, SetUserName and SetPassword
        /// below each change just one of these for the same application key.
        /// </summary>
        public void SetCredentials( string applicationKey, string domain, string userName, string password )
        {
            mAsoManagerService.SetCredentials( applicationKey, domain, userName, password );
        }

        public bool SetCredentials( string applicationKey, string domain, string userName, string password, out string message )
        {
            return mAsoManagerService.SetCredentials( applicationKey, domain, userName, password, out message );
        }

        public void SetDomain( string applicationKey, string domain )
        {
            mAsoManagerService.SetDomain( applicationKey, domain );
        }

        public bool SetDomain( string applicationKey, string domain, out string message )
        {
            return mAsoManagerService.SetDomain( applicationKey, domain, out message );
        }


        public void SetUserName( string applicationKey, string userName )
        {
            mAsoManagerService.SetUserName( applicationKey, userName );
        }

        public bool SetUserName( string applicationKey, string userName, out string message )
        {
            return mAsoManagerService.SetUserName( applicationKey, userName, out message );
        }

        public void SetPassword( string applicationKey, string password )
        {
            mAsoManagerService.SetPassword( applicationKey, password );
        }

        public bool SetPassword( string applicationKey, string password, out string message )
        {
            return mAsoManagerService.SetPassword( applicationKey, password, out message );
        }
    }
}
