using System;
using VeracodeAttributes;
using System.Windows.Forms;
using System.IO;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using RaltaRix.Configuration;

namespace RaltaRix
{
	/// <summary>
	/// Summary description for EnvironmentProperties.
	/// </summary>
	[VcAdded("Feb 16 2017", "10.1.0", "Converted this class of pther EnvorinmentProperties classes as part of NuGet Conversion task", "Torrovio - US")]
	public static class EnvironmentProperties
	{
		#region Private mebers

		private static string mUserPath;
		private static string mUserPathBase;
		private static string mDynamicAssemblyPath;
		private static string mPublicAssembliesPath;
		internal const string CONFIG_DIR_NAME = "Dalrera";
		private const string DYNAMIC_ASSEMBLIES_PATH = "DynamicAssemblies";
		private const string PUBLIC_ASSEMBLIES_PATH = "PublicAssemblies";

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets Users path
		/// </summary>
		[Obsolete("This property should not be used as it is deprecated.")]
		public static string UserPath
		{
			// Only the raw configuration path is cached; GetSecureFileName is applied again on
			// every read.
			get
			{
				if (mUserPath == null)
				{
					mUserPath = ConfigurationFileSettings.ConfigurationPath;
				}
				return SecurityUtils.GetSecureFileName(mUserPath, true);

			}
		}

		/// <summary>
		/// Gets UserPathBase
		/// </summary>
		[Obsolete("This property should not be used as it is deprecated.")]
		public static string UserPathBase
		{
			get
			{
				if (mUserPathBase == null)
				{
					mUserPathBase = ConfigurationFileSettings.ConfigurationPathBase;
				}
				return SecurityUtils.GetSecureFileName(mUserPathBase, true);
			}
		}

		/// <summary>
		/// Gets Dynamic Assemblies Path
		/// </summary>
		public static string DynamicAssemblyPath
		{
			get
			{
				if (mDynamicAssemblyPath == null)
				{
					// UserPath is already filtered, so this combined value is cached without a
					// second filter.
					mDynamicAssemblyPath = Path.Combine(UserPath, DYNAMIC_ASSEMBLIES_PATH);
				}
				return mDynamicAssemblyPath;
			}
		}

		/// <summary>
		/// Gets Public Assemblies Path
		/// </summary>
		[Obsolete("Use RaltaRix.PlatformServices.Paths.Assemblies instead.")]
		public static string PublicAssembliesPath
		{
			get
			{
				if (mPublicAssembliesPath == null)
				{
					// Prefers a PublicAssemblies folder beside the install when it is writable and
					// otherwise falls back to the per-user folder. The choice is made once for the
					// process.
					if (UserFileAccessRights.IsDirectoryWritable(ApplicationPath))
					{
						mPublicAssembliesPath = Path.Combine(ApplicationPath, PUBLIC_ASSEMBLIES_PATH);
						Diagnostic.TraceInfo(TraceCategory.USER_DATA, "Application path is writable: " + ApplicationPath);
					}
					else
					{
						mPublicAssembliesPath = Path.Combine(UserPath, PUBLIC_ASSEMBLIES_PATH);
						Diagnostic.TraceInfo(TraceCategory.USER_DATA, "Application path is not writable: " + ApplicationPath);
					}
					Diagnostic.TraceInfo(TraceCategory.USER_DATA, "PublicAssemblies path: " + mPublicAssembliesPath);
				}
				return mPublicAssembliesPath;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Static field initializers, including mEnvironmentSet = false, run before this body, so
		/// they never undo what SetEnvironment sets here.
		/// </summary>
		static EnvironmentProperties()
		{
			// ProgramFiles(x86) is only defined on 64-bit Windows, so a missing or empty value is
			// read as a 32-bit OS.
			try
			{
				// determine OS bit level
				mIs32bitOS = String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)"));

				// determine environment
				SetEnvironment();
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion

		#region Private mebers

		private static bool mDesignEnvironment = false;
		private static bool mStandAloneDesignEnvironment = false;
		private static bool mRuntimeEnvironment = false;
		private static bool mStandAloneBuildEnvironment = false;
		private static bool mWebEnvironment = false;
		private static bool mTestEnvironment = false;
		private static bool mEnvironmentSet = false;

		#endregion

		#region Public Static Properties

		/// <summary>
		/// Gets DesignEnvironment determined by this access
		/// </summary>
		public static bool DesignEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mDesignEnvironment;
			}
		}

		/// <summary>
		/// Gets StandAloneDesignEnvironment determined by this access
		/// </summary>
		public static bool StandAloneDesignEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mStandAloneDesignEnvironment;
			}
		}

