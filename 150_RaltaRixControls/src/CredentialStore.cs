/*
 * Wraps a machine-level secure data store, obtained from the site's ISecureDataStoreService, to
 * read, write and delete named credential entries. The store is fetched by
 * InitializeSecureDataStore, which runs only from the Location accessor or
 * OnDeserializationComplete and does nothing without a site, at design time, or in build mode.
 * Until then, every operation that checks for a null store returns false, null or nothing. Each
 * operation reloads the store before reading or changing it and saves it after changes. The
 * out-message overloads turn exceptions from the plain versions into a false result plus the
 * exception text.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using RaltaRix.Design;
using RaltaRix.Security;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Services;
using Torrovio.RaltaRix;

namespace RaltaRix.Controls
{
    [ToolboxBitmap(typeof(CredentialStore), "CredentialStore.ico")]
    [System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
    [Scope(RaltaRix.Design.ConnectableScope.Global)]
    public class CredentialStore : Component, IPostDeserialization, ISensitiveControl
    {
        /// <summary>
        /// Set only after a store was obtained, so a call skipped at design time or one that failed
        /// is retried on the next call.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Taken only as a reader lock, around the enumeration in GetApplications.
        /// </summary>
        private readonly ReaderWriterLock mLock = new ReaderWriterLock();

		#region member variables
		// Secure Data Store
		private ISecureDataStore mSecureDataStore;

		#endregion member variables

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the reference is dropped; the store itself is not disposed here.
                mSecureDataStore = null;
            }

            base.Dispose(disposing);
        }

        #region public properties
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Location
		{
            get
            {
                this.InitializeSecureDataStore();

                // Reads return null whenever no store could be obtained.
                if (this.mSecureDataStore == null)
                    return null;

                return this.mSecureDataStore.StoreLocation;
            }
			set
			{
                this.InitializeSecureDataStore();

                if (mSecureDataStore != null)
                    this.mSecureDataStore.StoreLocation = value;
            }
		}
        #endregion public properties

        private void InitializeSecureDataStore()
        {
            if (this.mInitialized)
                return;

            // Site isn't null at runtime. Designtime is determined by DesignMode == true.
            // DesignMode == true because in RaltaRix, we set Site property before Mode property.
            // We do however want to initialize the secure data store during the connection process!
            // (that's why InBuildMode is checked)
            if (this.Site == null || this.Site.DesignMode == true || ComponentSite.InBuildMode(this) == true)
                return;

            // A missing service throws and leaves mInitialized false, so the next access tries
            // again.
            ISecureDataStoreService sDStoreService = this.Site.GetService(typeof(ISecureDataStoreService)) as ISecureDataStoreService;
            if (sDStoreService == null)
                throw new ServiceNotAvailableException(typeof(ISecureDataStoreService));

            // DataStoreType.Machine selects the machine-level store for this control.
            this.mSecureDataStore = sDStoreService.GetStore(DataStoreType.Machine, SourceComponent.CredentialStore);

            this.mInitialized = true;
        }

        #region public methods
        [Description("Returns credentials for a given application.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetCredentials(string name,
			out string userName,
			[Sensitive] out string password, out string domain)
		{
			// The outputs are cleared first, so callers get empty strings rather than nulls on
			// every false return.
			userName = string.Empty;
			password = string.Empty;
			domain = string.Empty;

            if (mSecureDataStore == null)
                return false;

            if (string.IsNullOrEmpty(name))
                return false;

			// The store is reloaded before each lookup, so changes saved since the previous call
			// are picked up.
			mSecureDataStore.Load<SecureDataEntry>();

			SecureDataEntry entry;
			// This overload passes a default parameter with empty name and arguments, unlike the
			// overload below.
			if (mSecureDataStore.GetCredentials(name, out entry,	new CredentialParameter(CredentialParameterType.Default, string.Empty, string.Empty, string.Empty)))
			{
				userName = entry.UserName;
				password = entry.Password;
				domain = entry.Domain;
				return true;
			}

			return false;
		}

        [Description("Returns credentials for a given application.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetCredentials(string name, string arguments,
			out string userName,
			[Sensitive] out string password,
			out string domain)
		{
			userName = string.Empty;
			password = string.Empty;
			domain = string.Empty;

            if (mSecureDataStore == null)
                return false;

            if (string.IsNullOrEmpty(name))
                return false;

            mSecureDataStore.Load<SecureDataEntry>();

			SecureDataEntry entry;
            // CredentialParameter should exist BEFORE applications start talking to it.
			CredentialParameter parameter = new CredentialParameter(CredentialParameterType.Default, name, string.Empty, arguments);
			if (mSecureDataStore.GetCredentials(name, out entry, parameter))
			{
				userName = entry.UserName;
				password = entry.Password;
				domain = entry.Domain;
				return true;
			}

			return false;
		}

        [Description("Sets credentials for a given application.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public void SetCredentials(string name, string userName,
			[Sensitive] string password, string domain)
		{
            // These methods may throw exceptions resulting in a failed connections to the controls
            // ValidateMethod method also checks that the secure datastore is initialized.
            this.mSecureDataStore.ValidateMethod(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Name, user name and password must be non-empty, but domain may be empty or null.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            // A name such as "my app" is rejected.
            if (name.Contains(" "))
            {
                throw new ArgumentException("'name' cannot contain spaces.");
            }

            //The path the CredentialStore is trying to access was not found.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (Directory.Exists(path) == false)
            {
                throw new DirectoryNotFoundException("User Application Data Path does not exist: " + path);
            }

            if (mSecureDataStore == null)
                return;

            // The store is loaded before the change and saved after it, so existing entries are
            // written back along with the new one.
            mSecureDataStore.Load<SecureDataEntry>();

            SecureDataEntry entry = new SecureDataEntry();
            entry.UserName = userName;
            entry.Name = name;
            entry.Password = password;
            entry.Domain = domain;

            mSecureDataStore.SetCredentials(name, entry);
            mSecureDataStore.Save<SecureDataEntry>();
        }

        [Description("Sets credentials for a given application and return the status.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public bool SetCredentials(string name, string userName,
			[Sensitive] string password, string domain, out string message)
		{
			try
			{
				// Any exception from the plain overload becomes false, with its message returned;
				// message is null on success.
				SetCredentials(name, userName, password, domain);
				message = null;
				return true;
			}
			catch(Exception ex)
			{
				message = ex.Message;
				return false;
			}
		}

        [Description("Removes credentials for a given application from the store. If the name is empty then the whole collection is cleared.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public void ClearCredentials(string name)
		{
            if (mSecureDataStore == null)
                return;

            // Same load, change, save sequence as SetCredentials.
            mSecureDataStore.Load<SecureDataEntry>();
            mSecureDataStore.ClearCredentials(name);
            mSecureDataStore.Save<SecureDataEntry>();
        }

        [Description("Removes credentials for a given application from the store and return the status.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public bool ClearCredentials(string name, out string message)
		{
			try
			{
				// Any exception becomes false, with its message returned; message is null on
				// success.
				ClearCredentials(name);
				message = null;
				return true;
			}
			catch(Exception ex)
			{
				message = ex.Message;
				return false;
			}
		}

        [Description("Checks if credentials for a given application is in the store.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsCredentialSet(string name)
        {
            if (mSecureDataStore == null)
                return false;

            // The store is reloaded so the check reflects the latest saved state.
            mSecureDataStore.Load<SecureDataEntry>();
            return mSecureDataStore.IsCredentialsSet(name);
        }

        [Description("Deletes the credential store file.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public void Clear()
		{
            if (mSecureDataStore == null)
                return;

            // Unlike the other operations, this does not load the store first.
            mSecureDataStore.Clear();
        }

        [Description("Deletes the credential store file and the return the status")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public bool Clear(out string message)
		{
			try
			{
				// Any exception becomes false, with its message returned; message is null on
				// success.
				Clear();
				message = null;
				return true;
			}
			catch(Exception ex)
			{
				message = ex.Message;
				return false;
			}
        }

        [Description("Returns all application names in the store.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        public IEnumerable<string> GetApplications()
        {
            // Returns null rather than an empty list when no store is available.
            if (mSecureDataStore == null)
                return null;

            mSecureDataStore.Load<SecureDataEntry>();

            List<string> nameList = new List<string>();

            // A timeout of -1 waits without limit for the reader lock.
            this.mLock.AcquireReaderLock(-1);
            try
            {
                foreach (SecureDataEntry d in mSecureDataStore.GetCredentials())
                    nameList.Add(d.Name);
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }

            // Names are copied into a new list, so the caller can enumerate them after the lock is
            // released.
            return nameList;
        }
        #endregion public methods

        #region IPostDeserialization implementation
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void OnDeserializationComplete(object sender)
        {
            // At run time this is the point where the store gets connected once the control is
            // loaded.
            this.InitializeSecureDataStore();
        }
        #endregion IPostDeserialization implementation

        #region ISensitiveControl Members
        /// <summary>
        /// Always true, which marks this control as holding sensitive data regardless of its
        /// settings.
        /// </summary>
        public bool InherentlySensitive
        {
            get { return true; }
        }
        #endregion ISensitiveControl Members
    }
}
