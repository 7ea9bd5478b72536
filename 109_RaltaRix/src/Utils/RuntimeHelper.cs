/*
 * Sorts assemblies into groups (core, design, project, framework or RaltaRix-owned), reads version
 * and attribute text from assemblies and files, and works out from the command line whether the
 * process was started by the runtime or the studio. Every member is static, and some state is
 * filled in lazily and then reused: two pairs of flag fields hold the results of the launch
 * checks, a hashtable and a list remember framework results, and this library's own public key
 * token is read once on first use. Overloads taking an Assembly pass their work down to the
 * AssemblyName overloads, which pass it to string overloads where the matching rules live.
 * StartedByRuntime falls back to StartedByStudio.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using RaltaRix.Design;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Static helpers with no instances; the static constructor fills the known framework token set
    /// before any member runs.
    /// </summary>
    public static class RuntimeHelper
    {
        #region Utils enums

        /// <summary>
        /// Selects how AssemblyNamesEqual matches two names; the member spelling FulName is the one
        /// callers must use.
        /// </summary>
        public enum AssemblyNameComparison
        {
            FulName,
            Name,
            Any
        }

        /// <summary>
        /// Result of CompareFileVersions; Error is only the starting value and is replaced on every
        /// path.
        /// </summary>
        enum FileComparison
        {
            Same,
            Newer,
            Older,
            Error
        }
        #endregion

        #region Core assembly names
        /// <summary>
        /// The core mscorlib .NET assembly name
        /// </summary>
        public const string MSCORLIB_ASSEMBLY = "mscorlib";
        /// <summary>
        /// The core .NET Framework System assembly name
        /// </summary>
        public const string SYSTEM_ASSEMBLY = "System";
        /// <summary>
        /// The core RaltaRix assembly name
        /// </summary>
        public const string RALTARIX_CORE_ASSEMBLY = "RaltaRix";
        /// <summary>
        /// Appended to the base RaltaRix core assembly name to determine if a given assembly is an RaltaRix core 
        /// design assembly
        /// </summary>
        const string DESIGN_ASSEMBLY_SUFFIX = ".Design";

        #endregion

        #region Class variables

        /// <summary>
        /// The RaltaRix prefix on all RaltaRix assemblies
        /// </summary>
        const string RALTARIX_ASSEMBLY = "RaltaRix.";
        /// <summary>
        /// The Torrovio prefix on Torrovio assemblies
        /// </summary>
        const string TORROVIO_ASSEMBLY = "Torrovio.";

        /// <summary>
        /// The size of the .NET Framework public key tokens
        /// </summary>
        const int PUBLIC_KEY_TOKEN_LEN = 16;
        /// <summary>
        /// Marker searched for inside a full assembly name string; the token text begins right
        /// after its 15 characters.
        /// </summary>
        const string PUBLIC_KEY_TOKEN = "PublicKeyToken=";

        /// <summary>
        /// Names matching this are treated as framework without any token check or caching.
        /// </summary>
        const string NETSTANDARD_ASSEMBLY_NAME = "netstandard";

        /// <summary>
        /// Hex token strings stored as keys in mKnownPublicKeys; IsFrameworkAssembly compares
        /// extracted tokens against them exactly, including case.
        /// </summary>
        const string ECMA_PUBLIC_KEY_TOKEN = "b77a5c561934e089";
        const string MS_PUBLIC_KEY_TOKEN = "b03f5f7f11d50a3a";
        const string CCF_PUBLIC_KEY_TOKEN = "4f00c1aa5320a4d9";
        const string MS_MP_PUBLIC_KEY_TOKEN = "31bf3856ad364e35";


        /// <summary>
        /// Result of StartedByRuntime, valid only once mStartedByRuntimeCheck has been cleared.
        /// </summary>
        private static bool mStartedByRuntime = false;
        /// <summary>
        /// True means StartedByRuntime has not yet computed its answer; it is cleared on the first
        /// call so later calls return the stored result.
        /// </summary>
        private static bool mStartedByRuntimeCheck = true;
        /// <summary>
        /// Used as a set: only the keys matter and every value is null, so lookups must use
        /// ContainsKey rather than testing the indexer result.
        /// </summary>
        private static Hashtable mKnownPublicKeys = new Hashtable(4);
        /// <summary>
        /// Maps the full assembly name string exactly as passed to a boxed bool, caching both true
        /// and false results of the token check.
        /// </summary>
        private static Hashtable mFrameworkStatusFromAssemblyName = new Hashtable(40);
        /// <summary>
        /// Holds only Assembly objects already found to be framework; negative results are not kept
        /// here.
        /// </summary>
        private static List<Assembly> mFrameworkAssemblies = new List<Assembly>(40);

        /// <summary>
        /// Public key token of the assembly containing this class, read on the first
        /// IsRaltaRixAssembly(string) call that reaches the token check.
        /// </summary>
        private static byte[] mProductToken = null;

        #endregion

        #region Studio support
        /// <summary>
        /// Substrings matched case-insensitively against the first command-line argument in
        /// StartedByStudio.
        /// </summary>
        static List<string> STUDIO_PROCESS_NAMES = new List<string>(new string[] { "devenv", "RaltaRix.Studio.Shell" });
        /// <summary>
        /// Command-line switch, written with a leading slash, that marks a launch from the studio.
        /// </summary>
        const string STARTED_BY_STUDIO_TAG = "startedByStudio";

        /// <summary>
        /// Result and pending flag for StartedByStudio, used the same way as the runtime pair
        /// above.
        /// </summary>
        private static bool mStartedByStudio = false;
        private static bool mStartedByStudioCheck = true;

        #endregion

        #region Constructors
        /// <summary>
        /// Initialize the cache of known framework public key tokens
        /// </summary>
        static RuntimeHelper()
        {
            // cache the known framework public key tokens
            mKnownPublicKeys.Add(MS_PUBLIC_KEY_TOKEN, null);
            mKnownPublicKeys.Add(CCF_PUBLIC_KEY_TOKEN, null);
            mKnownPublicKeys.Add(ECMA_PUBLIC_KEY_TOKEN, null);
            mKnownPublicKeys.Add(MS_MP_PUBLIC_KEY_TOKEN, null);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Determine if the passed in assembly is an RaltaRix framework core assembly.
        /// </summary>
        /// <param name="assemblyName">AssemblyName instance to check for</param>
        /// <returns>True if the assembly is an RaltaRix framework core assembly, else false</returns>
        public static bool IsCoreAssembly(AssemblyName assemblyName)
        {
            // Only the simple name is compared, case-insensitively; version, culture and key token
            // are ignored.
            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            if (String.Compare(assemblyName.Name, MSCORLIB_ASSEMBLY, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(assemblyName.Name, SYSTEM_ASSEMBLY, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(assemblyName.Name, RALTARIX_CORE_ASSEMBLY, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if the passed in file name is an RaltaRix Public Assembly.
        /// </summary>
        /// <param name="fileName">File name of the assembly to check for</param>
        /// <returns>True if the assembly is an RaltaRix Public Assembly, else false.</returns>
        public static bool IsRaltaRixPublicAssembly(string fileName)
        {
            // Null or empty names return false without touching the file system.
            if (!String.IsNullOrEmpty(fileName))
            {
                string directory = Path.GetDirectoryName(fileName);
                // Only the file's immediate directory is compared, ignoring case, so a file in a
                // subfolder of the public assemblies path returns false.
                if (String.Compare(directory, EnvironmentProperties.PublicAssembliesPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Check to see if the passed in assembly name is an RaltaRix design or project-build related design asssembly...like RaltaRix.WinForms.Design.dll
        /// </summary>
        /// <param name="assemblyName">AssemblyName instance to check for</param>
        /// <returns>True if the assembly is a design assembly, else false</returns>
        /// <remarks>The developer is responsible for passing in only assemblies that are related to this frameowrk.</remarks>
        public static bool IsDesignAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            // Case-insensitive suffix test, so RaltaRix.WinForms.Design matches and
            // RaltaRix.Design.Tools does not.
            if (assemblyName.Name.EndsWith(DESIGN_ASSEMBLY_SUFFIX, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if the given assembly is a project assembly.
        /// </summary>
        /// <param name="assembly">The assembly to check for</param>
        /// <returns>True if the passed in assembly is marked with ProjectAssemblyAttribute, else false</returns>
        /// <remarks>The developer is responsible for passing in only assemblies that are related to this frameowrk.</remarks>
        public static bool IsProjectAssembly(Assembly assembly)
        {
            if (assembly == null) { throw new ArgumentNullException("assembly"); }

            // Inherited attributes are excluded; any ProjectAssemblyAttribute on the assembly
            // makes it a project assembly.
            object[] attributes = assembly.GetCustomAttributes(typeof(ProjectAssemblyAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieves the assembly file version from the given assembly
        /// </summary>
        /// <param name="assembly">Assembly to get the file version for</param>
        /// <returns>Version object for the assembly file version if avilable otherwise
        /// the assembly name version.</returns>
        /// <remarks>The developer is responsible for passing in only assemblies that are related to this frameowrk.</remarks>
        public static Version GetAssemblyFileVersion(Assembly assembly)
        {
            if (assembly == null) { throw new ArgumentNullException("assembly"); }

            // Only the first attribute found is used.
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (attributes.Length != 0 && attributes[0] is AssemblyFileVersionAttribute)
            {
                // The Version constructor throws if the attribute text is not a parsable version
                // string, so a malformed file version surfaces as an exception here.
                return new Version(((AssemblyFileVersionAttribute)attributes[0]).Version);
            }

            // Without a file version attribute, the version from the assembly identity is returned
            // instead.
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Gets the assembly company name.
        /// </summary>
        /// <param name="assembly">Assembly to retrieve company name for</param>
        /// <returns>Assembly company name; String.Empty if unavailable.</returns>
        public static string GetAssemblyCompany(Assembly assembly)
        {
            if (assembly == null) { throw new ArgumentNullException("assembly"); }

            // Returns the first company attribute's text; an assembly without one yields an empty
            // string, never null.
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length != 0 && attributes[0] is AssemblyCompanyAttribute)
            {
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }

            return String.Empty;
        }

        /// <summary>
        /// Retrieves a specified attribute value for a given assembly
        /// </summary>
        /// <param name="assembly">Assembly instance to retrieve an attribute value from</param>
        /// <param name="attributeType">Attribute type to retrieve the value for</param>
        /// <returns>Attribute value</returns>
        public static string GetAssemblyAttributeValue(Assembly assembly, Type attributeType)
        {
            // Both arguments are required; the method handles only four attribute types.
            if (assembly == null) { throw new ArgumentNullException("assembly"); }
            if (attributeType == null) { throw new ArgumentNullException("attributeType"); }

            object[] attributes = assembly.GetCustomAttributes(attributeType, false);
            // The exact-type test rejects subclasses of the requested attribute type.
            if (attributes.Length != 0 && attributes[0] is Attribute && attributes[0].GetType() == attributeType)
            {
                if (attributes[0] is AssemblyCompanyAttribute)
                {
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                else if (attributes[0] is AssemblyProductAttribute)
                {
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
                else if (attributes[0] is AssemblyCopyrightAttribute)
                {
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                else if (attributes[0] is AssemblyTrademarkAttribute)
                {
                    return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Given an AssemblyName instance, strip to the .dll (assembly) name
        /// </summary>
        /// <param name="assemblyName">AssemblyName instance to get short assembly name from</param>
        /// <returns>The short assembly name</returns>
        public static string GetShortAssemblyName(AssemblyName assemblyName)
        {
            // Throws if the name is null; a null Name property would fail at IndexOf below.
            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            string shortName = assemblyName.Name;
            // Cuts off anything after the first comma, so a Name of "Foo, Version=1.0" becomes
            // "Foo"; a name without a comma is returned unchanged.
            int comma = shortName.IndexOf(',');

            if (comma != -1)
            {
                shortName = shortName.Substring(0, comma);
            }

            return shortName;
        }

        /// <summary>
        /// Compare two AssemblyNames
        /// </summary>
        /// <param name="assemblyName1">First AssemblyName to compare</param>
        /// <param name="assemblyName2">Second AssemblyName to compare</param>
        /// <param name="comparison">Comparison level: Full for Full.Name compare; Name to only compare assembly name (.dll) part, Any to do both</param>
        /// <returns>True if equal, else false</returns>
        public static bool AssemblyNamesEqual(AssemblyName assemblyName1, AssemblyName assemblyName2, AssemblyNameComparison comparison)
        {
            // Both names are required; an undefined comparison value throws ArgumentException.
            if (assemblyName1 == null) { throw new ArgumentNullException("assemblyName1"); }
            if (assemblyName2 == null) { throw new ArgumentNullException("assemblyName2"); }

            string name1, name2;

            // All string comparisons here pass ignoreCase false, so they are case-sensitive.
            switch (comparison)
            {
                // Compares full names, so version, culture or key token differences make the names
                // unequal.
                case AssemblyNameComparison.FulName:
                    return (String.Compare(assemblyName1.FullName, assemblyName2.FullName, false) == 0);

                // Compares only the short names, so differing versions of the same assembly are
                // equal.
                case AssemblyNameComparison.Name:
                    name1 = RuntimeHelper.GetShortAssemblyName(assemblyName1);
                    name2 = RuntimeHelper.GetShortAssemblyName(assemblyName2);
                    return (String.Compare(name1, name2, false) == 0);

                // Tries the full names first and falls back to the short names.
                case AssemblyNameComparison.Any:
                    if (String.Compare(assemblyName1.FullName, assemblyName2.FullName, false) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        name1 = RuntimeHelper.GetShortAssemblyName(assemblyName1);
                        name2 = RuntimeHelper.GetShortAssemblyName(assemblyName2);
                        return (String.Compare(name1, name2, false) == 0);
                    }

                default:
                    throw new ArgumentException("comparison");
            }

        }

        /// <summary>
        /// Returns true if the current application was started by the Studio
        /// </summary>
        /// <returns>True if started by Studio; otherwise false</returns>
        public static bool StartedByStudio()
        {
            // Returns the stored answer once the first call has run.
            if (!mStartedByStudioCheck) return mStartedByStudio;

            // The pending flag is cleared before any early return, so even a false result from a
            // short command line is kept for later calls.
            mStartedByStudio = false;
            mStartedByStudioCheck = false;
            String[] args = Environment.GetCommandLineArgs();
            // A process started with no arguments beyond its own path is never reported as started
            // by the studio.
            if (args == null || args.Length < 2) return mStartedByStudio;

            string appName = args[0];

            // If the executable path itself contains a studio process name, the method returns the
            // false result and does not scan the switches.
            foreach (string studioProcessName in STUDIO_PROCESS_NAMES)
            {
                if (appName.IndexOf(studioProcessName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return mStartedByStudio;
                }
            }

            //skip the first arg *somewhat* standard
            for (int index = 1; index < args.Length; index++)
            {
                string arg = args[index];
                // Only slash-prefixed arguments are checked, and a lone "/" is skipped; for
                // example "/startedByStudio" gives true, while "-startedByStudio" does not.
                if (arg.StartsWith("/") && arg.Length != 1)
                {
                    arg = arg.Substring(1);

                    if (String.Equals(arg, STARTED_BY_STUDIO_TAG, StringComparison.OrdinalIgnoreCase))
                    {
                        mStartedByStudio = true;
                        return mStartedByStudio;
                    }
                }
            }

            return mStartedByStudio;
        }


        /// <summary>
        /// Given an RaltaRix runtime/framework assembly, return the location it was loaded from
        /// </summary>
        /// <param name="assembly">Assembly to get the loaded file path for</param>
        /// <returns>Full file path for the passed in assembly, including .dll</returns>
        /// <remarks>The developer is responsible for passing in only assemblies that are related to this frameowrk.</remarks>
        public static string GetAssemblyLocation(Assembly assembly)
        {
        	// Unlike most members here, a null assembly gives null instead of an exception.
        	if (assembly == null) 
        	{ 
        		return null; 
        	}
            try
            {
                // Assembly.Location throws NotSupportedException for dynamic assemblies; that case
                // becomes an empty string.
                return assembly.Location;
            }
            catch (NotSupportedException)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns true if the current process was started by the RaltaRix Runtime
        /// </summary>
        /// <returns>True if started by RaltaRix RaltaRix.Runtime.Loader; otherwise false</returns>
        public static bool StartedByRuntime()
        {
            // Uses the same run-once caching as StartedByStudio.
            if (!mStartedByRuntimeCheck) return mStartedByRuntime;
            mStartedByRuntime = false;
            mStartedByRuntimeCheck = false;
            String[] args = Environment.GetCommandLineArgs();
            // Needs at least one argument besides the executable path, otherwise false is stored.
            if (args == null || args.Length < 2) return mStartedByRuntime;

            // The executable path is checked first; a match sets the answer without consulting the
            // studio check.
            if (EnvironmentProperties.IsRuntimeExecutable(args[0]))
            {
                mStartedByRuntime = true;
                return mStartedByRuntime;
            }

            //otherwise, if we're loaded in Studio we must be started by the Runtime; THIS IS VERY IMPORTANT for a point item
            //written during design-time, that is going to turn around and launch an application FROM Studio; that item
            //should NOT run IF it is being designed in the Studio.
            mStartedByRuntime = StartedByStudio();
            // The stored value is whatever StartedByStudio returned, so both checks are cached
            // after this call.
            return mStartedByRuntime;
        }
        #endregion

        #region GetDynamicAssembly

        /// <summary>
        /// Given a file path, load the assembly in the AppDomain using Assembly.LoadFrom()
        /// if the file exists
        /// </summary>
        /// <param name="fileName">Full path to the file to try and load</param>
        /// <returns>Dynamic Assembly</returns>
        public static Assembly GetDynamicAssembly(string fileName)
        {
            // Null or empty paths throw; a path to a missing file returns null rather than
            // throwing.
            if (String.IsNullOrEmpty(fileName)) { throw new ArgumentNullException("fileName"); }

            if (File.Exists(fileName))
            {
                // LoadFrom loads the file into the current AppDomain, and the assembly stays
                // loaded for the life of the domain.
                Assembly assembly = Assembly.LoadFrom(fileName);
                return assembly;
            }
            return null;
        }
        #endregion

        #region GetRunningVersion
        /// <summary>
        /// Get the running RaltaRix runtime version.
        /// </summary>
        /// <returns>File version of the running executable</returns>
        public static string GetRunningVersion()
        {

            // Reads the version resource of the host executable, not of this library, so the
            // result follows whichever program loaded this code.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
           
            return fileVersionInfo.FileVersion;
        }
        #endregion

        #region GetLatestRaltaRixVersion
        /// <summary>
        /// Get the version of RaltaRix from the specified directory.
        /// </summary>
        /// <param name="rootDirectory">Directory holding RaltaRix.dll</param>
        /// <returns>File version of RaltaRix.dll; String.Empty if unavailable</returns>
        public static string GetLatestRaltaRixVersion(string rootDirectory)
        {
            // A null rootDirectory makes Path.Combine throw; a directory without RaltaRix.dll
            // gives an empty string.
            string deploymentFile = Path.Combine(rootDirectory,"RaltaRix.dll");
            if (!File.Exists(deploymentFile))
            {
                return String.Empty;
            }

            // The file version is returned as raw text from the version resource.
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(deploymentFile);
            if (ver == null) 
            {
                return String.Empty;
            }

            return ver.FileVersion;
        }
        #endregion

        #region CompareFiles

        /// <summary>
        /// Compares the file versions from the FileVersionInfo objects part by part:
        /// major, minor, build and private.
        /// </summary>
        /// <param name="file1Version"></param>
        /// <param name="file2Version"></param>
        /// <returns></returns>
        private static FileComparison CompareFileVersions(FileVersionInfo file1Version, FileVersionInfo file2Version)
        {
            FileComparison fileComparison = FileComparison.Error;
            if (file1Version.FileMajorPart > file2Version.FileMajorPart)
            {
                fileComparison = FileComparison.Newer;
            }
            else if (file1Version.FileMajorPart < file2Version.FileMajorPart)
            {
                fileComparison = FileComparison.Older;
            }
            else if (file1Version.FileMinorPart > file2Version.FileMinorPart)
            {
                fileComparison = FileComparison.Newer;
            }
            else if (file1Version.FileMinorPart < file2Version.FileMinorPart)
            {
                fileComparison = FileComparison.Older;
            }
            else if (file1Version.FileBuildPart > file2Version.FileBuildPart)
            {
                fileComparison = FileComparison.Newer;
            }
            else if (file1Version.FileBuildPart < file2Version.FileBuildPart)
            {
                fileComparison = FileComparison.Older;
            }
            else if (file1Version.FilePrivatePart > file2Version.FilePrivatePart)
            {
                fileComparison = FileComparison.Newer;
            }
            else if (file1Version.FilePrivatePart < file2Version.FilePrivatePart)
            {
                fileComparison = FileComparison.Older;
            }
            else 
            {
                // All four parts are equal, so the files count as Same; because every branch
                // assigns a value, Error is never returned.
                fileComparison = FileComparison.Same;
            }

            return fileComparison;
        }
        #endregion
        /// <summary>
        /// Determines if the given assembly is an RaltaRix assembly
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static bool IsRaltaRixAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // The name check runs first; only a name match goes on to the file token check.
            bool isRaltaRix = IsRaltaRixAssembly(assembly.GetName());
            
            if (isRaltaRix)
            {
                // Dynamic assemblies give an empty location and in-memory ones have no file, so
                // the string overload returns false for them even when the name matched.
                string fileName = GetAssemblyLocation(assembly);
                isRaltaRix = IsRaltaRixAssembly(fileName);
            }
   
            return isRaltaRix;
        }

        /// <summary>
        /// Determines if the given assembly is an RaltaRix assembly
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public static bool IsRaltaRixAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            // A null Name would throw at the comparisons below.
            string name = assemblyName.Name;

            // Matches the core name exactly, or either dotted prefix, all ignoring case; for
            // example "RaltaRix.WinForms" and "raltarix" both match, but "RaltaRixTools" does not.
            if (name.Equals(RALTARIX_CORE_ASSEMBLY, StringComparison.OrdinalIgnoreCase) ||
                name.StartsWith(RALTARIX_ASSEMBLY, StringComparison.OrdinalIgnoreCase) ||
                name.StartsWith(TORROVIO_ASSEMBLY, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Decides by comparing the file's public key token with this library's own token, falling
        /// back to the name rules when either token is missing or the lengths differ.
        /// </summary>
        public static bool IsRaltaRixAssembly(string fileName)
        {
            // Null, empty or nonexistent paths return false before any metadata is read.
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }

            if (!File.Exists(fileName))
            {
                return false;
            }

            if (mProductToken == null)
            {
                // Read once and reused; an unsigned library gives an empty token, which sends
                // every call to the name fallback below.
                mProductToken = typeof(RuntimeHelper).Assembly.GetName().GetPublicKeyToken();
            }

            // Reads the assembly identity from the file without loading it into the domain; a file
            // that is not an assembly makes this call throw.
            AssemblyName assemblyName = AssemblyName.GetAssemblyName(fileName);
            byte[] publicKeyToken = assemblyName.GetPublicKeyToken();

            // When this library is signed, an unsigned file is rejected outright and never reaches
            // the name fallback.
            if (mProductToken != null && mProductToken.Length > 0)
            {
                if (publicKeyToken == null || publicKeyToken.Length == 0)
                {
                    return false;
                }
            }

            // Only reached with a signed file when this library is unsigned or the token lengths
            // differ; the name rules then decide.
            if (mProductToken == null || mProductToken.Length == 0 ||
                publicKeyToken == null || publicKeyToken.Length == 0 ||
                mProductToken.Length != publicKeyToken.Length)
            {
                return IsRaltaRixAssembly(assemblyName);
            }

            // Tokens of the same length must match byte for byte; one differing byte gives false.
            for (int i = 0; i < mProductToken.Length; i++)
            {
                if (mProductToken[i] != publicKeyToken[i])
                {
                    return false;
                }
            }

            return true;

        }
       
        /// <summary>
        /// Given an Assembly instance, determine if it is a .NET framework assembly
        /// </summary>
        /// <param name="assembly">Assembly to check</param>
        /// <returns>true if the assembly is a part of the framework, else false</returns>
        public static bool IsFrameworkAssembly(Assembly assembly)
        {
            // Positive results are remembered per Assembly object, so repeat calls for framework
            // assemblies skip the name parsing.
            if (assembly == null) { throw new ArgumentNullException("assembly"); }
            if (mFrameworkAssemblies.Contains(assembly))
            {
                return true;
            }

            bool framework;
            AssemblyName name = assembly.GetName();

            // mscorlib is accepted by its simple name, ignoring case, whatever its key token.
            if (String.Compare(name.Name, RuntimeHelper.MSCORLIB_ASSEMBLY, true) == 0)
            {
                framework = true;
            }
            else
            {
                // Other assemblies are judged by the public key token inside their full display
                // name.
                string assemblyName = name.FullName;
                framework = IsFrameworkAssembly(assemblyName);
            }
            if (framework)
            {
                mFrameworkAssemblies.Add(assembly);
            }
            return framework;
        }

        /// <summary>
        /// Given an AssemblyName instance, determine if it is a .NET framework assembly
        /// </summary>
        /// <param name="assemblyName">AssemblyName to check</param>
        /// <returns>true if the assembly is a part of the framework, else false</returns>
        public static bool IsFrameworkAssembly(AssemblyName assemblyName)
        {
            // Passes the full display name, including its key token, to the string overload.
            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            string fullName = assemblyName.FullName;
            return IsFrameworkAssembly(fullName);
        }

        /// <summary>
        /// Accepts a display name such as "Name, Version=..., Culture=..., PublicKeyToken=..." and
        /// decides by the token that follows the PublicKeyToken= marker.
        /// </summary>
        public static bool IsFrameworkAssembly(string assemblyName)
        {

            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            string assemblyNameOnly = assemblyName.Split(',')[0].Trim();
            if (String.Equals(assemblyNameOnly, NETSTANDARD_ASSEMBLY_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The cache is keyed by the exact string, so two spellings of the same name are cached
            // separately.
            object cachedFrameworkAssemblyStatus = mFrameworkStatusFromAssemblyName[assemblyName];
            if (cachedFrameworkAssemblyStatus != null)
            {
                // Cached values are boxed bools; null means the name has not been seen yet.
                return (bool)cachedFrameworkAssemblyStatus;
            }

            bool isFrameworkAssembly;
            // IndexOf with a string argument is case-sensitive, so a lowercase "publickeytoken="
            // is not found and the name counts as non-framework.
            int idx = assemblyName.IndexOf(PUBLIC_KEY_TOKEN);
            // Needs 16 characters after the marker; "PublicKeyToken=null" has only 4, so it gives
            // false without reading past the end.
            if (idx == -1 || (idx + PUBLIC_KEY_TOKEN.Length + PUBLIC_KEY_TOKEN_LEN) > assemblyName.Length)
            {
                isFrameworkAssembly = false;
            }
            else
            {
                // Takes exactly the 16 characters after the marker; any text after them is
                // ignored.
                string publicKeyToken = assemblyName.Substring(idx + PUBLIC_KEY_TOKEN.Length, PUBLIC_KEY_TOKEN_LEN);

                // Hashtable keys compare case-sensitively, so a token written in uppercase hex
                // does not match the stored lowercase keys.
                if (mKnownPublicKeys.ContainsKey(publicKeyToken))
                {
                    isFrameworkAssembly = true;
                }
                else
                {
                    isFrameworkAssembly = false;
                }
            }

            // Both true and false results are stored, so each distinct name string is parsed only
            // once.
            mFrameworkStatusFromAssemblyName[assemblyName] = isFrameworkAssembly;

            return isFrameworkAssembly;
        }
    }
}
