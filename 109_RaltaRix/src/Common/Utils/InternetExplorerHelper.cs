/*
 * Finds the Internet Explorer executable and reads its major version, either from the App Paths
 * registry entry or by building the usual install path from an environment variable with
 * fallbacks.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// Provides static utility methods for working with Internet Explorer.
    /// </summary>
    public static class InternetExplorerHelper
    {
        #region Constants
        /// <summary>
        /// Internete Explroer reg Path
        /// </summary>
        private const string IE_PATH = @"Software\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE";
        #endregion Constants
        #region Public Methods

        /// <summary>
        /// Gets the internet explorer path.
        /// </summary>
        /// <returns></returns>
        public static string GetInternetExplorerPath()
        {
            string path = string.Empty;
            // Reads the unnamed default value of the App Paths key in HKEY_LOCAL_MACHINE, which is
            // expected to exist; a value that is not a string comes back as null.
            using (RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(IE_PATH))
            {
                //(Default) 
                path = ieKey.GetValue(null) as string;
            }
            return path;
        }

        /// <summary>
        /// Gets the internet explorer version, as the major part of the executable's file version.
        /// </summary>
        /// <returns></returns>
        public static int GetInternetExplorerVersion()
        {
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(GetInternetExplorerPath());
            return version.FileMajorPart;
        }

        /// <summary>
        /// Gets the path from env. 
        /// For 32bit IE from Windows 8 build:  Variable:SystemDrive; Default:  Program Files (x86)
        /// Ref: http://msdn.microsoft.com/en-us/windows/ie/hh185741.aspx
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static string GetPathFromEnv(string variable, string defaultValue)
        {
            string path = string.Empty;

            // A null or empty variable name returns an empty string without reading the
            // environment.
            if (string.IsNullOrEmpty(variable) == false)
            {
                string value = Environment.GetEnvironmentVariable(variable);
                if (!string.IsNullOrEmpty(value))
                {
                    // When the variable is set, its value is taken as the folder that contains the
                    // Internet Explorer folder.
                    path = Path.Combine(value, @"Internet Explorer\iexplore.exe");
                }
                else
                {
                    //Fall back to the default value
                    value = Environment.GetEnvironmentVariable("SystemDrive");
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The backslash is appended because Path.Combine with a bare drive such as
                        // C: would give a drive-relative path; with SystemDrive C: and
                        // defaultValue Program Files (x86), the result is C:\Program Files
                        // (x86)\Internet Explorer\iexplore.exe.
                        path = Path.Combine(value + @"\", defaultValue + @"\Internet Explorer\iexplore.exe");
                    }
                    else
                    {
                        //Just guess if can not find the value
                        path = @"C:\" + defaultValue + @"\Internet Explorer\iexplore.exe";
                    }
                }
            }
            return path;
        }

        #endregion
    }
}