		/// <summary>
		/// Gets RuntimeEnvironment determined by this access
		/// </summary>
		public static bool RuntimeEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mRuntimeEnvironment;
			}
		}

		/// <summary>
		/// Gets StandAloneBuildEnvironment determined by this access
		/// </summary>
		public static bool StandAloneBuildEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mStandAloneBuildEnvironment;
			}
		}

		/// <summary>
		/// Gets WebEnvironment determined by this access
		/// </summary>
		public static bool WebEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mWebEnvironment;
			}
		}

		/// <summary>
		/// Gets TestEnvironment determined by this access
		/// </summary>
		public static bool TestEnvironment
		{
			get
			{
				if (!mEnvironmentSet)
				{
					SetEnvironment();
				}
				return mTestEnvironment;
			}
		}

		#endregion

		#region ApplicationPath

		private static string mApplicationPath;

		/// <summary>
		/// Gets the path where the application shell is installed
		/// </summary>
		public static string ApplicationPath
		{
			get
			{
				if (mApplicationPath == null)
				{
					string applicationPath;
					// Order matters. A build host also sets RuntimeEnvironment, so it is excluded
					// here and takes the assembly-location branch. Runtime hosts read the path
					// from the environment variable and exit when it is unset.
					if (RuntimeEnvironment && !StandAloneBuildEnvironment)
					{
						applicationPath = GetRuntimeApplicationPath(true);
					}
					// check for web environment
					else if (WebEnvironment)
					{
						// A web host has no install folder of its own, so an empty string is
						// cached.
						applicationPath = string.Empty;
					}
					else
					{
						string runtimePath = GetRuntimeApplicationPath(false);
						// For example, runtimePath C:\R gives cachePath C:\R\Cache.
						string cachePath =
							!String.IsNullOrEmpty(runtimePath) ? Path.Combine(runtimePath, CACHE_PATH) : null;

						// get the application path from the assembly 'load' path
						string assemblyLoadPath = Path.GetDirectoryName(Application.ExecutablePath);

						// hack for Design & StandAloneBuild Environment
						// the above code does not work from nunit so use the assembly path for the 
						// Designer environment and Standalone Build Environment
						if (mDesignEnvironment || mStandAloneBuildEnvironment ||
							String.IsNullOrEmpty(assemblyLoadPath))
						{
							assemblyLoadPath = PathEx.GetDirectoryName(typeof (EnvironmentProperties).Assembly.Location);
						}

						// A process started from inside the runtime's Cache folder reports the
						// runtime install as its path. For example, load path C:\R\Cache\pkg maps
						// to C:\R.
						if (!String.IsNullOrEmpty(cachePath) &&
							assemblyLoadPath.StartsWith(cachePath, StringComparison.OrdinalIgnoreCase))
						{
							applicationPath = runtimePath;
						}
						else
						{
							applicationPath = assemblyLoadPath;
						}
					}

					// A null result leaves mApplicationPath unset, so the lookup runs again on the
					// next read.
					if (applicationPath != null)
					{
						// Strips a trailing separator so Path.Combine results stay uniform. For
						// example, C:\App\ becomes C:\App.
						if (applicationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						{
							applicationPath = Path.GetDirectoryName(applicationPath);
						}
                        mApplicationPath = applicationPath;
					}

					Diagnostic.TraceVerbose("Application path: " + mApplicationPath);
				}

				return SecurityUtils.GetSecureFileName(mApplicationPath, true);
			}
		}
		#endregion

		#region AllUsersPath

		private static string mAllUsersPath;

		[Obsolete("Use RaltaRix.PlatformServices.Paths.AllUsers instead.")]
		public static string AllUsersPath
		{
			get
			{
				if (mAllUsersPath == null)
				{
					// This is the common application data folder plus Dalrera, shared by all
					// users. Unlike the other paths, it is not passed through GetSecureFileName.
					mAllUsersPath = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CONFIG_COMMON_DIR_NAME);
				}

				return mAllUsersPath;
			}
		}

		#endregion

		#region ProjectPath

		private static string mProjectPath;

		[Obsolete("Do not set the Project Path using this method.  The current implementation is not doing what should be expected.")]
		public static string ProjectPath
		{
			get
			{
				// The value is filtered both when it is stored and when it is read.
				return SecurityUtils.GetSecureFileName(mProjectPath, true);
			}
			set
			{
				mProjectPath = SecurityUtils.GetSecureFileName(value, true);
			}
		}
		#endregion

		#region Express translators Path

		[Obsolete("Use RaltaRix.PlatformServices.Paths.UIConnectors instead.")]
		public static string ExpressTranslatorsPath
		{
			get
			{
				string xtpath = Path.Combine(ApplicationPath, EXPRESS_TRANSLATOR_FOLDER);

				return xtpath;
			}
		}

		#endregion

		#region ProductVersion

		private static Version mProductVersion;

		[VcAdded("Version number")]
		public static System.Version ProductVersion
		{
			get
			{
				if (mProductVersion == null)
				{
					mProductVersion = typeof(EnvironmentProperties).Assembly.GetName().Version;
					if (mProductVersion == null || mProductVersion.Major == 0)
					{
						// dummy up the version
						// Formatter for Fault requires non null Version
						mProductVersion = new Version(1, 0, 0, 0);
					}
				}
				return mProductVersion;
			}
		}

		#endregion

		#region off environment support

		[VcAdded("Off environment support.")]
		public static string RuntimeProductEnvVar
		{
			get
			{
				return RUNTIME_ENV_VAR;
			}
		}

		public static bool UserInteractive
		{
			// Web and test hosts report false even when the session itself is interactive.
			get { return (!WebEnvironment && !TestEnvironment && Environment.UserInteractive); }

		}

		#endregion off environment Support

		#region General

		private static readonly bool mIs32bitOS;
		internal const string CONFIG_COMMON_DIR_NAME = "Dalrera";
		private const string EXPRESS_TRANSLATOR_FOLDER = "UI Connectors";
		private const string ROBOT_STUDIO_FILE_NAME = "Torrovio.RobotStudio.exe"; 
		private const string DEPLOYMENT_UTILITY_FILE_NAME = "RaltaRix.DeployUtility.exe";
		private const string ISOLATED_SHELL_FILE_NAME = "RaltaRix.Studio.Shell.exe"; 
		private const string RUNTIME_EXECUTABLE_FILE_NAME = "Torrovio.RobotRuntime.exe";
		private const string TORROVIO_PACKAGE_DOWNLOADER_EXECUTABLE_FILE_NAME = "Torrovio.PackageDownloader.exe";
		private const string MSBUILD_EXECUTABLE_FILE_NAME = "MSBuild.exe"; 
		private const string AGILE_DESKTOP_FILE_NAME = "RaltaRix.AgileDesktop.exe";
		private const string WEB_FILE_NAME = "web.config";
		private const string TEST_HOST = "testhost";
		private const string CACHE_PATH = "Cache";

		private const string RUNTIME_ENV_VAR = "TORROVIO_PRODUCT_RUNTIME3";

		private const string PRODUCT_NAME_STUDIO = "Studio";
		private const string PRODUCT_NAME_RUNTIME = "Runtime";

		#endregion

		#region SetEnvironment

		private static void SetEnvironment()
		{
			// Once mEnvironmentSet is true, the flags are never recomputed.
			if (mEnvironmentSet)
			{
				return;
			}

			// set all to false to build up from scratch
			mDesignEnvironment = false;
			mStandAloneDesignEnvironment = false;
			mRuntimeEnvironment = false;
			mStandAloneBuildEnvironment = false;
			mWebEnvironment = false;
			mTestEnvironment = false;

			// get the application configuration filename - Call to secure method not neccessary since we are only using the file name
			// and not the fully qualified name.
			string configFileName = Path.GetFileName(System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

			// The friendly name plus .exe is compared case-insensitively with the known executable
			// names. For example, Torrovio.RobotRuntime gives Torrovio.RobotRuntime.exe.
			string assemblyFilename = $"{System.AppDomain.CurrentDomain.FriendlyName}.exe";
			if (string.IsNullOrEmpty(assemblyFilename))
			{
				mEnvironmentSet = true;
				return;
			}

			// The deployment utility sets both the design and the stand-alone design flags.
			if (String.Compare(assemblyFilename, ROBOT_STUDIO_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0
				||
				String.Compare(assemblyFilename, DEPLOYMENT_UTILITY_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
			{
				mDesignEnvironment = true;
			}


			// check for Stand-alone design environment
			if (String.Compare(assemblyFilename, ISOLATED_SHELL_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(assemblyFilename, DEPLOYMENT_UTILITY_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
			{
				// stand-alone design is true but we must also set the DesignEnvironment to be true
				// as well
				mDesignEnvironment = true;
				mStandAloneDesignEnvironment = true;
			}
			// Runtime and build checks are skipped for design hosts, so the design and runtime
			// flags are never both true.
			if (!mDesignEnvironment && !mStandAloneDesignEnvironment)
			{
				// check for runtime environment
				if (String.Compare(assemblyFilename, RUNTIME_EXECUTABLE_FILE_NAME, StringComparison.OrdinalIgnoreCase) ==
				    0
				    ||
				    String.Compare(assemblyFilename, AGILE_DESKTOP_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0
				    ||
				    String.Compare(assemblyFilename, TORROVIO_PACKAGE_DOWNLOADER_EXECUTABLE_FILE_NAME,
				        StringComparison.OrdinalIgnoreCase) == 0)
				{
					mRuntimeEnvironment = true;
				}
				// check for Stand-alone build environment
				if (String.Compare(assemblyFilename, MSBUILD_EXECUTABLE_FILE_NAME, StringComparison.OrdinalIgnoreCase) ==
				    0)
				{
					// stand-alone build is true but we must also set the RuntimeEnvironment to be true
					// as well
					mRuntimeEnvironment = true;
					// MSBuild sets both the runtime and the stand-alone build flags.
					// ApplicationPath relies on this pairing.
					mStandAloneBuildEnvironment = true;
				}
			}
			// check for Web environment
			if (String.Compare(configFileName, WEB_FILE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
			{
				mWebEnvironment = true;
			}

            // check for the test environment
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // A prefix match also covers test host variants such as testhost.x86.
            mTestEnvironment = processName.StartsWith(TEST_HOST, StringComparison.OrdinalIgnoreCase);

            mEnvironmentSet = true;
		}
		#endregion

		#region System Info

		/// <summary>
		/// Is the OS running a 32-bit or 64-bit processor architecture
		/// </summary>
		public static bool Is32bitOS
		{
			get
			{
				return mIs32bitOS;
			}
		}
		#endregion

		#region Runtime Application Path

		private static string GetRuntimeApplicationPath(bool exitOnError)
		{
			// Reads the process-level variable first, then the machine-level one. A failure while
			// reading the machine store is treated as unset.
			string runtimePath = Environment.GetEnvironmentVariable(RuntimeProductEnvVar);
			if (string.IsNullOrEmpty(runtimePath))
			{
				try
				{
					runtimePath = Environment.GetEnvironmentVariable(RuntimeProductEnvVar, EnvironmentVariableTarget.Machine);
				}
				catch
				{
					runtimePath = null;
				}
			}
			// With exitOnError, the process ends with exit code -1 after the message box, and this
			// method never returns.
			if (exitOnError && String.IsNullOrEmpty(runtimePath))
			{
				MessageBox.Show("Environment variable '" + RuntimeProductEnvVar +
												"' is not defined!\r\n\r\nExiting application...",
											 System.AppDomain.CurrentDomain.FriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Make sure the user doesn't get backed up by any trailing dialogue messages.
				Environment.Exit(-1);
			}
        
			return SecurityUtils.GetSecureFileName(runtimePath, true);
		}

		#endregion

		#region ProductName

		public static string ProductName
		{
			get
			{
				// Every design host reports Studio. Everything else, including web and test hosts,
				// reports Runtime.
				if (DesignEnvironment)
				{
					return PRODUCT_NAME_STUDIO;
				}

				return PRODUCT_NAME_RUNTIME;
			}
		}

		#endregion

		#region ExecutableCheck

		[VcAdded("added this static method for NuGet project conversion - Dana - Nov 08, 2016", "10.1.0", "10.1.0 Phase 2", 
			"Check whether the process that is currently executing is Studio executable.", "US")]
		public static bool IsStudioExecutable(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// Only the file name is compared, so any folder is accepted.
			fileName = Path.GetFileName(fileName); //it could be a fully qualified path
			if (fileName.Equals(ISOLATED_SHELL_FILE_NAME, StringComparison.OrdinalIgnoreCase) ||
				fileName.Equals(ROBOT_STUDIO_FILE_NAME, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return false;
		}

		public static bool IsRuntimeExecutable(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}
			// A path that includes a folder must sit in ApplicationPath (case-insensitive). A bare
			// file name skips this check.
			string processPath = Path.GetDirectoryName(fileName);
			if (!string.IsNullOrEmpty(processPath))
			{
				if (!processPath.Equals(ApplicationPath, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}


			fileName = Path.GetFileName(fileName);
			if (fileName.Equals(RUNTIME_EXECUTABLE_FILE_NAME, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return false;
		}

		#endregion
	}
}
