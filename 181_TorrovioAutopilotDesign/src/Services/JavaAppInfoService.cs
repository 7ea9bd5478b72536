/*
 * Detects whether a Windows batch script starts Java and finds the Java executable on disk.
 * IsJavaBatchFile reads the script through the file service and scans it with a regex for a java
 * or javaw token. It discards remark, echo and existence-test lines and reports the executable
 * name with .exe added. TryResolveJavaPath takes that name and looks for it first under
 * JAVA_HOME\bin and then in each PATH directory. All file and environment access goes through the
 * injected services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IJavaAppInfoService))]
    public class JavaAppInfoService : IJavaAppInfoService
    {
        private readonly IFileService mFileService;
        private readonly IEnvironmentVariableService mEnvironment;
        private readonly ILogger mLogger;

        public JavaAppInfoService(
            IFileService fileService,
            IEnvironmentVariableService environmentVariableService,
            ILogger logger)
        {
            this.mFileService = fileService;
            this.mEnvironment = environmentVariableService;
            this.mLogger = logger;
        }

        /// <summary>
        /// A blank or nonexistent path throws before any other check, so a missing file never just
        /// returns false. javaExe stays null on every false result.
        /// </summary>
        public bool IsJavaBatchFile(string appPath, out string javaExe)
        {
            if (string.IsNullOrWhiteSpace(appPath) || !mFileService.FileExists(appPath))
            {
                throw new ArgumentException("The specified batch file path is invalid.", nameof(appPath));
            }

            javaExe = null;

            if (!Regex.Match(appPath, @".(bat|cmd)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
            {
                return false;
            }

            // Group 1 captures java, javaw, java.exe or javaw.exe as a whole word. The \s after
            // the group requires whitespace after the token, so a token at the very end of the
            // file with no following space or newline is not found.
            string javaexeRegex = @"(\bjava[w]?(\.exe)?\b)\s";
            // Because . does not cross newlines, each match starts on a single line and ends at a
            // java token on that line. For the line '  javaw -jar app.jar' the match value is '
            // javaw ' and group 1 is 'javaw'.
            string pattern = @".*" + javaexeRegex;
            List<Match> matches = SearchFileContents(appPath, pattern);

            if (matches.Count == 0)
            {
                return false;
            }

            // Rejects matches that start with rem, :: or echo, and any match that has 'if exist'
            // before the token, so commented, printed or existence-check mentions do not count.
            // The first match left wins.
            string negativePattern = @"^\s*(rem|::|echo).*" + javaexeRegex + '|' + @"if\s*exist.*" + javaexeRegex;
            Match match = matches.Where(m => !Regex.Match(m.Value, negativePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success).FirstOrDefault();

            if (match == null)
            {
                return false;
            }

            // if there isn't an executable in the match, remove the trailing space
            javaExe = match.Groups[1].Value.Trim();

            // add the .exe if needed
            if (!javaExe.EndsWith(@".exe", StringComparison.OrdinalIgnoreCase))
            {
                javaExe += @".exe";
            }

            return true;
        }

        /// <summary>
        /// JAVA_HOME\bin is tried first. The PATH entries are searched in order only if javaExePath
        /// is still blank after that, and the first directory holding the file is used. A non-blank
        /// value the caller passes in is kept when JAVA_HOME yields nothing, and it also skips the
        /// PATH search.
        /// </summary>
        public bool TryResolveJavaPath(string javaExe, ref string javaExePath)
        {
            if (string.IsNullOrWhiteSpace(javaExe))
            {
                throw new ArgumentException("The specified Java executable name is invalid.", nameof(javaExe));
            }

            string javaHome = mEnvironment.GetEnvironmentVariable("JAVA_HOME");

            if (!string.IsNullOrWhiteSpace(javaHome))
            {
                string javaFilePath = Path.Combine(javaHome, "bin", javaExe);

                if (mFileService.FileExists(javaFilePath))
                {
                    javaExePath = javaFilePath;
                }
            }

            if (string.IsNullOrWhiteSpace(javaExePath)) //Check if the java executable is in the PATH environment variable
            {
                string pathEnvVariable = mEnvironment.GetEnvironmentVariable("PATH");
                if (!string.IsNullOrWhiteSpace(pathEnvVariable))
                {
                    // Entries are split on ';', trimmed, and empty ones dropped. For PATH 'C:\a;
                    // ;C:\jdk\bin' with java.exe only in the last directory, the result is
                    // C:\jdk\bin\java.exe.
                    string[] paths = pathEnvVariable.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();

                    foreach (var path in paths)
                    {
                        string javaFilePath = Path.Combine(path, javaExe);

                        if (mFileService.FileExists(javaFilePath))
                        {
                            javaExePath = javaFilePath;
                            break;
                        }
                    }
                }
            }

            return !string.IsNullOrWhiteSpace(javaExePath);
        }

        /// <summary>
        /// Any failure while reading the file or running the regex is logged and swallowed and
        /// yields an empty list, which IsJavaBatchFile treats as no Java launch.
        /// </summary>
        private List<Match> SearchFileContents(string filePath, string regexPattern)
        {
            List<Match> matches = new List<Match>();
            try
            {
                string content = mFileService.ReadAllText(filePath);
                Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                var matchCollection = regex.Matches(content);
                matches.AddRange(matchCollection.Cast<Match>());
            }
            catch (Exception exception)
            {
                mLogger.LogError<JavaAppInfoService>(StudioLoggerConsts.AI, exception, "Error parsing file for java information...");
            }

            return matches;
        }
    }
}
