/*
 * Stores, looks up, removes and checks named credential entries kept in secure data stores, and
 * packs Windows and runtime credentials into a DPAPI-protected string. Every store access goes
 * through ResolveStore, which maps one of five fixed entry names to a store and loads it; callers
 * then read or change the SecureDataEntry, and a change is written only by an explicit Save
 * afterwards. Each entry holds a default credential plus a CredentialEntries list whose items are
 * told apart by workgroup and a RobotIndex extra-data value. Passwords are plain strings inside
 * the store and SecureString at the public surface, and Protect/Unprotect wrap DPAPI with a fixed
 * default entropy.
 */
using Newtonsoft.Json;
using RaltaRix.Security;
using RaltaRix.Security.Configuration;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using CredentialEntry = System.ValueTuple<string, Torrovio.RpaService.Common.CredentialInfo>;
using Torrovio.Shared;

namespace Torrovio.RpaService.Common
{
    public static class CredentialHelper
    {
        /// <summary>
        /// Default extra entropy for Protect and Unprotect; data protected with these bytes can
        /// only be unprotected with the same bytes, so changing the value makes every string
        /// protected earlier unreadable.
        /// </summary>
        private static readonly Guid mRpaCmlEntropy = new Guid("bc50d689-2638-4713-b704-09c9031fc8de");
        /// <summary>
        /// Domain used for WindowsUser and RuntimeUser entries that have no domain, and by
        /// EncryptCredentials for any empty domain.
        /// </summary>
        private const string DEFAULT_DOMAIN = ".";
        /// <summary>
        /// Store name handed to GetStore when useDpapi is true.
        /// </summary>
        private const string DPAPI_STORE_NAME = "ProtectedMachineDataStore";
        /// <summary>
        /// ExtraData key that tags a stored credential with its robot index; the same key is used
        /// in the lookup parameters built by GetCredentials.
        /// </summary>
        private const string ROBOT_INDEX = "RobotIndex";

        /// <summary>
        /// Native flag for a case-insensitive compare; SecureStringCompare never asks for it, so
        /// password comparison is case-sensitive.
        /// </summary>
        private const int NORM_IGNORECASE = 0x00000001;       // ignore case
        /// <summary>
        /// One service instance shared by every call in this class; ResolveStore obtains all stores
        /// from it.
        /// </summary>
        private static readonly ISecureDataStoreService mSecureDataService = new SecureDataStoreService(new SecureDataStoreLogger());

        /// <summary>
        /// Native comparison over raw pointers, so password characters can be compared in unmanaged
        /// memory without building a managed string; it returns 2 when the strings are equal.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int CompareStringEx([MarshalAs(UnmanagedType.LPWStr)] string lpLocaleName, int dwCmpFlags, IntPtr lpString1, int cchCount1, IntPtr lpString2, int cchCount2, IntPtr lpVersionInformation, IntPtr lpReserved, IntPtr lParam);

