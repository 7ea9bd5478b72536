/*
 * Keeps the Registration Operator credentials in static fields, filled from a secure data store
 * that is chosen once. Initialize must run first, because every other member uses the store it
 * opens. ReadRpaCredentials loads the store, retrying with random pauses when the entry is
 * missing. Once a read has finished its retries or found the entry, the result is cached, and
 * later reads and AreRpaCredentialsAvailable return it without going back to the store.
 * SaveRpaCredentials writes to the store and updates the same cached values.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.Utils.Extensions;
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace RaltaRix.Server
{
    public static class RpaCredentialsHelper
    {
        public const string REGISTRATION_OPERATOR = "RegistrationOperator";

        private const string PROVIDER_NOT_SUPPORTED_MESSAGE = "Current ProviderType is {0}. Please configure credentials using {0} portal.";

        /// <summary>
        /// The loop counter starts at 0 and the loop stops once it reaches this value, so there are
        /// at most four loads with three pauses between them.
        /// </summary>
        private const int RPA_REG_OP_RETRY = 3;

        // 1000 = 1 sec
        private const int RPA_REG_OP_WAIT_LOWER_MS = 1000;

        // 10000 = 10 sec
        private const int RPA_REG_OP_WAIT_UPPER_MS = 10000;

        /// <summary>
        /// Set by SaveRpaCredentials and by a successful read; once mRpaInitialized is true, reads
        /// return these values as they are.
        /// </summary>
        private static SecureString mRpaUserName;

        private static SecureString mRpaPassword;

        private static ISecureDataStore mSecureDataStore;

        private static ISecureDataStoreService mSecureDataStoreService;

        /// <summary>
        /// Read without a lock. Once it is set, ReadRpaCredentials never loads the store again, so
        /// a finished read that found nothing keeps returning nulls.
        /// </summary>
        private static volatile bool mRpaInitialized;

        /// <summary>
        /// Makes Initialize act only on its first call; later providers are ignored.
        /// </summary>
        private static bool mInitialized;

        /// <summary>
        /// Gets whether Registration Operator credentials are available and non-empty
        /// in the configured secure data store.
        /// </summary>
        public static bool AreRpaCredentialsAvailable
        {
            get
            {
                try
                {
                    ReadRpaCredentials(out SecureString userName, out SecureString password);
                    // Both values must be non-null and non-empty to count as available.
                    return userName != null && userName.Length > 0 && password != null && password.Length > 0;
                }
                catch (Exception e)
                {
                    // Any exception becomes false here, including the NotSupportedException that
                    // ReadRpaCredentials throws for Azure-type scopes.
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"{nameof(RpaCredentialsHelper)} - Exception thrown while retrieving Registration Operator Credentials.");
                    Diagnostic.PublishException(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets whether the current secure data store scope supports prompting the user
        /// for Registration Operator credentials via a dialog.
        /// Returns true only for RpaPageAndCredentialsSetUp and RpaCredentialsSetUp.
        /// </summary>
        public static bool ShouldShowCredentialsDialog
        {
            get
            {
                // This must be kept in step with the onboarding check inside ReadRpaCredentials.
                return mSecureDataStore.Scope == DataStoreType.RpaPageAndCredentialsSetUp
                    || mSecureDataStore.Scope == DataStoreType.RpaCredentialsSetUp;
            }
        }

        /// <summary>
        /// Initializes the Credential Helper with the CRM's RPA provider credentials.
        /// </summary>
        /// <param name="serviceProvider">The service provider/</param>
        public static void Initialize(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (mInitialized)
            {
                return;
            }

            mInitialized = true;

            mSecureDataStoreService = serviceProvider.GetService<ISecureDataStoreService>();
            // The store is requested with RpaCredentialsSetUp, but the scope checks read the
            // store's own Scope, which the store reports.
            mSecureDataStore = mSecureDataStoreService.GetStore(DataStoreType.RpaCredentialsSetUp, SourceComponent.RegistrationOperator);
        }

        /// <summary>
        /// Saves the Registration Operator username and password into the secure data store.
        /// Note that direct save is only supported for CredentialStore.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        public static void SaveRpaCredentials(SecureString userName, SecureString password)
        {
            SecureDataEntry credentials = new SecureDataEntry
            {
                UserName = userName.FromSecureString(),
                Password = password.FromSecureString()
            };

            mSecureDataStore.SetCredentials(REGISTRATION_OPERATOR, credentials);
            // SetCredentials changes the entry in the store, and Save persists it.
            mSecureDataStore.Save<CredentialStoreSecureDataEntryCollection>();
            // The cache is filled but mRpaInitialized stays unchanged, so if no read has finished
            // yet, the next read still loads from the store.
            mRpaUserName = userName;
            mRpaPassword = password;
        }

        /// <summary>
        /// Reads the Registration Operator username and password from the secure data store.
        /// Note that direct read is only supported for CredentialStore and RemoteConfiguration.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        public static void ReadRpaCredentials(out SecureString userName, out SecureString password)
        {
            userName = null;
            password = null;

            if (mRpaInitialized)
            {
                userName = mRpaUserName;
                password = mRpaPassword;
                return;
            }

            // The loop has no condition. It ends on success, on running out of retries, or by
            // returning early in an onboarding scope.
            for (int i = 0; ; i++)
            {
                mSecureDataStore.Load<CredentialStoreSecureDataEntryCollection>();
                if (mSecureDataStore.GetCredentials(REGISTRATION_OPERATOR, out SecureDataEntry credentials))
                {
                    Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, $"{nameof(RpaCredentialsHelper)} - Successfully retrieved RPA Registration Operator credentials.");
                    mRpaUserName = credentials.UserName.ToSecureString();
                    mRpaPassword = credentials.Password.ToSecureString();
                    userName = mRpaUserName;
                    password = mRpaPassword;
                    break;
                }

                // This return skips setting mRpaInitialized, so every later call loads the store
                // again until credentials appear.
                if (mSecureDataStore.Scope == DataStoreType.RpaPageAndCredentialsSetUp
                    || mSecureDataStore.Scope == DataStoreType.RpaCredentialsSetUp)
                {
                    // Do not fail or wait when onboarding flows. Let the User update the credentials from page.
                    return;
                }

                // When i reaches 3, the fourth load has just failed, yet the message reports 3
                // attempts.
                if (i >= RPA_REG_OP_RETRY)
                {
                    Diagnostic.TraceWarning(TraceCategory.ROBOTICS, $"{nameof(RpaCredentialsHelper)} - Failed to retrieve RPA Registration Operator credentials after '{i}' attempt(s).");
                    break;
                }

                Diagnostic.TraceWarning(TraceCategory.ROBOTICS, $"{nameof(RpaCredentialsHelper)} - Failed to retrieve RPA Registration Operator credentials, will wait and retry. attempt '{i}'.");
                // The upper bound of GetInt32 is exclusive, so each pause lasts 1000 to 9999 ms
                // and blocks the calling thread.
                Thread.Sleep(RandomNumberGenerator.GetInt32(RPA_REG_OP_WAIT_LOWER_MS, RPA_REG_OP_WAIT_UPPER_MS));
            }

            // Reached after either a success or running out of retries; from here on, reads are
            // served from the cache.
            mRpaInitialized = true;

            // The throw needs both values to be missing. For scopes other than the three listed,
            // the method returns nulls without an error. After a throw, later calls return the
            // cached nulls instead of throwing again.
            if ((userName == null || userName.Length == 0) && (password == null || password.Length == 0))
            {
                if (mSecureDataStore.Scope == DataStoreType.Azure
                    || mSecureDataStore.Scope == DataStoreType.RpaCredentialStore
                    || mSecureDataStore.Scope == DataStoreType.AzureKeyVault)
                {
                    throw new NotSupportedException(string.Format(PROVIDER_NOT_SUPPORTED_MESSAGE, mSecureDataStore.Scope.ToString()));
                }
            }
        }
    }
}
