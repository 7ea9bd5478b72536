/*
 * Makes sure Citrix credentials exist in the assisted sign-on store before a connection, and reads
 * them back for it. CheckCitrixCredentials returns early for passthrough authentication and
 * upgrader connections. Otherwise it may register an empty entry under the context name, show the
 * credential dialog, and remove the entry if the user cancels. GetCitrixCredentials then reads
 * user, password and domain from that entry.
 */
using System;
using RaltaRix;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(ICitrixCredentialManager), ServiceType.Transient, SupportedContainers.Client | SupportedContainers.Application | SupportedContainers.Server)]
    public class CitrixCredentialManager : ICitrixCredentialManager
    {
        private const string ASO_TITLE = "Enter Citrix credentials";
        private const string ASO_APP_CATEGORY = "Citrix";

        private readonly IAssistedSignOnService mAsoService;

        #region Constructors

        public CitrixCredentialManager(IAssistedSignOnService asoManagerService)
        {
            this.mAsoService = asoManagerService;
        }

        #endregion Constructors

        #region Methods and Functions

        /// <summary>
        /// The dialog is shown when an empty entry was just added or when ShowCitrixPasswordDialog
        /// is set. Cancelling is an error only when no credentials existed before: the temporary
        /// entry is removed and ApplicationException is thrown. Cancelling over existing
        /// credentials keeps them and returns normally.
        /// </summary>
        public void CheckCitrixCredentials(string contextName, CitrixContextData data)
        {
            if (String.IsNullOrEmpty(contextName))
            {
                throw new ArgumentNullException(nameof(contextName));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.UsePassthroughAuthentication)
            {
                return;
            }

            if (data.CitrixConnectionType == CitrixConnectionType.CitrixUpgrader)
            {
                return;
            }

            bool did_I_just_add_cred = false;
            ICredentialInfo cred_info = this.mAsoService.GetCredentials(contextName, null);
            if (cred_info == null)
            {
                // Add a temporary credential so that we can use the ASO infrastructure
                this.mAsoService.AddApplication(contextName, "", "", "", "", CitrixCredentialManager.ASO_APP_CATEGORY, true);

                did_I_just_add_cred = true;
            }

            bool wasCancelledByUser = false;
            if (did_I_just_add_cred || data.ShowCitrixPasswordDialog)
            {
                this.mAsoService.ShowCredentialDialog(contextName, CitrixCredentialManager.ASO_TITLE, out wasCancelledByUser);
            }

            if (cred_info == null && wasCancelledByUser)
            {
                this.mAsoService.RemoveApplication(contextName);
                throw new ApplicationException("No credentials entered for Citrix. Credentials are required.");
            }
        }

        /// <summary>
        /// Also rejects whitespace-only names. The outputs are set to empty strings before the
        /// lookup, so when no entry is stored and false is returned, all three are empty.
        /// </summary>
        public bool GetCitrixCredentials(string contextName, out string userName, out string password, out string domain)
        {
            if (String.IsNullOrWhiteSpace(contextName))
            {
                throw new ArgumentNullException(nameof(contextName));
            }

            userName = password = domain = String.Empty;

            ICredentialInfo cred_info = this.mAsoService.GetCredentials(contextName, null);

            if (cred_info == null)
            {
                return false;
            }

            userName = cred_info.UserName;
            password = cred_info.Password;
            domain = cred_info.Domain;

            return true;
        }

        #endregion Methods and Functions

    }
}
