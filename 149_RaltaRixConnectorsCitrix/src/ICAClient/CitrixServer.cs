/*
 * Drives a scripted HTTP conversation with a Citrix web interface site to find the address of a
 * server for the configured published application. FindAvailableServer requests the login URL and,
 * if the login page comes back, posts credentials from the credential manager and follows a 302
 * redirect. It then fetches the application list under the frameset path, follows the
 * application's launch link, and reads the Address= entry from the returned ICA content. Every
 * request goes through the one HttpCommand in mCommand, which carries the cookies gathered along
 * the way.
 */
using System;
using System.IO;
using System.Net;
using RaltaRix.Connectors.Citrix.Http;
using Torrovio.RaltaRix.Citrix;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    public class CitrixServer
    {
        /// <summary>
        /// Created anew by each FindAvailableServer call; Login and GotoRedirectedPage send through
        /// it, so they rely on that call having set it and its cookies first.
        /// </summary>
        private HttpCommand mCommand;
        private readonly CitrixContextData mContextData;
        private readonly ICitrixCredentialManager mCredentialManager;

        public CitrixServer(CitrixContextData contextData, ICitrixCredentialManager credentialManager)
        {
            mContextData = contextData;
            mCredentialManager = credentialManager;
        }

        /// <summary>
        /// Logs into the Citrix server (IIS) and delivers an ICA file.  The server that
        /// the file came from is parsed from the .ica contents.
        /// </summary>
        /// <param name="serverAddress">Returns the IP address of the server located</param>
        /// <returns>True if a server address was obtained from a delivered .ICA file.
        /// Otherwise false</returns>
        public bool FindAvailableServer(ref string serverAddress)
        {
            bool result = false;

            ProgressFormContainer progress = new ProgressFormContainer(8, System.Diagnostics.TraceLevel.Verbose);
            progress.FormTitle = "Find Available Citrix Server";

            progress.Message = "Connecting to IIS server";
            // Default path for the application list; replaced by the directory of the redirect
            // Location when the login answers with 302.
            string frameSetPath = "/Citrix/MetaFrame/site/";
            mCommand = new HttpCommand(mContextData.CitrixWebHostName, mContextData.Port);
            // HttpCommand log messages are routed to the same verbose trace used by the steps
            // below.
            mCommand.Log += new HttpBase.LogEventDelegate(OnLogEvent);
            
            HttpCommandResponse response = mCommand.Send(HttpCommandCode.Get, mContextData.CitrixLoginUrl);
            progress.IncrementProgressBar();

            string sessionId;
            // Copying the session id from Set-Cookie into the command keeps every later request in
            // the same ASP.NET session.
            if (response.GetValueForHeaderNVP("Set-Cookie", "ASP.NET_SessionId", out sessionId))
            {
                mCommand.AddCookie("ASP.NET_SessionId", sessionId);
            }

            if (response.IsLogin)
            {
                progress.Message = "Logging in";

                response = Login();
                progress.IncrementProgressBar();

                string wiAuthId;
                // The auth cookie and the two explicit logon cookies are added only when the login
                // response sets WIAuthID.
                if (response.GetValueForHeaderNVP("Set-Cookie", "WIAuthID", out wiAuthId))
                {
                    mCommand.AddCookie("WIAuthID", wiAuthId);
                    mCommand.AddCookie("NFuse_LogonType", "Explicit");
                    mCommand.AddCookie("NFuse_AuthMethod", "Explicit");
                }
                if (response.ResponseCode == HttpCode.Found)
                {
                    progress.Message = "Going to redirected page";
                    string path = response.GetHeaderByTag("Location");
                    if (path != null)
                    {
                        // Example: Location "/Citrix/MetaFrame/site/default.aspx" gives the
                        // directory "\Citrix\MetaFrame\site" on Windows, and the replace turns it
                        // back into "/Citrix/MetaFrame/site", so the list is then requested at
                        // "/Citrix/MetaFrame/site/applist.aspx".
                        frameSetPath = Path.GetDirectoryName(path)?.Replace("\\", "/");
                    }
                    response = GotoRedirectedPage(response);
                }
                progress.IncrementProgressBar();
            }
            else if (response.IsClientDetect)
            {
                OnLogEvent("Client detection page received from web server");
            }

            // Reached both from the login path and directly when the first GET already returned
            // the frameset.
            if (response.IsFrameset)
            {
                OnLogEvent("Frameset retreived from web server");

                progress.Message = "Retrieving application list";
                response = mCommand.Send(HttpCommandCode.Get, frameSetPath + "/applist.aspx");
                progress.IncrementProgressBar();
            }

            if (response.IsApplicationsPage)
            {
                progress.Message = "Obtaining URL of published application";
                OnLogEvent("Applications page retreived from web server");
                string url;
                // On success url holds the quoted link text from the page, relative to
                // frameSetPath.
                if (FindApplicationLaunchElement(response.Message, out url))
                {
                    progress.IncrementProgressBar();
                    OnLogEvent("Found application launch URL: " + url);
                    response = mCommand.Send(HttpCommandCode.Get, frameSetPath + "/" + url);
                    if (response.ResponseCode == HttpCode.Found)
                    {
                        progress.Message = "Going to redirected page";
                        response = GotoRedirectedPage(response);
                    }
                    progress.IncrementProgressBar();
                    progress.Message = "Obtaining Citrix server address";
                    // pull the addresss
                    int addrIndex = response.Message.IndexOf("Address=");
                    if (addrIndex >= 0)
                    {
                        int addrEndIndex = response.Message.IndexOf(':', addrIndex);
                        int lineEndIndex = response.Message.IndexOfAny(new[] { '\r', '\n' }, addrIndex);
                        if (lineEndIndex >= 0 && (addrEndIndex < 0 || lineEndIndex < addrEndIndex))
                        {
                            addrEndIndex = lineEndIndex;
                        }
                        // When neither a colon nor a line break follows, addrEndIndex stays
                        // negative and result remains false.
                        if (addrEndIndex >= 0 && addrEndIndex > addrIndex)
                        {
                            string sub = response.Message.Substring(addrIndex, addrEndIndex - addrIndex);
                            serverAddress = sub.Split('=')[1];
                            result = true;
                            OnLogEvent("Found Citrix Server \"" + serverAddress + "\"");
                        }
                        progress.IncrementProgressBar();
                    }
                    else
                    {
                        OnLogEvent("*** Unable to locate Address entry in .ica file stream");
                    }
                }
                else
                {
                    OnLogEvent("*** Unable to locate launch link for published application on Applications page.***");
                    OnLogEvent("    Make sure the capitalization for the application name matches exactly");
                }
            }
            else
            {
                OnLogEvent("Failed to find applications page.  HTTP response:\n" + response.HttpStream);
            }
            // Runs on every path that returns normally, so the form is closed whether or not an
            // address was found.
            progress.IncrementProgressBar();
            progress.Message = "Done";
            progress.CloseProgressForm();
            
            return result;
        }

        /// <summary>
        /// Logs into the Citrix Web Site.
        /// </summary>
        /// <returns></returns>
        private HttpCommandResponse Login()
        {
            string login;
            string password;
            string domain;
            // Missing credentials end the whole lookup with an ApplicationException rather than a
            // false result.
            if (!mCredentialManager.GetCitrixCredentials(mContextData.Name, out login, out password, out domain))
            {
                throw new ApplicationException($"No Citrix credentials available for context {mContextData.Name}");
            }
            
            // Each credential is URL-encoded so characters such as '&', '=' or spaces in a
            // password cannot split or corrupt the form body.
            string body =
                $"LoginType=Explicit&user={WebUtility.UrlEncode(login)}&password={WebUtility.UrlEncode(password)}&domain={WebUtility.UrlEncode(domain)}&submitMode=submit" +
                "&slLanguage=en&ReconnectAtLoginOption=DisconnectedAndActive&login=Log+In";

            // The post goes to the same login URL that served the login page.
            return mCommand.Send(HttpCommandCode.Post, mContextData.CitrixLoginUrl, body);
        }

        /// <summary>
        /// Grabs the HTTP page found as the value of the "Location" entry in the header stream
        /// </summary>
        /// <param name="httpCommandResponse">HTTP response</param>
        /// <returns>HttpCommandResponse object for the response stream</returns>
        private HttpCommandResponse GotoRedirectedPage(HttpCommandResponse httpCommandResponse)
        {
            string gotoURL;
            // Stays null when the response has no Location header; callers receive that null as
            // the next response.
            HttpCommandResponse response = null;
            gotoURL = httpCommandResponse.GetHeaderByTag("Location");
            if (gotoURL != null)
            {
                OnLogEvent("Found redirect in HTTP 302: " + gotoURL);
                response = mCommand.Send(HttpCommandCode.Get, gotoURL);
            }

            return response;
        }

        /// <summary>
        /// Find the quoted launch URL in the applications page that references the
        /// configured application name
        /// </summary>
        /// <param name="applicationPage">the applications page contents</param>
        /// <param name="url">out - the launch URL for the app</param>
        /// <returns>true if able to locate the application</returns>
        private bool FindApplicationLaunchElement(string applicationPage, out string url)
        {
            url = string.Empty;
            
            int startIndex, endIndex;
            bool foundApp = false;

            // Spaces become '+' to match the form-encoded name used in launch links, e.g. "Word
            // Pad" is searched as "Word+Pad"; the search ignores case.
            string appName = mContextData.CitrixApplicationName.Replace(" ", "+");

            int appNameIndex = applicationPage.IndexOf(
                    appName,
                    0, StringComparison.InvariantCultureIgnoreCase);
            if (appNameIndex >= 0)
            {
                // The link is taken as the quoted string around the match: endIndex is the first
                // quote at or after the name, and the loop walks back to the nearest quote before
                // it. Example: href="launch.aspx?Name=Word+Pad" yields launch.aspx?Name=Word+Pad.
                endIndex = applicationPage.IndexOf("\"", appNameIndex, System.StringComparison.Ordinal);
                for (startIndex = appNameIndex; startIndex > 0; startIndex--)
                {
                    if (applicationPage[startIndex] == '"')
                    {
                        break;
                    }
                }
                // A missing closing quote leaves endIndex at -1, so this check fails and false is
                // returned.
                if (startIndex >= 0 && endIndex > startIndex)
                {
                    url = applicationPage.Substring(startIndex + 1, endIndex - startIndex - 1);
                    foundApp = true;
                }
            }
            return foundApp;
        }

        /// <summary>
        /// Trace log entries from HTTPCommand
        /// </summary>
        /// <param name="logText"></param>
        private void OnLogEvent(string logText)
        {
            // All diagnostic messages from this class and from HttpCommand are written at verbose
            // level under the Citrix connector category.
            Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.CITRIX_CONNECTOR, logText);
        }
    }
}
