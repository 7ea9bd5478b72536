/*
 * Exposes the argument that follows a --logSuffix command-line option, matched ignoring case, and
 * caches it once it is found.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Shared.Logger
{
    public class LoggerOptionsService : ILoggerOptionsService
    {
        private const string LOG_SUFFIX_OPTION = "--logSuffix";

        private string mLogSuffix = string.Empty;

        public string LogSuffix
        {
            get
            {
                // An empty result is not cached, so the arguments are scanned again on every read
                // until a suffix is found.
                if (string.IsNullOrEmpty(mLogSuffix))
                {
                    string[] args = GetCommandLineArgs();
                    // FindIndex gives -1 when the option is absent, so index becomes 0 and fails
                    // the check below. For the args app.exe, --logSuffix, B, the option sits at 1
                    // and index 2 picks "B".
                    int index = Array.FindIndex(args, i => i.Equals(LOG_SUFFIX_OPTION, StringComparison.InvariantCultureIgnoreCase)) + 1;
                    if (index > 0 && index < args.Length)
                    {
                        mLogSuffix = args[index];
                    }
                }

                return mLogSuffix;
            }
        }

        [ExcludeFromCodeCoverage]
        protected virtual string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs();
        }
    }
}