        /// <summary>
        /// Store the specified credentials in a secure data store.
        /// </summary>
        /// <param name="entryName">The data entry name. eg. 'Registration Operator'.</param>
        /// <param name="domain">The domain of the account.</param>
        /// <param name="userName">The username of the account.</param>
        /// <param name="password">The password of the account.</param>
        /// <param name="workGroup">The workgroup of the account.</param>
        /// <param name="robotIndex">The Robot Index of the account and config.</param>
        public static void AddEntry(string entryName, string domain, string userName, SecureString password, string workGroup, string robotIndex)
        {
            // Entry name and user name must be non-blank; both checks run before any store is
            // touched.
            if (string.IsNullOrWhiteSpace(entryName))
                throw new ArgumentNullException("entryName");
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentNullException("userName");

            // Only WindowsUser and RuntimeUser get the "." default; other entry names keep an
            // empty or null domain.
            if (string.IsNullOrEmpty(domain) && IsWindowsOption(entryName))
            {
                Loggers.Debug($"Entry '{entryName}' has empty 'domain' value, will use default value '.'.");
                domain = DEFAULT_DOMAIN; // default to local machine
            }

            // The store keeps the password as a plain string, so the SecureString is converted
            // here.
            var credentials = new SecureDataEntry()
            {
                Domain = domain,
                Name = entryName,
                UserName = userName,
                Password = password.ToStringExtension(),
                Workgroup = workGroup,
            };

            // A blank robot index leaves ExtraData without the key, which RemoveEntry and
            // GetCredentialsByEntry treat the same as having no index.
            if (!string.IsNullOrWhiteSpace(robotIndex))
            {
                credentials.ExtraData[ROBOT_INDEX] = robotIndex;
            }

            try
            {
                // ResolveStore throws ArgumentException for an unknown entry name before anything
                // is written; SetCredentials only changes the loaded store, and Save must follow
                // for the change to persist.
                var credStore = ResolveStore(entryName, useDpapi: true);
                credStore.SetCredentials(entryName, credentials);
                credStore.Save<CredentialStoreSecureDataEntryCollection>();
            }
            catch (NotSupportedException e)
            {
                // The new exception keeps the type and message but not the inner exception or the
                // original stack trace.
                throw new NotSupportedException(e.Message);
            }
        }

