/*
 * Builds, for each credential of a sited adapter, a CredentialMonitor over its user-name, password
 * and login controls, keeps the monitors keyed by application key, and passes login requests to
 * them. Each control is found by resolving its ComponentIdentity through the site's
 * IComponentIndexService in MonitorControl, which returns null for an empty identity, a missing
 * instance, a non-MatchControl or the wrong interface. Start rebuilds the map from scratch; Stop
 * stops every monitor and then empties it. PerformLogin can only find a monitor after Start has
 * run and before Stop.
 */
using RaltaRix;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.AssistedSignOn
{
    /// <summary>
    /// Service to find and control GUI controls using Credentials supplied by <see cref="Adapter.Credentials"/>.
    /// </summary>
    /// <remarks>
    /// <para>Sites to Adapter and manages that adapter's Credentials.</para>
    /// <para>When the <see cref="Start"/> is called this class iterates through the
    /// Credentials and creates a monitor for each one whose login controls can be found.</para>
    /// <para>When Stop is called the monitors stop monitoring.</para>
    /// </remarks>
    public class CredentialAutoFillService
    {
        #region Constructor
        /// <summary>
        /// Constructs service to find and control GUI controls using the Credentials supplied.
        /// </summary>
        /// <param name="adapter"></param>
        /// <seealso cref="Start"/>
        public CredentialAutoFillService(Adapter adapter)
        {
            // The adapter is kept for later Start and Stop calls, so an unsited one is rejected
            // here rather than on the first Start.
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            if (adapter.Site == null)
                throw new ApplicationException("Adapter is not sited");

            mAdapter = adapter;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Create a monitor instance that monitors GUI controls for the supplied credential.
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="adapter"></param>
        /// <returns>
        /// <see cref="CredentialMonitor"/> for the credential associated controls.
        /// null if there were no controls in <see cref="Credential"/> that were able to be matched/monitored.
        /// </returns>
        public static CredentialMonitor CreateMonitor(Credential credential, IAdapter adapter)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");
            if (adapter == null)
                throw new ArgumentNullException("adapter");
            if (adapter.Site == null)
                throw new ApplicationException("Adapter is not sited.");

            // Text boxes must implement ICredentialTextBox and the button must implement
            // ICredentialButton; a control of the wrong type comes back null instead of throwing.
            MatchControl userNameControl = MonitorControl<ICredentialTextBox>(credential.UserNameControl, adapter.Site);
            MatchControl passwordControl = MonitorControl<ICredentialTextBox>(credential.PasswordControl, adapter.Site);
            MatchControl loginControl = MonitorControl<ICredentialButton>(credential.LoginControl, adapter.Site);

            // A monitor is built when at least one of the three controls resolves: if only the
            // password box is found, the monitor gets null for the user-name and login controls.
            if (userNameControl == null && passwordControl == null && loginControl == null)
            {
                Diagnostic.TraceInfo(TraceCategory.ASSISTED_SIGN_ON, adapter, string.Format("{0}.{1}(). Will not monitor applicationKey: '{2}'.  Did not find all login controls.", typeof(CredentialAutoFillService).Name, "CreateMonitor", credential.ApplicationKey));
                return null;
            }

            return new CredentialMonitor(credential, adapter, userNameControl, passwordControl, loginControl);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Creates a monitor for each credential of the adapter whose login controls can be found.
        /// </summary>
        /// <seealso cref="Stop"/>
        public void Start()
        {
            // Clearing first lets Start be called again; otherwise Add would throw on keys left
            // from the previous run.
            mMonitorFromAppKey.Clear();
            foreach (Credential credential in mAdapter.Credentials)
            {
                CredentialMonitor monitor = CreateMonitor(credential, mAdapter);
                if (monitor != null)
                {
                    // Add throws ArgumentException when two credentials have keys that differ only
                    // in case, because the dictionary ignores case, and it throws
                    // ArgumentNullException for a null key.
                    mMonitorFromAppKey.Add(credential.ApplicationKey, monitor);
                }
            }
        }

        /// <summary>
        /// Stops having the service look for changes in the location of login controls, etc.
        /// </summary>
        /// <seealso cref="Start"/>
        /// <seealso cref="CredentialAutoFillService"/>
        public void Stop()
        {
            foreach (CredentialMonitor monitor in mMonitorFromAppKey.Values)
            {
                // Each monitor is stopped in its own try so that one failure is logged and the
                // rest are still stopped.
                try
                {
                    monitor.StopMonitoring();
                }
                catch (Exception err)
                {
                    Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, string.Format("CredentialAutoFillService.Stop() - Error when trying to stop monitoring credentials.  Adapter: '{0}' CredentialsName: '{1}'", mAdapter.Name, monitor.ApplicationKey));
                    Diagnostic.PublishException(err);
                }
            }
            // The map is cleared only after the loop, because changing a dictionary while
            // enumerating its Values throws.
            mMonitorFromAppKey.Clear();
        }

        /// <summary>
        /// Logs in to applicationKey.
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        public bool PerformLogin(string applicationKey)
        {
            // An empty key is rejected the same way as null.
            if (string.IsNullOrEmpty(applicationKey))
                throw new ArgumentNullException("applicationKey");

            CredentialMonitor monitor;
            // The lookup ignores case, so "App" finds a monitor stored under "APP"; a missing key
            // is only traced and gives false.
            if (!mMonitorFromAppKey.TryGetValue(applicationKey, out monitor))
            {
                Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, string.Format("CredentialAutoFillService.PerformLogin() - Could not find Monitor for AppKey: '{0}'.  There may have been no controls defined for this application.", applicationKey));
                return false;
            }

            return monitor.PerformLogin();
        }
        #endregion
        #region Statics

        /// <summary>
        /// Locates the control defined by the ComponentId and returns the MatchControl that controls it.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="ServiceNotAvailableException" />
        /// <param name="serviceProvider">Object hosting <see cref="IComponentIndexService"/>.</param>
        /// <typeparam name="T">Type of control wanted.</typeparam>
        /// <param name="compId">Component identity.</param>
        internal static MatchControl MonitorControl<T>(ComponentIdentity compId, IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            // The empty-identity check comes before the service lookup, so a credential with an
            // undefined control does not need the service.
            if (ComponentIdentity.IsNullOrEmpty(compId))
                return null;

            IComponentIndexService compIndexSvc = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            // Unlike the other failures, which return null, a missing service throws, and the
            // exception passes out through CreateMonitor and Start.
            if (compIndexSvc == null)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));

            object rawControl = compIndexSvc.GetInstance(compId);

            if (rawControl == null)
            {
                Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, "CredentialAutoFillService.MonitorControl - Unable to find entry for ComponentId:" + compId);
                return null;
            }

            // The instance must pass two checks, being a MatchControl and being a T; each failure
            // is traced with the component id.
            MatchControl result = rawControl as MatchControl;

            if (result == null)
            {
                Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, "CredentialAutoFillService.MonitorControl - Cannot monitor control.  Not a MatchControl.  ComponentId:" + compId);
                return null;
            }

            if (!(result is T))
            {
                Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, string.Format("CredentialAutoFillService.MonitorControl - Cannot monitor control.  Not of type: '{0}' ComponentId: {1}", typeof(T), compId));
                return null;
            }

            return result;
        }
        #endregion

        #region Instance Members
        /// <summary>
        /// Ordinal, case-insensitive keys govern both duplicate detection in Start and lookup in
        /// PerformLogin.
        /// </summary>
        readonly Dictionary<string, CredentialMonitor> mMonitorFromAppKey = new Dictionary<string, CredentialMonitor>(StringComparer.OrdinalIgnoreCase);
        Adapter mAdapter;
        #endregion
    }
}
