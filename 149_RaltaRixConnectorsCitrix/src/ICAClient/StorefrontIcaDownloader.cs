using System;
using System.Net;
using Torrovio.RaltaRix.Citrix;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Downloads the ICA file of a Citrix context from its StoreFront website.
    /// </summary>
    public class StorefrontIcaDownloader
    {
        private readonly CitrixContextData mContextData;
        private readonly ICitrixCredentialManager mCredentialManager;

        public StorefrontIcaDownloader(CitrixContextData contextData, ICitrixCredentialManager credentialManager)
        {
            mContextData = contextData;
            mCredentialManager = credentialManager;
        }

        /// <summary>
        /// Why the last download failed; empty when it did not.
        /// </summary>
        public string FailReason { get; private set; } = string.Empty;

        /// <summary>
        /// Downloads the ICA file from the context's StoreFront URL and saves it as the given file.
        /// </summary>
        public bool GetIcaFileFromStorefront(string icaFileName)
        {
            FailReason = string.Empty;
            if (string.IsNullOrEmpty(mContextData.StorefrontUrl))
            {
                FailReason = "No StoreFront URL is set for context " + mContextData.Name;
                return false;
            }

            using (WebClient client = new WebClient())
            {
                if (mContextData.UsePassthroughAuthentication)
                {
                    client.UseDefaultCredentials = true;
                }
                else if (mCredentialManager.GetCitrixCredentials(mContextData.Name, out var username, out var password, out var domain))
                {
                    client.Credentials = new NetworkCredential(username, password, domain);
                }
                else
                {
                    FailReason = "No Citrix credentials available for context " + mContextData.Name;
                    return false;
                }

                try
                {
                    client.DownloadFile(mContextData.StorefrontUrl, icaFileName);
                }
                catch (WebException ex)
                {
                    FailReason = ex.Message;
                    return false;
                }
            }
            return true;
        }
    }
}
