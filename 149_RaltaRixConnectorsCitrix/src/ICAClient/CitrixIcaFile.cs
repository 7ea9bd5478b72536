using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RaltaRix.Connectors.Citrix.Http;
using Torrovio.RaltaRix.Citrix;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Encapsulates creation of the .ica file. This contains the configuration
    /// information needed to launch a successful connection to a Citrix server.
    /// By default Citrix client code uses a temp file to store this information before 
    /// passing the file name to the Citrix client executable.  The file name is passed on
    /// the command line in the "launch url"
    /// 
    /// If the user is using a web download context, then the ica file location is passed
    /// as a setting.
    /// 
    /// It appears the initial line for the connection url information displayed in the
    /// Citrix session window is passed in the [ApplicationServers] section as 
    /// 
    ///     LongCommandLine
    ///     
    /// The value of this key is the "Launch URL" specified in .NET Connect
    /// </summary>
    public class CitrixIcaFile
    {
        private const string CLASS_NAME = "CitrixIcaFile";
        
        /// <summary>
        /// The first chunk is written under this key as is; later chunks get a three-digit suffix,
        /// so a 500-character line lands in LongCommandLine, LongCommandLine000 and
        /// LongCommandLine001.
        /// </summary>
        private const string ICA_TAG_LONG_COMMAND_LINE = "LongCommandLine";

        private string mIcaFileName = string.Empty;
        private CitrixContextData mContextData;
        /// <summary>
        /// Kept in a field so the downloaded file stays tied to this object's lifetime; the
        /// collection is created with keepFiles false, so disposing or finalizing it deletes the
        /// file.
        /// </summary>
        private TempFileCollection mTempFileCollection;
        
        private readonly ICitrixCredentialManager mCredentialManager;        

        public CitrixIcaFile(CitrixContextData contextData, ICitrixCredentialManager credentialManager)
        {
            mContextData = contextData;
            mCredentialManager = credentialManager;
        }

        /// <summary>
        /// Gets/sets the name of the .ica file to be used for the connection
        /// </summary>
        public string IcaFileName
        {
            get { return mIcaFileName; }
            set { mIcaFileName = value; }
        }

        /// <summary>
        /// Create the .ica file.  The data inside of the file contains configuration
        /// information needed to launch a successful connection to a Citrix server.
        /// </summary>
        /// <param name="commandLineArgs">Long command line arguments to pass to ica client
        /// only used if using a direct ica file (Web Site download setting is used</param>
        /// <returns></returns>
        public bool CreateIcaFile(string commandLineArgs)
        {
            string ctx = $"[{mContextData.Name}] {CLASS_NAME}.{nameof(CreateIcaFile)}";

            // Cleared first so a reason left from an earlier call is not reported for this one.
            // Connection types other than the two below return false with the reason left empty.
            FailReason = string.Empty;

            // mimic the .ica file operation for consistency in the client code            
            // get the .ica file from a direct download
            if (mContextData.CitrixConnectionType == CitrixConnectionType.StorefrontDirect)
            {
                // StorefrontDirect uses the file named in the context as it is, without
                // downloading, and the entries are added to that file itself.
                return IcaWebDownload(commandLineArgs);
            }
            else if (mContextData.CitrixConnectionType == CitrixConnectionType.StorefrontServerManaged)
            {
                return IcaStorefrontDownload(commandLineArgs);
            }
            return false;
        }

        #region .ica download methods

        /// <summary>
        /// Use Web Site download to download the .ica file
        /// Just add the data for the Long Command Line
        /// </summary>
        /// <param name="longCommandLine">long command line command arg</param>
        /// <returns>true if was able to download the file, false if not</returns>
        private bool IcaWebDownload(string longCommandLine)
        {
            string ctx = $"[{mContextData.Name}] {CLASS_NAME}.{nameof(IcaWebDownload)}";
            
            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": Using provided ICA file " + mContextData.IcaFileLocation);
            // Set before the existence check, so IcaFileName names the configured path even when
            // the call fails.
            mIcaFileName = mContextData.IcaFileLocation;
            // make sure the file exists
            string tempFile = mIcaFileName;
            // Only existence is checked here; a file without an [ApplicationServers] section fails
            // later, in AddLongCommandLineToIcaFile.
            if (File.Exists(tempFile))
            {
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": Using provided ICA file " + tempFile);

                // Now add the reset of the data needed to the ica document
                return AddLongCommandLineToIcaFile(longCommandLine, tempFile);
            }
            else
            {
                FailReason = "Unable to verify downloaded ICA file located at " + tempFile;
                return false;
            }
        }

        /// <summary>
        /// Download the .ica file from the Citrix storefront path (e.g. http://storefront.example/Citrix/StoreWeb)
        /// Then add the Citrix session specific data for the new connection to the .ica file.
        /// </summary>
        /// <param name="longCommandLine">Long command line for the connection</param>
        /// <returns>True if succeeded, false if not</returns>
        private bool IcaStorefrontDownload(string longCommandLine)
        {
            string ctx = $"[{mContextData.Name}] {CLASS_NAME}.{nameof(IcaStorefrontDownload)}";
            
            string directory = string.Empty;
            // The directory comes back with a trailing separator. Failure to create it throws
            // ApplicationException rather than returning false.
            if (!VerifyIcaTempDirectory(out directory))
            {
                return false;
            }

            // create a temp file name with this files directory
            // and attatch the default name with ica extension
            mTempFileCollection = new TempFileCollection(directory, false);
            // Generates a random name in the directory with an .ica extension; the file itself is
            // only written by the downloader.
            string tempFile = mTempFileCollection.AddExtension("ica");
            mIcaFileName = tempFile;

            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": Downloading ICA file from storefront website and saving locally to " + tempFile);
            
            StorefrontIcaDownloader downloader = new StorefrontIcaDownloader(mContextData, mCredentialManager);
            // On failure the downloader's own reason is passed on unchanged.
            if (!downloader.GetIcaFileFromStorefront(tempFile))
            {
                FailReason = downloader.FailReason;
                return false;
            }

            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": ICA file downloaded and saved");

            // Now add the reset of the data needed to the ica document
            return AddLongCommandLineToIcaFile(longCommandLine, tempFile);
        }

        /// <summary>
        /// Add the long command line entry to the .ica file stored
        /// </summary>
        /// <param name="longCommandLine"></param>
        /// <param name="icaFileName"></param>
        /// <returns></returns>
        private bool AddLongCommandLineToIcaFile (string longCommandLine, string icaFileName)
        {
            const string CTX = "CitrixIcaFile.AddLongCommandLineToIcaFile";

            // just for debug purposes save a copy of the .ica
            SaveIcaBackupCopy(icaFileName);

            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, CTX + ": Adding long command line [" + longCommandLine + "] to downloaded ICA file");
            StringBuilder result = new StringBuilder(1024);

            // find the [ApplicationServers] section
            if (GetPrivateProfileString("ApplicationServers", null, "", result, (int)result.Capacity, icaFileName) <= 0)
            {
                FailReason = "Unable to find any keys in section ApplicationServers";
                Diagnostics.Diagnostic.TraceError(Diagnostics.TraceCategory.CITRIX_CONNECTOR, CTX + ": " + FailReason);
                return false;
            }
            // This is annoying, the application server name at least as of client ver 13 of the native
            // client has an = in the name (named after the application only w/o spaces?)
            // clean it up and only pull out the name after the equals so downstream it is not expecting it!
            string cleanServerName = result.Replace("\0", "").Replace("=", "").ToString();
            // -1 marks the first chunk, which gets the unsuffixed key; the index then counts 0, 1,
            // 2 for the "D3" suffixes 000, 001, 002.
            int keyNameIndex = -1;
            // Split the command line into entries, each written under its own key
            // based on the long command line key name
            IEnumerable<string> splitLine = SplitLongCommandLine(longCommandLine);
            // go through each of the entries and write them out
            foreach (var line in splitLine)
            {
                string keyName;
                if (keyNameIndex == -1)
                {
                    keyName = ICA_TAG_LONG_COMMAND_LINE;
                }
                else
                {
                    keyName = ICA_TAG_LONG_COMMAND_LINE + keyNameIndex.ToString("D3");
                }
                keyNameIndex++;

                // Zero means the write failed; chunks written before this one stay in the file.
                if (0 == WritePrivateProfileString(cleanServerName, keyName, line, icaFileName))
                {
                    FailReason = string.Format("Failed to update key {0} in section {1} in file {2}.  Last error={3}",
                         keyName, cleanServerName, icaFileName, Interop.External.Windows.Kernel.GetLastError());
                    Diagnostics.Diagnostic.TraceError(Diagnostics.TraceCategory.CITRIX_CONNECTOR, CTX + ": " + FailReason);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// "SplitLongCommandLine" splits the command line into the pieces that are stored
        /// under separate keys of the .ica file
        /// </summary>
        /// <param name="longCommandLine">the long command line to split</param>
        /// <returns>List of string objects corresponding to the command line split into pieces of at most 224 characters to accomodate the maximum line
        /// size allowed in an .ICA file</returns>        
        private IEnumerable<string> SplitLongCommandLine(string longCommandLine)
        {
            // Any length that is greater than the maximum line length will be split on character boundaries.
            const int MAX_LINE_LENGTH = 224;
            // The argument must not be null. An empty line or one of up to 224 characters is
            // returned as a single piece.
            if (longCommandLine.Length <= MAX_LINE_LENGTH)
            {
                // we just return the line as the split command line
                return new string[] {longCommandLine};
            }
            // A rough piece count: a 500-character line gives 500 / 224 = 2, so three
            // pieces, 224 + 224 + 52 when no split point lands next to a space.
            int keyCount = longCommandLine.Length / MAX_LINE_LENGTH;
            List<string> ICAFileKeys = new List<string>();
            int startIndex = 0;
            int endIndex = MAX_LINE_LENGTH;
            for (int i = 0; startIndex < longCommandLine.Length; ++i)
            {
                string key;
                // if the endIndex is greater than what is left of the string, then we just set the final key
                if (longCommandLine.Length <= endIndex)
                {
                    key = longCommandLine.Substring(startIndex);
                    ICAFileKeys.Add(key);
                    // remaining string is less than MAX_LINE_LENGTH. Therefore, we just add the left after substring and create new key
                    break;
                }
                else
                {
                    // otherwise, we take the next key-size characters
                    key = longCommandLine.Substring(startIndex, MAX_LINE_LENGTH);
                }
                // check the characters on both sides of the split point for spaces
                char tempStart = longCommandLine[endIndex - 1];
                // Reading index endIndex is in range here because the branch above has already
                // handled strings no longer than endIndex.
                char tempEnd = longCommandLine[endIndex];
                // If the last character of the current piece is a space, then we move back 2 and start at that location
                if (tempStart == ' ')
                {
                    // A space ending the piece: the piece is cut to 222 characters and the next
                    // one starts two characters back, so that space begins the next piece instead
                    // of ending this one. On the first split the piece is characters 0 to 221 and
                    // the next starts at 222.
                    key = longCommandLine.Substring(startIndex, MAX_LINE_LENGTH - 2);
                    // must adjust both endIndex and startIndex here

                    startIndex = endIndex - 2;
                    endIndex = startIndex + MAX_LINE_LENGTH;
                }
                // if the first character of the next piece is a space, then we move back 3 and start at that location
                else if (tempEnd == ' ')
                {
                    // A space just after the split point: the piece is cut to 221 characters and
                    // the next starts three back, so the space falls inside the next piece rather
                    // than on the boundary.
                    key = longCommandLine.Substring(startIndex, MAX_LINE_LENGTH - 3);
                    // must adjust both endIndex and startIndex here
                    startIndex = endIndex - 3;
                    endIndex = startIndex + MAX_LINE_LENGTH;
                }
                else
                {
                    // No space on either side: the cut is at exactly 224 characters.
                    startIndex = endIndex;
                    endIndex = endIndex + MAX_LINE_LENGTH;
                }
                // add the piece to the list
                ICAFileKeys.Add(key);
            }
            return ICAFileKeys;
        }

        /// <summary>
        /// Save off a copy of the .ica file
        /// </summary>
        /// <param name="tempIcaFileName"></param>
        private static void SaveIcaBackupCopy(string tempIcaFileName)
        {
            // get the parent directory so we can keep the backup copy in the same directory
            string parent = Path.GetDirectoryName(tempIcaFileName);
            // Fixed name in the same directory, overwritten on every call, so only the latest file
            // is kept.
            string saveFileName = Path.Combine(parent, "RaltaRixTempICACopy.ica");
            File.Copy(tempIcaFileName, saveFileName, true);

            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.CITRIX_CONNECTOR, $"{CLASS_NAME}.{nameof(SaveIcaBackupCopy)}: Saved copy of ICA file {tempIcaFileName} to {saveFileName}");
        }

        #endregion

        #region private methods

        /// <summary>
        /// If no ICA temp folder is set for the context, then we use the TEMP
        /// environment variable as the place to store the downloaded .ica file  from the citrix server            
        /// </summary>
        /// <param name="icaFileDirectory">out param folder for the location placed with a  trailing \</param>
        /// <returns>true if able to create and verify folder, false if not</returns>
        private bool VerifyIcaTempDirectory(out string icaFileDirectory)
        {
            string ctx = $"[{mContextData.Name}] {CLASS_NAME}.{nameof(VerifyIcaTempDirectory)}";            
            
            string tempDir = System.Environment.GetEnvironmentVariable("TEMP");
            // if the context has an IcaTempFolder set, use that as the ICA file download location
            // otherwise, we use the %TEMP% folder
            if (!string.IsNullOrEmpty(mContextData.IcaTempFolder))
            {
                // A configured folder takes precedence over TEMP.
                tempDir = mContextData.IcaTempFolder;
            }
            else
            {// if the temp is empty, use the tempPath
                if (tempDir == string.Empty)
                {
                    tempDir = Path.GetTempPath();
                }
            }
            try
            {
                Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": Creating directory " + tempDir + " for temporary ICA files");
                // CreateDirectory succeeds without change when the directory already exists, and
                // returns its full path.
                icaFileDirectory = Directory.CreateDirectory(tempDir).FullName;
                if (!Directory.Exists(icaFileDirectory))
                {
                    FailReason = "Unable to create directory " + tempDir + " for temporary ICA files";
                    Diagnostics.Diagnostic.TraceError(Diagnostics.TraceCategory.CITRIX_CONNECTOR, ctx + ": " + FailReason);
                    icaFileDirectory = string.Empty;
                    return false;
                }
                // if we don't have a \ at the end, add one
                if (!(icaFileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())))
                {
                    // Callers get the path with a trailing separator, e.g. C:\Temp becomes
                    // C:\Temp\.
                    icaFileDirectory = icaFileDirectory + Path.DirectorySeparatorChar;
                }
            }
            catch (Exception ex)
            {
                // Any failure to create the directory surfaces as this exception, not as a false
                // return.
                throw new ApplicationException("Unable to create directory " + tempDir + " for temporary ICA files", ex);
            }
            return true;
        }

        #endregion

        #region pinvoke methods

        /// <summary>
        /// Write a private profile string to a .ini format file
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", SetLastError = true)]
        protected static extern int WritePrivateProfileString(
            string section, /* section title */
            string key, /* key title */
            string value, /* value of the key */
            string fileName /* iniFile.ini */
            );

        /// <summary>
        /// Get the private profile string from an .ini file
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="result"></param>
        /// <param name="size"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        protected static extern int GetPrivateProfileString(
            string section, /* section title */
            string key, /* leave null to retrieve all keys within section */
            string defaultValue, /* default */
            StringBuilder result, /* buffer to store returned bytes */
            int size, /* length of the buffer */
            string fileName /* iniFile.ini */
            );
        #endregion

        /// <summary>
        /// Null until CreateIcaFile first runs; after that it holds the reason for the latest false
        /// return, where one is given.
        /// </summary>
        public string FailReason { get; private set; }
    }
}
