using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Properties;
using RaltaRix.Utils;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// Implements an IManifest object.
    /// </summary>
    public class Manifest : IManifest
    {

        protected IServiceProvider mServiceProvider;
        protected IPersistenceService mPersistenceService;
        protected ManifestFile mFileType;
        protected string mFileName;
        protected bool mFileNameSet;
        protected bool mLoaded;
        protected bool mLoading;
        protected XmlDocument mDocument;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate; Save does not write while it is nonzero and sets
        /// mUpdatePending instead.
        /// </summary>
        protected int mUpdateCount;
        protected bool mUpdatePending;

        protected const string FILE_LOADED = "Loaded '{0}' file.";

        protected const string FILE_SAVED = "Saved '{0}' file.";

        protected const string FILE_NOT_FOUND = "File '{0}' does not exist.";

        protected const string WEB_LOADED = "Loaded web environment configuration manifest.";

        protected const string FILE_INACCESSIBLE = "Failed to Unprotect manifest data due to manifest being produced by another machine or user. Will Return an empty manifest";

        protected const string SUPPRESS_FILE_ACCESS_NOTIFICATIONS = "SuppressFileAccessNotifications";

        /// <summary>
        /// A file whose manifest version attribute is missing or parses below this counts as out of
        /// date, e.g. "1.5" or no attribute (read as 0).
        /// </summary>
        private const double CURRENT_MANIFEST_VERSION = 2;

        /// <summary>
        /// fileName may be a bare name; it is only combined with the all-users or user folder by
        /// GetFileName.
        /// </summary>
        public Manifest(IServiceProvider serviceProvider, ManifestFile fileType, string fileName)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            mServiceProvider = serviceProvider;
            mFileType = fileType;
            mFileName = fileName;
            mLoading = false;
        }

        /// <summary>
        /// Resolved on first use and cached. When the provider has no such service this throws, and
        /// the field stays null, so the next call looks it up again.
        /// </summary>
        private IPersistenceService GetPersistenceService()
        {
            if (mPersistenceService == null)
            {
                mPersistenceService = mServiceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
                if (mPersistenceService == null)
                {
                    throw new ServiceNotAvailableException(typeof(IPersistenceService));
                }
            }
            return mPersistenceService;
        }

        public bool VerifyConfigFile(string fileName)
        {
            return true;
        }

        protected static bool SuppressManifestFileAccessNotifications()
        {
            bool suppress = true;
            return suppress;
        }

        protected void CheckManifestRead()
        {
            //No XML permissions (would always fail)
        }

        protected bool CheckManifestWrite()
        {
            //No XML permissions to handle (would always fail)
            return true;
        }

        /// <summary>
        /// Loads once until Reload clears mLoaded. A missing file or the web environment yields an
        /// empty &lt;manifest /&gt; root rather than an error.
        /// </summary>
        private void Load()
        {
            if (mLoaded)
            {
                return;
            }

            // With XmlResolver set to null, external DTDs and entities named in the file are not
            // fetched.
            mDocument = new XmlDocument() { XmlResolver = null };

            string fileName = FileName;

			if (mLoaded) return;

			//Read the local file
            if (!EnvironmentProperties.WebEnvironment)
            {
                if (File.Exists(fileName))
                {
                    CheckManifestRead();

                    string xml;
                    using (System.IO.FileStream fs = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (System.IO.StreamReader f = new System.IO.StreamReader(fs))
                    {
                        xml = f.ReadToEnd();
                    }
                    mDocument.LoadXml(xml);
                    Diagnostic.TraceVerbose(TraceCategory.MANIFEST, string.Format(FILE_LOADED, fileName));
                }
                else
                {
                    Diagnostic.TraceInfo(TraceCategory.MANIFEST, string.Format(FILE_NOT_FOUND, fileName));
                    mDocument.LoadXml("<manifest />");
                }
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.MANIFEST, WEB_LOADED);
                mDocument.LoadXml("<manifest />");
            }

            mLoaded = true;
        }

        protected virtual void Save()
        {
            if (!EnvironmentProperties.WebEnvironment && mDocument != null)
            {
                if (!CheckManifestWrite()) // Bug fix 4.5 (For FS31809 & FS30536): Update to not suppress possible error conditions.
                {
                    return;
                }
                // Inside BeginUpdate/EndUpdate the write is skipped and only mUpdatePending is
                // set.
                if (mUpdateCount != 0)
                {
                    mUpdatePending = true;
                    return;
                }

                string fileName;
                // Common manifests are written to FileName itself; every other type goes to the
                // user folder under the same bare name, e.g. "dir\StudioConfig.xml" is saved as
                // UserPath\StudioConfig.xml.
                if (mFileType == ManifestFile.Common)
                {
                    fileName = this.FileName;
                }
                else
                {
                    fileName = Path.Combine(EnvironmentProperties.UserPath, Path.GetFileName(this.FileName));
                }
                mDocument.Save(fileName);
                FileIOHelper.MakeFileWritable(fileName);
                Diagnostic.TraceVerbose(TraceCategory.MANIFEST, string.Format(FILE_SAVED, fileName));
            }
            // Also reached in the web environment or with no document loaded, which clears the
            // pending flag without writing anything.
            mUpdatePending = false;
        }

        /// <summary>
        /// Method to verify the user has access to this FileName or it's alternate
        /// RT 371930 - OE Configuration Saved to Wrong File
        /// </summary>
        private string GetFileName(bool showNotifications = true)
        {
            // Resolved once; mFileNameSet makes later calls return the cached path. Common
            // manifests live in the all-users folder, all others in the user folder.
            if (!mFileNameSet)
            {
                if (mFileType == ManifestFile.Common)
                {
                    mFileName = System.IO.Path.Combine(EnvironmentProperties.AllUsersPath, System.IO.Path.GetFileName(mFileName));
                    mFileNameSet = true;
                    return mFileName;
                }
                
                // Runs before mFileName is rewritten, because CreateEditableCopy takes the name
                // relative to both the user and application folders and copies the master only
                // when the user copy is missing.
                ManifestHelper.CreateEditableCopy(mFileName);
                
                // Path.Combine returns mFileName unchanged when it is already rooted, so an
                // absolute path is used as given instead of under UserPath.
                mFileName = Path.Combine(EnvironmentProperties.UserPath, mFileName);

                // RT 419559: NOS Issue 14: DS does not start if the product installed in the application path does not have write access
				// RT 420396: Non-Admin : Application silently exits when launching designer.
                if (mFileType == ManifestFile.Config && !VerifyConfigFile(mFileName))
                {
                    if (EnvironmentProperties.UserInteractive && showNotifications)
                    {
                        MessageBox.Show(string.Format(Resources.Dialog_FormattedMessage_ProductWillExit, EnvironmentProperties.ProductName) +
                                        string.Format(Resources.Dialog_FormattedMessage_ConfigLocationError, mFileName),
                                        Resources.Dialog_Caption_ConfigLocationError,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning,
                                        MessageBoxDefaultButton.Button1);
                    }

                    Diagnostic.TraceVerbose(TraceCategory.MANIFEST, "Failed to verify config because " + string.Format(Resources.Dialog_FormattedMessage_ConfigLocationError, mFileName));
                    throw new ApplicationException("Failed to verify config because " + string.Format(Resources.Dialog_FormattedMessage_ConfigLocationError, mFileName));
					
                }

				// US38947 - OE Config Manifests Versioning
                VerifyManifestVersion();

                Diagnostic.TraceVerbose(TraceCategory.CONFIGURATION, "FileName set for manifest file: " + mFileName);
                mFileNameSet = true;
            }
            return mFileName;
        }

        /// <summary>
        /// RT 443726: Implementing the specs of US38947
        /// Loads manifest (if exists) and verifies the version matches the specified version. If not, clears the file.
        /// </summary>
        private void VerifyManifestVersion()
        {
            // Plugin manifest, naming rules and attribute dictionary are checked and flagged as
            // replaceable; Config is checked but not flagged; every other type skips the check.
            bool mChecked = false;
            bool mDelete = false;

            // Prepares the conditions to check the desired files
            switch (mFileType)
            {
                case ManifestFile.PluginManifest:
                case ManifestFile.NamingRules:
                case ManifestFile.AttributeDictionary:
                    mChecked = true;
                    mDelete = true;
                    break;
                case ManifestFile.Config:
                    mChecked = true;
                    mDelete = false;
                    break;
            }

            // Don't check other files withe the checking process because checks will false
            if (!mChecked)
            {
                return;
            }

            // Perform the checks
            if (File.Exists(mFileName))
            {
                //make sure the file is readable
                IPersistenceService ps = this.GetPersistenceService();
                XPathNavigator nav;
                XPathDocument doc;
                ps.ReadXmlDocument(mFileName, out doc);

                nav = doc.CreateNavigator();

                // A file without a root "manifest" element is left as it is.
                nav = nav.SelectSingleNavigator("manifest");
                if (nav == null)
                {
                    return;
                }

                string mVersionString = nav.GetAttributeValue("version", null);

                // Make sure version matches, if not delete the file (so it gets copied fresh)
                // Compare with the specified/current version of the manifest file
                double mFileVersion = 0;
                if (!string.IsNullOrEmpty(mVersionString))
                {
                    // Parsed with the invariant number format; when parsing fails the out
                    // value is 0, so the file counts as out of date.
                    double.TryParse(mVersionString, NumberStyles.Float, CultureInfo.InvariantCulture, out mFileVersion);
                }

                if (mFileVersion < CURRENT_MANIFEST_VERSION)
                {
                    // Only in design environments is the user copy deleted and recopied from the
                    // application folder, which discards edits made to it. Elsewhere the old file
                    // stays in use and only flagged types log a warning.
                    if (EnvironmentProperties.DesignEnvironment || EnvironmentProperties.StandAloneDesignEnvironment)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.MANIFEST, "Manifest '" + mFileName + "' format is out of date and will be replaced.");
                        File.Delete(mFileName);
                        // Passes the bare name because CreateEditableCopy combines it with
                        // UserPath and ApplicationPath itself.
                        ManifestHelper.CreateEditableCopy(Path.GetFileName(mFileName));
                        Diagnostic.TraceInfo(TraceCategory.MANIFEST, "Out of date '" + mFileName + "' manifest has been replaced with newer version.");
                    }
                    else
                    {
                        // Trace info if older version of manifest file is in use
                        // For R7 due to the fact that previous Runtime configuration file has some garbage logging infor in it - we keep going
                        // but for future releases - we will need to stop the process if version does not match!
                        if (mDelete)
                        {
                            Diagnostic.TraceWarning(TraceCategory.MANIFEST, "Manifest '" + mFileName + "' is out of date and needs to be replaced.");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Contains the file type.
        /// </summary>
        public ManifestFile FileType
        {
            get
            {
                return mFileType;
            }
        }

        /// <summary>
        /// Returns the associated file name.
        /// </summary>
        public virtual string FileName
        {
            get
            {
                return mFileName;
            }
        }

        public virtual bool VerifyFile(bool showNotifications = true)
        {
            return true;
        }

        public bool StateExists(string name)
        {
            return false;
        }

        public virtual void LoadState(string name, ICustomSerialization obj)
        {            
        }

        public virtual void SaveState(string name, ICustomSerialization obj)
        {
        }

        /// <remarks>
        /// Begins an update for the state.
        /// </remarks>
        public void BeginUpdate()
        {
            // Calls nest; each needs a matching EndUpdate before Save writes again.
            mUpdateCount++;
        }

        /// <remarks>
        /// Ends an update for the state.
        /// </remarks>
        public void EndUpdate()
        {
            // A save deferred meanwhile is written once the outermost update ends.
            mUpdateCount--;
            if (mUpdateCount == 0 && mUpdatePending)
            {
                Save();
            }
        }

        /// <remarks>
        /// Ends an update for the state.
        /// </remarks>
        public void EndUpdate(string name, ICustomSerialization obj)
        {
            mUpdateCount--;
        }

        /// <remarks>
        /// Reloads the mxl from the associated file.
        /// </remarks>
        public virtual void Reload()
        {
            // Drops any deferred save and open updates, and makes the next Load reread the file
            // into a new document.
            mUpdateCount = 0;
            mUpdatePending = false;
            mLoaded = false;
        }

    }
    // End of class Manifest
} // End of namespace RaltaRix.TypeManagement
