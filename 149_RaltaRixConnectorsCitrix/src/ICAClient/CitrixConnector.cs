/*
 * Launches an external client program for one context and reports the outcome as text.
 * StartConnection gets an ICitrixCredentialManager from the service provider and has CitrixIcaFile
 * write a temporary ICA file that carries the arguments from GetRuntimeArguments. It then calls
 * StartIcaClient, which finds LAUNCH_PROGRAM and starts it with that file. The program's folder
 * comes from mContextData.CitrixClientLocation when that is set; otherwise
 * FindIcaClientUsingRegistry reads it from a fixed list of registry values. The form is kept
 * invisible and only owns the launched Process, whose Exited event goes to OnProcessExited. Every
 * failure inside StartConnection becomes its returned message instead of an exception.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

using Torrovio.RaltaRix.Citrix;
using RaltaRix.Utils.Extensions;
using RaltaRix.Common.Utils;
using Torrovio.Exceptions;
using RaltaRix.Diagnostics;
using System.Collections.Generic;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Connector form that launches the Citrix ICA client.
    /// </summary>
    public class CitrixConnector : ConnectorBase
    {
        #region Constants
        /// <summary>
        /// The name of the program that is executed to launch the ICA client
        /// </summary>
        private const String LAUNCH_PROGRAM = "wfcrun32.exe";
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container mComponents = null;

        /// <summary>
        /// The process launch that starts the process that the citrix ica client launches
        /// </summary>
        private Process mIcaProcess;

        /// <summary>
        /// The citrix ica file processor
        /// </summary>
        private CitrixIcaFile mIcaFile;

        /// <summary>
        /// Set from the service provider in StartConnection and read again by StartIcaClient for
        /// credentials, so StartIcaClient must not run before StartConnection has assigned it.
        /// </summary>
        private ICitrixCredentialManager mCredentialManager;

        /// <summary>
        /// The Process object is created once here; StartIcaClient later gives it its start info,
        /// turns on Exited events and starts it.
        /// </summary>
        public CitrixConnector()
        {
            InitializeComponent();
            this.Visible = false;
            Closing += OnClosing;
            mIcaProcess = new Process();
        }

        /// <summary>
        /// The designer container is disposed only on an explicit Dispose, not from the finalizer
        /// path; the base form is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (mComponents != null))
            {
                mComponents.Dispose();
            }

            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.ClientSize = new System.Drawing.Size(592, 381);
            this.Name = "CitrixConnector";
            this.Text = "Citrix Application";
            this.Load += OnLoad;
            this.ResumeLayout(false);

        }
        #endregion

        #region Connection Methods

        /// <summary>
        /// Starts a connection to the citrix client
        /// </summary>
        /// <returns>The error message, or an empty string on success</returns>
        protected override string StartConnection(CitrixContextData contextData, System.IServiceProvider provider)
        {
            // Any exception here, including the BaseApplicationException thrown below, is caught
            // and its message returned; an empty string is the only success value.
            try
            {
                mCredentialManager = provider.GetService<ICitrixCredentialManager>(true);

                // CitrixIcaFile gets the context and the credential manager; CreateIcaFile then
                // writes the file named by IcaFileName, embedding the runtime arguments from this
                // class's GetRuntimeArguments override.
                mIcaFile = new CitrixIcaFile(contextData, mCredentialManager);

                // create the ica file
                if (mIcaFile.CreateIcaFile(this.GetRuntimeArguments(contextData)))
                {
                    // Make sure the file was created
                    if (!File.Exists(mIcaFile.IcaFileName))
                    {
                        // A true result from CreateIcaFile is still checked against the file
                        // system, so a missing file becomes a returned error message instead of a
                        // launch.
                        throw new BaseApplicationException("Temporary ICA file " + mIcaFile.IcaFileName + " not found. Cannot launch Citrix ICA client");
                    }

                    // start the ica client
                    StartIcaClient(mIcaFile);
                }
                else
                {
                    // Include the failure reason, if it exists
                    string message = contextData.Name + ": ICA file creation failed. Cannot launch Citrix ICA client.";
                    // Example: with Name "Sales" and FailReason "disk full" the returned text is
                    // "Sales: ICA file creation failed. Cannot launch Citrix ICA client. Reason:
                    // disk full"; a blank or whitespace reason adds nothing.
                    if (!String.IsNullOrWhiteSpace(mIcaFile.FailReason))
                    {
                        message = message + " Reason: " + mIcaFile.FailReason;
                    }
                    throw new BaseApplicationException(message);
                }
            }
            catch (Exception ex)
            {
                // this one is used by the citrix client which requires the message only
                return ex.Message;
            }

            // Reached only when StartIcaClient returned without throwing.
            return string.Empty;
        }

        /// <summary>
        /// Starts the ica client using the given ica file
        /// </summary>
        /// <param name="icaFile"></param>
        /// <returns></returns>
        private bool StartIcaClient(
            CitrixIcaFile icaFile)
        {
            // Extra arguments appended after the ICA file name; filled only in the credential case
            // below.
            List<string> optionalArgs = new List<string>();
            // Reads the mContextData field, not the contextData argument given to StartConnection.
            string wfcrun32loc = mContextData.CitrixClientLocation;

            if (!String.IsNullOrEmpty(wfcrun32loc))
            {
                // A location without an extension is treated as a folder, so C:\Client becomes
                // C:\Client\wfcrun32.exe; one with an extension is treated as a file and only its
                // folder is kept, so C:\Client\other.exe also becomes C:\Client\wfcrun32.exe.
                if (String.IsNullOrEmpty(Path.GetExtension(wfcrun32loc)))
                {
                    wfcrun32loc = Path.Combine(wfcrun32loc, LAUNCH_PROGRAM);
                }
                else
                {
                    wfcrun32loc = Path.Combine(Path.GetDirectoryName(wfcrun32loc), LAUNCH_PROGRAM);
                }
            }
            else
            {
                // With no configured location the registry search supplies the folder; it throws
                // when nothing is found, and StartConnection turns that into its returned message.
                wfcrun32loc = FindIcaClientUsingRegistry();
                wfcrun32loc = Path.Combine(wfcrun32loc, LAUNCH_PROGRAM);
            }

            // Make sure the client exists, otherwise we won't be able to do anything useful
            if (!File.Exists(wfcrun32loc))
            {
                // The message shows the final combined path, which is exactly the file that was
                // looked for.
                throw new BaseApplicationException("Unable to locate file '" + wfcrun32loc + "'.  This is the executable that is launched to start the Citrix client.");
            }

            // Credentials are added only for CitrixConnectionType.MetaFrame without passthrough
            // authentication; if the manager has none for this context name, the launch stops with
            // an ApplicationException.
            if (mContextData.CitrixConnectionType.Equals(CitrixConnectionType.MetaFrame) && 
                !mContextData.UsePassthroughAuthentication)
            {
                if (!mCredentialManager.GetCitrixCredentials(mContextData.Name, out var username, out var password, out var domain))
                    throw new ApplicationException("No Citrix credentials available for context " + mContextData.Name);
                // add the credentials to the command line
                optionalArgs.Add("/username:" + username);
                optionalArgs.Add("/password:" + password);
                optionalArgs.Add("/domain:" + domain);
            }

            // Make sure the file exists
            if (!File.Exists(icaFile.IcaFileName))
            {
                throw new BaseApplicationException("Temporary ICA file " + icaFile.IcaFileName + " not found before launching " + wfcrun32loc);
            }

            Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Launching {wfcrun32loc} with argument \"{icaFile.IcaFileName}\"");

            //Set the process arguments
            ProcessStartInfo psi = new ProcessStartInfo(wfcrun32loc)
            {
                UseShellExecute = true
            };
            // Each argument is wrapped in double quotes and separated by one space, e.g.
            // "C:\Temp\a.ica" "/username:u" "/password:p" "/domain:d".
            psi.Arguments = "\"" + icaFile.IcaFileName + "\"";
            foreach (string arg in optionalArgs)
            {
                psi.Arguments += " \"" + arg + "\"";
            }
            // UseShellExecute is true, so the program is started through the shell.
            mIcaProcess.StartInfo = psi;

            // need an event to listen for termination
            mIcaProcess.EnableRaisingEvents = true;
            // EnableRaisingEvents has to be true before Start for the Exited event to be raised.
            mIcaProcess.Exited += OnProcessExited;
            // launch it
            mIcaProcess.Start();

            // Citrix bug with 12.1 client & MPS 4.0 server
            // 12.1 client is not starting a new instance of wfcrun32.exe
            // Work-around is to look for HasExited.  If we don't have an
            // immediate error, assume everything is OK.
            if (mIcaProcess.HasExited)
            {
                // An immediate exit is logged with its exit code and reported through
                // OnConnectFailed, but execution goes on: OnLogon below is still called and the
                // method still returns true.
                Diagnostic.TraceWarning(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: {wfcrun32loc} exited immediately after starting with exit code {mIcaProcess.ExitCode}, attempting to continue execution.");
                OnConnectFailed(new Object(), System.EventArgs.Empty);
            }
            else
            {
                Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": Successfully started process " + wfcrun32loc);
            }
            // Runs on both branches, so a logon is signalled even after an immediate exit.
            OnLogon(new Object(), System.EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Goes through the registry settings to find the location of the ICA client.
        /// </summary>
        /// <returns></returns>
        private string FindIcaClientUsingRegistry()
        {
            // Settings are tried in list order, four machine-wide values first and then three
            // per-user values; the first non-empty value ends the search.
            List<IcaRegistrySetting> settingsToSearch = new List<IcaRegistrySetting>(10);

            // try and locate wherever ICA was installed
            settingsToSearch.Add(new IcaRegistrySetting(true, "Software\\Citrix\\Install\\ICA Client", "InstallFolder"));
            settingsToSearch.Add(new IcaRegistrySetting(true, @"Software\Citrix\ICA Client", @"MsiInstallDir")); // (this value only exists on a normal install and not on a client side install that used xenapp
            settingsToSearch.Add(new IcaRegistrySetting(true, @"Software\Citrix\Install\PNAgent", @"InstallFolder"));
            settingsToSearch.Add(new IcaRegistrySetting(true, @"Software\Citrix\ICA Client", @"InstallBmpCachePath")); // this value should exist on all installs (normal and CitrixXenApp)

            // current user settings
            settingsToSearch.Add(new IcaRegistrySetting(false, @"Software\Citrix\ICA Client", @"MsiInstallDir")); // (this value only exists on a normal install and not on a client side install that used xenapp
            settingsToSearch.Add(new IcaRegistrySetting(false, @"Software\Citrix\Install\PNAgent", @"InstallFolder"));
            settingsToSearch.Add(new IcaRegistrySetting(false, @"Software\Citrix\ICA Client", @"InstallBmpCachePath")); // this value should exist on all installs (normal and CitrixXenApp)

            // Each setting is looked up first in the 32-bit non-virtualized view; the standard
            // Registry view is used only when that subkey does not exist there.
            var lmKey = NonVirtualizedRegistry.LocalMachine32;        // Use the 32-bit registry
            var cuKey = NonVirtualizedRegistry.CurrentUser32;         // Use the 32-bit registry
            var win64lmKey = Microsoft.Win32.Registry.LocalMachine;  // Use the virtualized registry
            var win64cuKey = Microsoft.Win32.Registry.CurrentUser;   // Use the virtualized registry

            // Grows with every setting tried, so a complete failure lists all seven, starting
            // "Searched the following: HKLM\Software\Citrix\Install\ICA Client\InstallFolder,
            // ...".
            string couldNotFindMessage = null;
            string retval = null;

            Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": Searching for location of ICA Client in registry");
            foreach (IcaRegistrySetting setting in settingsToSearch)
            {
                NonVirtualizedRegistryKey hive;
                Microsoft.Win32.RegistryKey winKey;

                if (setting.InHKLM)
                {
                    hive = lmKey;
                    winKey = win64lmKey;
                }
                else
                {
                    hive = cuKey;
                    winKey = win64cuKey;
                }

                if (couldNotFindMessage == null)
                {
                    couldNotFindMessage = "Unable to determine location of ICA Client using the Registry.  Searched the following: " + setting;
                }
                else
                {
                    couldNotFindMessage += ", " + setting;
                }

                Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"   Trying {setting} (non-virtualized)...");

                // First check the non-virtualized area 
                var key = hive.OpenSubKey(setting.SubKey);

                // If the subkey exists but its value is missing or empty, the virtualized view is
                // skipped for this setting and the loop moves on to the next one.
                if (key != null)
                {
                    var val = (string)key.GetValue(setting.Name);
                    // if it's not null or empty, use it
                    if (!String.IsNullOrEmpty(val))
                    {
                        // A value that ends in a cache folder is cut back to its parent, matched
                        // without regard to case: for C:\Client\Cache\ LastIndexOf returns 10 and
                        // the result is C:\Client\.
                        if (val.EndsWith("cache\\", StringComparison.InvariantCultureIgnoreCase) || val.EndsWith("cache", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var lastindex = val.LastIndexOf("cache", StringComparison.InvariantCultureIgnoreCase);
                            if (lastindex < 0)
                            {
                                throw new BaseApplicationException("Unable to find 'cache' in string " + val);
                            }
                            val = val.Substring(0, lastindex);
                        }
                        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"   Success");
                        retval = val;
                        break;
                    }
                }
                else
                {
                    // Check the virtualized registry area
                    Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"   Trying {setting} (virtualized)...");

                    // Reached only when the non-virtualized subkey is absent; the value handling
                    // below is the same as in the branch above.
                    Microsoft.Win32.RegistryKey virtualizedKey = winKey.OpenSubKey(setting.SubKey);

                    if (virtualizedKey != null)
                    {
                        var val = (string)virtualizedKey.GetValue(setting.Name);
                        // if it's not null or empty, break
                        if (!String.IsNullOrEmpty(val))
                        {
                            if (val.EndsWith("cache\\", StringComparison.InvariantCultureIgnoreCase) || val.EndsWith("cache", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var lastindex = val.LastIndexOf("cache", StringComparison.InvariantCultureIgnoreCase);
                                if (lastindex < 0)
                                {
                                    throw new BaseApplicationException("Unable to find 'cache' in string " + val);
                                }
                                val = val.Substring(0, lastindex);
                            }
                            Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"   Success");
                            retval = val;
                            break;
                        }
                    }
                }

                // The break skips this trace when a value is found, so it marks each setting that
                // produced nothing.
                Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"   Not found");
            }

            if (retval == null)
            {
                throw new BaseApplicationException(couldNotFindMessage);
            }

            return retval;
        }

        /// <summary>
        /// Builds the argument string passed to CreateIcaFile: "-v " and
        /// Application.ProductVersion, then either -d with the quoted project or --noPackage, then
        /// --args and the base arguments. Example: ProjectToLoad "\"Demo\"" yields -v, the version,
        /// -d "Demo" --args and the base text.
        /// </summary>
        public override string GetRuntimeArguments(CitrixContextData contextData)
        {
            string runtimeArguments = string.Empty;

            runtimeArguments += "-v " + Application.ProductVersion + " ";

            //Add the project to load argument
            if (!string.IsNullOrWhiteSpace(mContextData.ProjectToLoad))
            {
                // The outer quotes are stripped and written back into mContextData, so the field
                // stays unquoted for later readers and the quotes added below are not doubled.
                mContextData.ProjectToLoad = mContextData.ProjectToLoad.Trim('"');
                runtimeArguments += "-d \"" + mContextData.ProjectToLoad + "\" ";
            }
			//otherwise add the --noPackage argument
            else{
			runtimeArguments += "--noPackage ";
			}

            runtimeArguments += "--args ";

            // The base part is built from the contextData parameter and always follows --args.
            runtimeArguments += base.GetRuntimeArguments(contextData);

            return runtimeArguments;
        }
        #endregion
        /// <summary>
        /// On Load Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoad(object sender, System.EventArgs e)
        {
            CenterToScreen();
        }
    }
}
