/*
 * Expands the ${...} placeholders used in Chromium policy path values into concrete local paths.
 * ExpandVariables builds a map from placeholder to value that always includes the machine-wide
 * folders. Depending on expandForCurrentUser it adds either the signed-in user's folders or
 * machine-level equivalents, then replaces every occurrence of each placeholder, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    public static class ChromiumPolicyPathParser
    {
        /// <summary>
        /// Public, unlike the other placeholders. ExpandVariables maps it only when expanding for
        /// the current user, so in machine mode it is left in the output unchanged.
        /// </summary>
        public static string UserNameVar => "${user_name}";
        private static string DocumentsVar => "${documents}";
        private static string LocalAppDataVar => "${local_app_data}";
        private static string ProfileVar => "${profile}";
        private static string RoamingAppDataVar => "${roaming_app_data}";
        
        /// <summary>
        /// Expand environment and special folder paths
        /// </summary>
        public static string ExpandVariables(string inputPath, bool expandForCurrentUser = false)
        {
            // Input must not be null, since Regex.Replace rejects a null input string and the map
            // is never empty.
            string expandedPath = inputPath;

            // Common variable descriptors (same for all users)
            var envVariableMap = new Dictionary<string, string>()
            {
                    // Special environment variables:
                    //    - ${machine_name}: The NetBIOS name of the machine.
                    { "${machine_name}", Environment.MachineName },
                    //    - ${global_app_data}: The global application data directory. Windows: FOLDERID_ProgramData.
                    { "${global_app_data}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) },
                    //    - ${program_files}: The program files directory.
                    { "${program_files}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) },
                    //    - ${windows}: Windows directory. Windows: FOLDERID_Windows.
                    { "${windows}", Environment.GetFolderPath(Environment.SpecialFolder.Windows) }
            };

            // Add variable descriptors for current user environment (expected for Chrome GPO settings)
            if (expandForCurrentUser)
            {
                //    - ${user_name}: The username of the currently-logged-in user.
                envVariableMap.Add(UserNameVar, Environment.UserName);
                //    - ${documents}: The current user‘s Documents directory. Windows: FOLDERID_Documents.
                envVariableMap.Add(DocumentsVar, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                //    - ${local_app_data}: The local application data directory. Windows: FOLDERID_LocalAppData.
                envVariableMap.Add(LocalAppDataVar, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                //    - ${profile}: The current user‘s home directory. Windows: FOLDERID_Profile.
                envVariableMap.Add(ProfileVar, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                //    - ${roaming_app_data}: The roaming application data directory. Windows: FOLDERID_RoamingAppData.
                envVariableMap.Add(RoamingAppDataVar, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            else
            {
                // Expand for machine / all users, not the current one

                // We could convert full path to scrub username.  For example: `C:\users\<user>\MyDocuments` to `C:\users\<user>`
                // and then do Path.GetDirectoryName where you'd get `C:\users\`, and then simple string concat.  
                // But, for alignment, we try here to try to calculate them the same way Chrome does.  

                envVariableMap.Add(DocumentsVar, Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                // For machine-wide expansion these three come from
                // BrowserHelper.GetLocalOrPublicPath for the matching special folder, while
                // documents uses the common Documents folder directly; ${user_name} gets no entry
                // here.
                envVariableMap.Add(LocalAppDataVar, BrowserHelper.GetLocalOrPublicPath(Environment.SpecialFolder.LocalApplicationData));
                envVariableMap.Add(ProfileVar, BrowserHelper.GetLocalOrPublicPath(Environment.SpecialFolder.UserProfile));
                envVariableMap.Add(RoamingAppDataVar, BrowserHelper.GetLocalOrPublicPath(Environment.SpecialFolder.ApplicationData));
            }


            foreach (var entry in envVariableMap)
            {
                // Keys are escaped so "$", "{" and "}" match literally, and IgnoreCase lets
                // "${Profile}" expand like "${profile}". Example in current-user mode:
                // "${local_app_data}\Data" becomes the LocalApplicationData folder followed by
                // "\Data".
                expandedPath = Regex.Replace(expandedPath, Regex.Escape(entry.Key), entry.Value, RegexOptions.IgnoreCase);
            }

            return expandedPath;
        }
    }
}