        /// <summary>
        /// Removes credentials entry if workGroup and/or robotIndex is specified, else removes the default entry.
        /// </summary>
        /// <param name="entryName">EntryName. E.g. WindowsUser</param>
        /// <param name="domain">Optional</param>
        /// <param name="userName">Optional</param>
        /// <param name="workGroup">Optional. If not specified, default workgroup.</param>
        /// <param name="robotIndex">Optional. If not specified, default RobotIndex.</param>
        /// <returns>True if registry was successfully edited and saved, false otherwise.</returns>
        public static bool RemoveEntry(string entryName, string domain, string userName, string workGroup, string robotIndex)
        {
            // Records whether anything was removed or cleared; in the partial-removal paths this,
            // not the save, decides the return value.
            var updated = false;
            if (string.IsNullOrWhiteSpace(entryName))
                throw new ArgumentNullException("entryName");
            try
            {
                var credStore = ResolveStore(entryName, useDpapi: true);
                // Reads the whole entry for this name with no filter, so the default credential
                // and its full list are available below.
                credStore.GetCredentials(entryName, out SecureDataEntry credentials);

                // Clear credentials if the entryName exactly exists.
                if (credentials == null)
                    return false;

                // With all four filters blank the entire entry is cleared; if ClearCredentials
                // reports nothing cleared, the method returns false without saving.
                if (string.IsNullOrWhiteSpace(domain) && string.IsNullOrWhiteSpace(userName) && string.IsNullOrWhiteSpace(workGroup) && string.IsNullOrWhiteSpace(robotIndex))
                {
                    if (!credStore.ClearCredentials(entryName)) return false;
                    credStore.Save<CredentialStoreSecureDataEntryCollection>();
                    return true;
                }
                else if (string.IsNullOrWhiteSpace(workGroup) && string.IsNullOrWhiteSpace(robotIndex))
                {
                    /* Beyond Trust API Group and Beyond Trust Runas User
                    * Remove if userName matches credentials.CredentialEntries item userName and there are no workgroups and no robot index specified. */
                    if (IsBeyondTrustOption(entryName))
                    {
                        // Walks backwards so RemoveAt never shifts an item not yet visited; with
                        // three items it visits 2, 1, 0, and removing 2 leaves 0 and 1 in place.
                        for (var index = credentials.CredentialEntries.Count - 1; index >= 0; index--)
                        {
                            var credEntry = credentials.CredentialEntries[index];
                            // Only the user name decides removal here, compared without regard to
                            // case; the domain argument is not consulted.
                            if (credEntry.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
                            {
                                credentials.CredentialEntries.RemoveAt(index);
                                updated = true;
                            }
                        }
                    }
                    /* WindowsUser and RuntimeUser
                     * Remove default if there are no workgroups and robot index specified. */
                    else
                    {
                        // For WindowsUser and RuntimeUser only the default credential is cleared,
                        // and only if it has a user name; list items stay, and neither userName
                        // nor domain is compared.
                        if (!string.IsNullOrEmpty(credentials.UserName))
                        {
                            credentials.ClearDefault();
                            updated = true;
                            credStore.SetCredentials(entryName, credentials);
                        }
                    }

                    // Save runs even when nothing changed; the caller learns from the return value
                    // whether anything was removed.
                    credStore.Save<CredentialStoreSecureDataEntryCollection>();
                    return updated;
                }
                // Workgroup may be a comma-separated list, each part matched in turn, e.g. "A,B"
                // removes matches for A and then for B; parts are not trimmed, so "A, B" looks for
                // " B", and a null workgroup becomes one blank target that matches only items with
                // a blank workgroup.
                var workgroupString = (workGroup ?? string.Empty).Split(',');
                foreach (var targetWorkgroup in workgroupString)
                {
                    // Attempt to remove entry/s that matches workgroup and robot index.
                    for (var index = credentials.CredentialEntries.Count - 1; index >= 0; index--)
                    {
                        var credEntry = credentials.CredentialEntries[index];
                        // && binds tighter than ||, so this reads as blank-matches-blank or a
                        // case-insensitive equal name.
                        var isWorkgroupMatched = string.IsNullOrWhiteSpace(credEntry.Workgroup) && string.IsNullOrWhiteSpace(targetWorkgroup) ||  credEntry.Workgroup?.Equals(targetWorkgroup, StringComparison.OrdinalIgnoreCase) == true;
                        // The stored index and the requested index are both reduced to null when
                        // missing or blank, so a missing key, an empty value and a blank argument
                        // all count as equal; otherwise == compares exactly, so "01" does not
                        // match "1".
                        var resolvedRobotIndex = credEntry.ExtraData.ContainsKey(ROBOT_INDEX) && !string.IsNullOrWhiteSpace(credEntry.ExtraData[ROBOT_INDEX]) ? credEntry.ExtraData[ROBOT_INDEX] : null;
                        var inputRobotIndex = !string.IsNullOrWhiteSpace(robotIndex) ? robotIndex : null;
                        //Remove if userName, resolvedRobotIndex, and workgroup matches.
                        if (isWorkgroupMatched && resolvedRobotIndex == inputRobotIndex && (credEntry.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase)))
                        {
                            credentials.CredentialEntries.RemoveAt(index);
                            updated = true;
                        }
                    }
                }
                // Writes the trimmed list back into the store before saving.
                credStore.SetCredentials(entryName, credentials);
                credStore.Save<CredentialStoreSecureDataEntryCollection>();
                return updated;
            }
            catch (Exception exception)
            {
                // Any failure inside the try, including an unknown entry name from ResolveStore,
                // is logged and reported as false instead of thrown; a blank entryName still
                // throws because that check sits outside the try.
                Loggers.Error("Exception thrown while removing credentials.", exception);
                return false;
            }
        }
        /// <summary>
        /// Compare targetUserName and targetWorkgroup to the existing one to verify if its a duplicate entry.
        /// </summary>
        /// <param name="entryName">EntryName. E.g. WindowsUser</param>
        /// <param name="targetUserName">Optional</param>
        /// <param name="targetWorkgroup">Optional. If not specified, default workgroup.</param>
        /// <param name="targetRobotIndex">Optional. If not specified, default RobotIndex.</param>
        /// <returns>True if a similar entry exists, false otherwise.</returns>
        public static bool IsDuplicateEntry(string entryName, string targetUserName, string targetWorkgroup, string targetRobotIndex)
        {
            // Continue if credentials do not exist. No need to check duplicate if credentials do not exist.
            if (GetCredentials(entryName, targetWorkgroup, targetRobotIndex, out string domain, out string userName, out SecureString password, out string workgroup, useDpapi: true) == false)
                return false;
            // Looks the entry up in the DPAPI store filtered by workgroup and robot index, then
            // reports a duplicate when either the found user name or the found workgroup equals
            // the target, ignoring case; e.g. found "bot1" in workgroup "A" against target "bot2"
            // in "A" gives true through the workgroup.
            return userName.Equals(targetUserName, StringComparison.InvariantCultureIgnoreCase) || string.Equals(workgroup, targetWorkgroup, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Compare the current password with the stored password.
        /// </summary>
        /// <param name="entryName">The data entry name. eg. 'Registration Operator'.</param>
        /// <param name="username">The current username value to check the password against</param>
        /// <param name="password">The current password value to check</param>
        /// <returns>True if password are the same, false otherwise.</returns>
        public static bool VerifyPassword(string entryName, string username, SecureString password)
        {
            // Gathers the default credential and every list item, each with its own SecureString
            // password that must be disposed.
            var entry = GetCredentialsByEntry(entryName);

            try
            {
                // Returns false only when some item has exactly the same user name
                // (case-sensitive) and a different password; if no item has that user name the
                // result is true, e.g. items alice and bob, checking carol, gives true.
                foreach(var item in entry)
                {
                    var passwordInfo = item.Item2;
                    // check if username is the same but password is not
                    if (passwordInfo.UserName == username && !SecureStringCompare(password, passwordInfo.Password))
                        return false;
                }

                return true;
            }
            finally
            {
                // Runs on the early return and on exceptions too, disposing every CredentialInfo
                // and so its password.
                entry.ForEach(c => c.Item2.Dispose());
            }        
        }

        public static bool ClearAll()
        {
            try
            {
                // A store that throws stops the loop, so later entry names are left uncleared and
                // the method returns false; the result of ClearCredentials is not checked and Save
                // runs for each name.
                foreach (string entry in CredentialEntries.EntryNames)
                {
                    var credStore = ResolveStore(entry, useDpapi: true);
                    credStore.ClearCredentials(entry);
                    credStore.Save<CredentialStoreSecureDataEntryCollection>();
                }

                return true;
            }
            catch (Exception exception)
            {
                Loggers.Error("Exception thrown while clearing all credentials.", exception);
                return false;
            }
        }

        /// <summary>
        /// Returns the first entry in the credential list that has password
        /// </summary>
        public static (string, SecureString) GetCredentials(string entryName)
        {
            // Calls the full overload with no workgroup or robot index and useDpapi left at its
            // default of false, so the store comes from the DataStoreType.Machine overload in
            // ResolveStore.
            if (!GetCredentials(entryName,
                workgroup: null,
                robotIndex: null,
                domain: out string credDomain,
                userName: out string credUsername,
                password: out SecureString credPassword,
                resolvedWorkgroup: out string _) || string.IsNullOrEmpty(credUsername))
            {
                // Also fails when only a password is stored and the user name is empty; the
                // failure is logged and returned as a pair of nulls rather than thrown.
                Loggers.Error($"Failed to retrieve credentials for '{entryName}'.", null);
                return (null, null);
            }
            return (credUsername, credPassword);
        }

        /// <summary>
        /// Get credentials based from specified entryName, workgroup, robotIndex.
        /// </summary>
        /// <param name="entryName">Required. E.g. WindowsUser</param>
        /// <param name="workgroup">Optional if not specified reads the default one</param>
        /// <param name="robotIndex">Optional if not specified reads the default one</param>
        /// <param name="domain">Retrieved domain</param>
        /// <param name="userName">Retrieved userName</param>
        /// <param name="password">Retrieved password</param>
        /// <param name="resolvedWorkgroup">Retrieved workgroup</param>
        /// <returns>True if value was found</returns>
        public static bool GetCredentials(string entryName, string workgroup, string robotIndex, out string domain, out string userName, out SecureString password, out string resolvedWorkgroup, bool useDpapi = false, CredentialParameterType credType = CredentialParameterType.Workgroup)
        {
            if (string.IsNullOrWhiteSpace(entryName))
                throw new ArgumentNullException(nameof(entryName));

            // Outputs are set first so they hold defined values on every false return.
            userName = string.Empty;
            password = null;
            domain = string.Empty;
            resolvedWorkgroup = string.Empty;

            // The parameter type defaults to Workgroup; lookup filters are added to its ExtraData
            // below.
            CredentialParameter extraParameters = new CredentialParameter(credType, "", "", "");

            // Try to check if it belongs to the necessary workgroup
            var credStore = ResolveStore(entryName, useDpapi);

            // A blank workgroup adds no filter, so the lookup is not narrowed by workgroup.
            if (!string.IsNullOrWhiteSpace(workgroup))
            {
                extraParameters.ExtraData.Add("Workgroup", workgroup);
            }

            // The robot index is used only if it parses as an integer; "2" is added as a filter,
            // while "two" is dropped without notice and the lookup runs as if no index had been
            // given.
            if (!string.IsNullOrWhiteSpace(robotIndex) && int.TryParse(robotIndex, out int _))
            {
                extraParameters.ExtraData.Add(ROBOT_INDEX, robotIndex);
            }

            var result = credStore.GetCredentials(entryName, out SecureDataEntry credentials, extraParameters);

            // Not found when the store reports false, returns no entry, or the entry has neither
            // user name nor password; an entry with only one of them still succeeds.
            if (result == false || credentials == null || (string.IsNullOrWhiteSpace(credentials.UserName) && (string.IsNullOrEmpty(credentials.Password))))
                return false;

            userName = credentials.UserName;
            // A new SecureString is created here and belongs to the caller.
            password = credentials.Password.ToSecureString();
            domain = credentials.Domain;
            resolvedWorkgroup = credentials.Workgroup;

            // Windows options read back with an empty domain get ".", matching the default
            // AddEntry applies on write.
            if (string.IsNullOrEmpty(domain) && IsWindowsOption(entryName))
            {
                Loggers.Debug($"Entry '{entryName}' has empty 'domain' value, will use default value '.'.");
                domain = DEFAULT_DOMAIN; // default to local machine
            }
            
            return true;
        }
        
        /// <summary>
        /// Gets the windows credentials and package them as encrypted string for imports use.
        /// </summary>
        /// <param name="workgroup">The workgroup to retrieve the data from.</param>
        /// <param name="robotIndex">The robot index to retrieve the data from.</param>
        /// <param name="windowsDomain">The domain for the output.</param>
        /// <param name="windowsUser">The username for the output.</param>
        /// <param name="windowsPassword">The password for the output.</param>
        /// <param name="encryptedCredentials">The encrypted containing the domain, user and password.</param>
        /// <param name="errorMessage">The error message if any.</param>
        /// <returns>True if the credentials was retrieved successfully, false otherwise.</returns>
        public static bool GetRobotCredentials(string workgroup, string robotIndex, out string windowsDomain, out string windowsUser, out SecureString windowsPassword, out string encryptedCredentials, out string errorMessage)
        {
            encryptedCredentials = null;
            errorMessage = null;

            // WindowsUser is required; on a miss the method returns false with an error message
            // and encryptedCredentials left null.
            var success = GetCredentials("WindowsUser", workgroup, robotIndex, out windowsDomain, out windowsUser, out windowsPassword, out var _);

            if (!success)
            {
                errorMessage = $"'WindowsUser' credentials for Workgroup '{workgroup}' and Robot Index '{robotIndex}' is not available.";
                return false;
            }

            // RuntimeUser is optional and its result ignored; on a miss its user is empty and its
            // password null, so the package holds a null runtime password and the "." domain.
            GetCredentials("RuntimeUser", workgroup, robotIndex, out var runtimeDomain, out var runtimeUser, out var runtimePassword, out _);
            encryptedCredentials = EncryptCredentials(windowsDomain, windowsUser, windowsPassword, runtimeDomain, runtimeUser, runtimePassword);
            return true;
        }

        /// <summary>
        /// Encrypts the specified credentials using enhanced protection mode.
        /// </summary>
        /// <param name="windowsDomain">The windows domain.</param>
        /// <param name="windowsUser">The windows user.</param>
        /// <param name="windowsPassword">The windows password.</param>
        /// <param name="runtimeDomain">The optional runtime domain.</param>
        /// <param name="runtimeUser">The optional runtime user.</param>
        /// <param name="runtimePassword">The optional runtime password.</param>
        /// <returns>The specified credentials encrypted using enhanced protection in the order:
        /// windows_domain_plaintext | windows_user_plaintext|windows_password_protected(base64_encoded) | runtime_domain_plaintext | runtime_user_plaintext|runtime_password_protected(base64_encoded)
        /// </returns>
        public static string EncryptCredentials(string windowsDomain, string windowsUser, SecureString windowsPassword, string runtimeDomain = null, string runtimeUser = null, SecureString runtimePassword = null)
        {
            // A Windows user and password are required; the runtime values may all be missing.
            if (string.IsNullOrEmpty(windowsUser))
                throw new ArgumentNullException(nameof(windowsUser));

            if (windowsPassword == null)
                throw new ArgumentNullException(nameof(windowsPassword));

            // Empty domains become "." on both sides, so the package never carries an empty
            // domain.
            if (String.IsNullOrEmpty(windowsDomain))
                windowsDomain = DEFAULT_DOMAIN;

            if (String.IsNullOrEmpty(runtimeDomain))
                runtimeDomain = DEFAULT_DOMAIN;

            // Protected in two layers: each password is DPAPI-protected with machine scope and the
            // default entropy and base64-encoded, then the whole object is serialized to JSON and
            // protected again the same way; reading it back means Unprotect on the outer string,
            // JSON parsing, then Unprotect on each password, on the same machine. The property
            // names become the JSON keys, so renaming one changes the format.
            var credentials = new
            {
                windowsDomain = windowsDomain,
                windowsUser = windowsUser,
                windowsPassword = Protect(windowsPassword.ToStringExtension(), isMachine: true),

                runtimeDomain = runtimeDomain,
                runtimeUser = runtimeUser,
                runtimePassword = Protect(runtimePassword?.ToStringExtension(), isMachine: true)
            };

            // A null runtime password stays null, because Protect returns null for null input, and
            // is serialized as JSON null.
            var serializedCredentials = JsonConvert.SerializeObject(credentials);
            var encryptedCredentials = Protect(serializedCredentials, isMachine: true);
            return encryptedCredentials;
        }

        /// <summary>
        /// Gets the credentials of all available.
        /// </summary>
        /// <returns>The credentials of all available.</returns>
        public static List<CredentialEntry> GetEntries()
        {
            var credentialsList = new List<CredentialEntry>();
            foreach (var entryName in CredentialEntries.EntryNames)
            {
                // Each entry name is read through the DPAPI store and expanded into its default
                // credential and list items.
                var credentialEntries = GetCredentialsByEntry(entryName);
                foreach(var credential in credentialEntries)
                {
                    // Drops items with neither a user name nor a password, such as the
                    // always-added default of an entry whose default was cleared; the caller owns
                    // the SecureStrings in the returned list.
                    if (!String.IsNullOrEmpty(credential.Item2.UserName) || !credential.Item2.Password.IsNullOrEmpty())
                        credentialsList.Add(credential);
                }
            }
            return credentialsList;
        }

        /// <summary>
        /// Exact, case-sensitive match on the two Beyond Trust entry names.
        /// </summary>
        public static bool IsBeyondTrustOption(string credType)
        {
            return (credType == "Beyond Trust API Group" || credType == "Beyond Trust Runas User");
        }

        /// <summary>
        /// Exact, case-sensitive match; these two names get the "." domain default.
        /// </summary>
        public static bool IsWindowsOption(string optionName)
        {
            return (optionName == "WindowsUser" || optionName == "RuntimeUser");
        }

        /// <summary>
        /// Encodes the text as UTF-16, protects it with DPAPI in LocalMachine scope unless
        /// isMachine is false (then CurrentUser), and returns base64; null gives null, and the
        /// plain byte copy is cleared once protected.
        /// </summary>
        public static string Protect(string secret, byte[] entropy = null, bool isMachine = true)
        {
            if (secret == null)
                return null;

            if (entropy == null)
                entropy = mRpaCmlEntropy.ToByteArray();

            var secretBytes = Encoding.Unicode.GetBytes(secret);
            var protectedBytes = ProtectedData.Protect(secretBytes, entropy, isMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
            Array.Clear(secretBytes, 0, secretBytes.Length);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Reverses Protect; the entropy and scope must match those used to protect or
        /// ProtectedData throws a CryptographicException, and text that is not base64 throws a
        /// FormatException.
        /// </summary>
        public static string Unprotect(string secret, byte[] entropy = null, bool isMachine = true)
        {
            if (secret == null)
                return null;

            if (entropy == null)
                entropy = mRpaCmlEntropy.ToByteArray();

            var protectedBytes = Convert.FromBase64String(secret);
            var secretBytes = ProtectedData.Unprotect(protectedBytes, entropy, isMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);

            return Encoding.Unicode.GetString(secretBytes);
        }

        /// <summary>
        /// Resolve the secure data store object based on the entry name.
        /// </summary>
        /// <param name="entryName">The entry name.</param>
        /// <param name="useDpapi">True if dpapi is used, false otherwise.</param>
        /// <returns>The secure datas store object.</returns>
        private static ISecureDataStore ResolveStore(string entryName, bool useDpapi)
        {
            ISecureDataStore store = null;

            SourceComponent? sc = null;
            // Only these five exact names are accepted; any other name throws ArgumentException
            // before any store is opened.
            switch (entryName)
            {
                case "RegistrationOperator":
                    sc = SourceComponent.RegistrationOperator;
                    break;

                case "WindowsUser":
                    sc = SourceComponent.WindowsUser;
                    break;

                case "RuntimeUser":
                    sc = SourceComponent.RuntimeUser;
                    break;

                case "Beyond Trust API Group":
                    sc = SourceComponent.BeyondTrustAPIGroup;
                    break;

                case "Beyond Trust Runas User":
                    sc = SourceComponent.BeyondTrustRunasUser;
                    break;

                default:
                    throw new ArgumentException($"Invalid entry name '{entryName}'.", nameof(entryName));
            }

            // useDpapi picks between two GetStore overloads: a named store or a
            // DataStoreType.Machine store.
            if (useDpapi)
            {
                store = mSecureDataService.GetStore(DPAPI_STORE_NAME, sc.Value);
            }
            else
            {
                store = mSecureDataService.GetStore(DataStoreType.Machine, sc.Value);
            }

            // A missing store is an exception, so callers never receive null.
            if (store == null)
                throw new Exception($"Failed to retrieve secure data store for '{entryName}'. Is DPAPI? '{useDpapi}'.");

            // Every resolve loads the store again, so each public call works on fresh data, and
            // changes are kept only through an explicit Save.
            store.Load<CredentialStoreSecureDataEntryCollection>();
            return store;
        }

        private static List<CredentialEntry> GetCredentialsByEntry(string entryName)
        {
            var entryCollection = new List<CredentialEntry>();
            var credStore = ResolveStore(entryName, useDpapi: true);
            // No stored entry gives an empty list, not null.
            if (!credStore.GetCredentials(entryName, out SecureDataEntry credentials))
                return entryCollection;

            // The default credential is always added first, even with an empty user name and
            // password; a missing robot index becomes an empty string.
            var robotIndex = credentials.ExtraData.ContainsKey(ROBOT_INDEX) ? credentials.ExtraData[ROBOT_INDEX] : string.Empty;
            // The default item never gets a Workgroup, so it stays null there.
            entryCollection.Add((entryName, new CredentialInfo()
            {
                UserName = credentials.UserName,
                Password = credentials.Password.ToSecureString(),
                Domain = credentials.Domain,
                RobotIndex = robotIndex,
            }));

            // List items follow in stored order, each carrying its own workgroup and robot index.
            foreach (var entry in credentials.CredentialEntries)
            {
                robotIndex = entry.ExtraData.ContainsKey(ROBOT_INDEX) ? entry.ExtraData[ROBOT_INDEX] : string.Empty;
                entryCollection.Add((entryName, new CredentialInfo()
                {
                    UserName = entry.UserName,
                    Password = entry.Password.ToSecureString(),
                    Domain = entry.Domain,
                    Workgroup = entry.Workgroup,
                    RobotIndex = robotIndex,
                }));
            }
            return entryCollection;
        }

        private static bool SecureStringCompare(SecureString firstSecureString, SecureString secondSecureString)
        {
            // Both null counts as equal and one null as different.
            if (firstSecureString == null || secondSecureString == null)
            {
                return firstSecureString == secondSecureString;
            }

            // Different lengths are unequal at once, without copying either password into
            // unmanaged memory.
            if (firstSecureString.Length != secondSecureString.Length)
            {
                return false;
            }

            if (firstSecureString.Length == 0)
            {
                return true;
            }

            IntPtr firstStringPointer = IntPtr.Zero;
            IntPtr secondStringPointer = IntPtr.Zero;

            try
            {
                // Both values are copied into unmanaged UTF-16 buffers that the finally block
                // zeroes and frees.
                firstStringPointer = Marshal.SecureStringToGlobalAllocUnicode(firstSecureString);
                secondStringPointer = Marshal.SecureStringToGlobalAllocUnicode(secondSecureString);
                // The lengths are already known to be equal, so passing the second length for both
                // strings compares the same character count; the compare uses the invariant
                // culture and is case-sensitive.
                return CompareStringEx(firstStringPointer, secondSecureString.Length, secondStringPointer, secondSecureString.Length, CultureInfo.InvariantCulture);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(firstStringPointer);
                Marshal.ZeroFreeGlobalAllocUnicode(secondStringPointer);
            }
        }

        /// <summary>
        /// Returns true only when the native call returns 2 (equal); 1 and 3 mean less or greater
        /// and 0 a failure, and all of them give false.
        /// </summary>
        private static bool CompareStringEx(IntPtr firstStringPointer, int firstStringLength, IntPtr secondStringPointer, int secondStringLength, CultureInfo culture, bool ignoreCase = false)
        {
            if (culture == null)
            {
                throw new ArgumentNullException(nameof(culture));
            }

            // ignore case if required
            int dwCmpFlags = (ignoreCase) ? NORM_IGNORECASE : 0;

            // Call CompareStringEx with the unmanaged memory block pointers and lengths.
            return CompareStringEx(culture.ToString(), dwCmpFlags, firstStringPointer, firstStringLength, secondStringPointer, secondStringLength, IntPtr.Zero, IntPtr.Zero, new IntPtr(0)) == 2; // CSTR_EQUAL
        }

        /// <summary>
        /// Delegates to SecureStringExtensionHelper so callers in this namespace can use the
        /// extension syntax.
        /// </summary>
        public static SecureString ToSecureString(this string thisString)
        {
            return SecureStringExtensionHelper.ToSecureString(thisString);
        }

        public static string ToStringExtension(this SecureString thisSecureString)
        {
            return SecureStringExtensionHelper.ToStringExtension(thisSecureString);
        }

        /// <summary>
        /// Null and zero length count the same.
        /// </summary>
        public static bool IsNullOrEmpty(this SecureString value)
        {
            return value == null || value.Length == 0;
        }

        /// <summary>
        /// Writes a SecureString into JSON as its plain text and reads a JSON string back into a
        /// SecureString.
        /// </summary>
        public class SecurePasswordJsonConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((SecureString)value).ToStringExtension());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ((string)reader.Value).ToSecureString();
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string);
            }
        }

        /// <summary>
        /// Lets TypeDescriptor-based code turn a string into a SecureString and a SecureString back
        /// into plain text; other types go to the base TypeConverter, which throws
        /// NotSupportedException.
        /// </summary>
        public class SecureStringConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertFrom(context, sourceType);
            }
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                    return ((string)value).ToSecureString();
                }
                return base.ConvertFrom(context, culture, value);
            }
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return ((SecureString)value).ToStringExtension();
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
