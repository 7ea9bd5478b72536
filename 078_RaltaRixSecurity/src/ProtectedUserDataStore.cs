#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
    /// <summary>
    /// Secure data store that keeps its SecureDataEntry items in one file, protected with the
    /// Windows Data Protection API for the current user. The name of the store is the entropy.
    /// </summary>
    [DebuggerDisplay("{SecureDataStoreNames.PROTECTED_DATA_USER_STORE}")]
    [SecureDataStore("Protected User Data Store", DataStoreType.User, Default = true)]
    internal class ProtectedUserDataStore : ISecureDataStore, ISecureDataStoreExtended
    {
        private const string FILE_NAME = "SecureDataStore.dat";
        private const string WORKGROUP_ATTRIBUTE = "Workgroup";
        private const string ROBOT_INDEX = "RobotIndex";
        private string mStoreLocation;

        public ProtectedUserDataStore(ISecureDataStoreService service, SourceComponent sourceComponent)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            Logger = service.Logger ?? throw new ApplicationException("Logger is null.");
            Source = sourceComponent;
        }

        protected virtual DataProtectionScope ProtectionScope => DataProtectionScope.CurrentUser;

        /// <summary>
        /// The folder that holds the store file.
        /// </summary>
        protected virtual string FilePath => CredentialManagerConfigHelper.GetCommonSingleton().UserPath;

        public virtual DataStoreType Scope => DataStoreType.User;

        public SourceComponent Source { get; private set; }

        public Dictionary<string, SecureDataEntry> CredentialCollection { get; } = new Dictionary<string, SecureDataEntry>(StringComparer.OrdinalIgnoreCase);

        public string StoreLocation
        {
            get => mStoreLocation ?? FilePath;
            set => mStoreLocation = value;
        }

        public ISecureDataStoreLogger Logger { get; private set; }

        private byte[] Entropy => Encoding.Unicode.GetBytes(Scope == DataStoreType.Machine
            ? SecureDataStoreNames.PROTECTED_DATA_MACHINE_STORE
            : SecureDataStoreNames.PROTECTED_DATA_USER_STORE);

        public string GetFilePath() => Path.Combine(StoreLocation, FILE_NAME);

        public ICollection<SecureDataEntry> GetCredentials() => CredentialCollection.Values;

        /// <summary>
        /// Every method is supported by this store.
        /// </summary>
        public void ValidateMethod(string name)
        {
        }

        /// <summary>
        /// A workgroup asked for (ExtraData "Workgroup", or the value of a Workgroup parameter) picks
        /// the matching item of CredentialEntries; without a match the entry itself is returned.
        /// </summary>
        public bool GetCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter = null)
        {
            if (string.IsNullOrEmpty(application))
                throw new ArgumentNullException(nameof(application));

            lock (this)
            {
                if (!CredentialCollection.TryGetValue(application, out entry))
                    return false;

                string workgroup = null;
                if (parameter != null && !parameter.ExtraData.TryGetValue(WORKGROUP_ATTRIBUTE, out workgroup) && parameter.ParameterType == CredentialParameterType.Workgroup)
                    workgroup = parameter.Value;

                if (string.IsNullOrEmpty(workgroup))
                    return true;

                var item = entry.CredentialEntries.Find(c => string.Equals(c.Workgroup, workgroup, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    entry = new SecureDataEntry
                    {
                        Name = entry.Name,
                        Domain = item.Domain,
                        UserName = item.UserName,
                        Password = item.Password,
                        Workgroup = item.Workgroup,
                        DatePasswordChanged = entry.DatePasswordChanged
                    };
                }
                return true;
            }
        }

        /// <summary>
        /// The date the password changed is kept unless the password differs from the stored one.
        /// A new entry of a workgroup (a comma list: one item a workgroup) or robot index (ExtraData) joins the stored entry's CredentialEntries,
        /// replacing the one of the same workgroup and robot index; a new default entry keeps them. In the machine
        /// store the new password becomes that of the user name in every workgroup.
        /// </summary>
        public void SetCredentials(string application, SecureDataEntry entry)
        {
            if (string.IsNullOrEmpty(application))
                throw new ArgumentNullException(nameof(application));
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));

            lock (this)
            {
                CredentialCollection.TryGetValue(application, out var stored);
                if (stored != entry && (!string.IsNullOrEmpty(entry.Workgroup) || entry.ExtraData.Count > 0))
                {
                    stored ??= CredentialCollection[application] = new SecureDataEntry { Name = application };
                    // Workgroups given as a comma list ("Workgroup1, Workgroup2") get one item each.
                    foreach (var workgroup in (entry.Workgroup ?? string.Empty).Split(',').Select(w => w.Trim()).Where(w => w.Length > 0).DefaultIfEmpty(entry.Workgroup))
                    {
                        var item = new CredentialStoreSecureDataItem(entry.UserName, entry.Password, entry.Domain, workgroup);
                        foreach (var pair in entry.ExtraData)
                            item.ExtraData[pair.Key] = pair.Value;
                        entry.ExtraData.TryGetValue(ROBOT_INDEX, out var robotIndex);
                        stored.CredentialEntries.RemoveAll(c => string.Equals(c.Workgroup, item.Workgroup, StringComparison.OrdinalIgnoreCase)
                            && (c.ExtraData.TryGetValue(ROBOT_INDEX, out var index) ? index : null) == robotIndex);
                        stored.CredentialEntries.Add(item);
                    }
                    SetPasswordOfUser(stored, entry.UserName, entry.Password);
                    return;
                }
                if (stored != null && stored != entry && entry.CredentialEntries.Count == 0)
                    entry.CredentialEntries = stored.CredentialEntries;
                if (stored != entry)
                    SetPasswordOfUser(entry, entry.UserName, entry.Password);

                if (stored == null || stored.Password != entry.Password)
                    entry.DatePasswordChanged = DateTime.Now;
                else
                    entry.DatePasswordChanged ??= stored.DatePasswordChanged;

                if (string.IsNullOrEmpty(entry.Name))
                    entry.Name = application;

                CredentialCollection[application] = entry;
            }
        }

        /// <summary>
        /// In the machine store (the RPA service's credentials) a user name has one password in all
        /// workgroups: a new one replaces it in every item of that user.
        /// </summary>
        private void SetPasswordOfUser(SecureDataEntry entry, string userName, string password)
        {
            if (Scope != DataStoreType.Machine || string.IsNullOrEmpty(userName))
                return;
            if (entry.UserName == userName)
                entry.Password = password;
            foreach (var item in entry.CredentialEntries.Where(c => c.UserName == userName))
                item.Password = password;
        }

        public bool IsCredentialsSet(string application)
        {
            return GetCredentials(application, out var entry)
                && !string.IsNullOrEmpty(entry.UserName)
                && !string.IsNullOrEmpty(entry.Password);
        }

        public bool IsPasswordSet(string application)
        {
            return !string.IsNullOrEmpty(application)
                && GetCredentials(application, out var entry)
                && !string.IsNullOrEmpty(entry.Password);
        }

        /// <summary>
        /// No application clears the whole collection.
        /// </summary>
        public bool ClearCredentials(string application = null)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(application))
                {
                    CredentialCollection.Clear();
                    return true;
                }
                return CredentialCollection.Remove(application);
            }
        }

        public bool ClearCredentials(string application, string workgroup)
        {
            if (string.IsNullOrEmpty(workgroup))
                return ClearCredentials(application);

            lock (this)
            {
                if (string.IsNullOrEmpty(application) || !CredentialCollection.TryGetValue(application, out var entry))
                    return false;

                return entry.CredentialEntries.RemoveAll(c => string.Equals(c.Workgroup, workgroup, StringComparison.OrdinalIgnoreCase)) > 0;
            }
        }

        public void ClearPasswords()
        {
            lock (this)
            {
                foreach (var entry in CredentialCollection.Values)
                {
                    entry.Password = string.Empty;
                    entry.CredentialEntries.ForEach(c => c.Password = string.Empty);
                }
            }
        }

        /// <summary>
        /// Replaces the collection with the file's entries; a missing file gives an empty collection.
        /// T names SecureDataEntry or CredentialStoreSecureDataEntryCollection: the file holds the
        /// collection of entries either way.
        /// </summary>
        public void Load<T>()
        {
            lock (this)
            {
                CredentialCollection.Clear();
                var path = GetFilePath();
                if (!File.Exists(path))
                    return;

                var bytes = ProtectedData.Unprotect(File.ReadAllBytes(path), Entropy, ProtectionScope);
                var stored = JsonConvert.DeserializeObject<CredentialStoreSecureDataEntryCollection>(Encoding.UTF8.GetString(bytes));
                Array.Clear(bytes, 0, bytes.Length);

                foreach (var pair in stored.Credentials)
                    CredentialCollection[pair.Key] = pair.Value;
            }
        }

        public void Save<T>()
        {
            lock (this)
            {
                var stored = new CredentialStoreSecureDataEntryCollection();
                foreach (var pair in CredentialCollection)
                    stored.Credentials[pair.Key] = pair.Value;

                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stored));
                var protectedBytes = ProtectedData.Protect(bytes, Entropy, ProtectionScope);
                Array.Clear(bytes, 0, bytes.Length);

                Directory.CreateDirectory(StoreLocation);
                File.WriteAllBytes(GetFilePath(), protectedBytes);
            }
            Logger.TraceVerbose($"{GetType().Name}: saved {CredentialCollection.Count} entries to '{GetFilePath()}'.");
        }

        public void Clear()
        {
            Clear(out _, out _);
        }

        public bool Clear(out bool notFound, out bool cannotDelete)
        {
            cannotDelete = false;
            lock (this)
            {
                CredentialCollection.Clear();
                var path = GetFilePath();
                notFound = !File.Exists(path);
                if (notFound)
                    return false;

                try
                {
                    File.Delete(path);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Logger.TraceException(e);
                    cannotDelete = true;
                    return false;
                }
            }
        }

        #region ISecureDataStoreExtended

        public void SetDomain(string applicationKey, string domain) => GetOrAddEntry(applicationKey).Domain = domain;

        public void SetUserName(string applicationKey, string userName) => GetOrAddEntry(applicationKey).UserName = userName;

        public void SetPassword(string applicationKey, string password)
        {
            var entry = GetOrAddEntry(applicationKey);
            entry.Password = password;
            entry.DatePasswordChanged = DateTime.Now;
        }

        public string GetDomain(string applicationKey) => GetCredentials(applicationKey, out var entry) ? entry.Domain : null;

        public string GetUserName(string applicationKey) => GetCredentials(applicationKey, out var entry) ? entry.UserName : null;

        public string GetPassword(string applicationKey) => GetCredentials(applicationKey, out var entry) ? entry.Password : null;

        public DateTime GetLastSaveTime() => File.GetLastWriteTime(GetFilePath());

        public DateTime? GetDatePasswordChanged(string application, out bool passwordSet)
        {
            passwordSet = IsPasswordSet(application);
            return passwordSet ? CredentialCollection[application].DatePasswordChanged : null;
        }

        public int GetDaysSincePasswordChanged(string application)
        {
            var changed = GetDatePasswordChanged(application, out _);
            return changed == null ? 0 : (int)(DateTime.Now - changed.Value).TotalDays;
        }

        private SecureDataEntry GetOrAddEntry(string applicationKey)
        {
            if (string.IsNullOrEmpty(applicationKey))
                throw new ArgumentNullException(nameof(applicationKey));

            lock (this)
            {
                if (!CredentialCollection.TryGetValue(applicationKey, out var entry))
                    CredentialCollection[applicationKey] = entry = new SecureDataEntry { Name = applicationKey };
                return entry;
            }
        }

        #endregion
    }
}
