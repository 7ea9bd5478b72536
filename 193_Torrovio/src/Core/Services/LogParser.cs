/*
 * Turns a text log file into a list of line models. The file starts with a free-form header that
 * runs up to a dashed separator line. After that, each line with exactly seven '|'-separated
 * columns becomes an entry. Any other lines are gathered into one synthetic ERROR entry, emitted
 * when the next valid line or the end of the file is reached. Entries more detailed than the
 * requested level are dropped, while columns that fail to parse are logged as warnings and left at
 * their defaults.
 */
namespace Torrovio.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Torrovio.Core.Models;
    using RaltaRix;
    using RaltaRix.Services;
    using Torrovio.Shared;

    /// <summary>
    /// Definition for the log parser.
    /// </summary>
    [Service(typeof(ILogParser), ServiceType.Local, SupportedContainers.RuntimeContainer)]
    public class LogParser : ILogParser
    {
        /// <summary>
        /// This is the column delimiter; a message that itself contains this character yields more
        /// than seven columns, so its line is treated as an extra line rather than an entry.
        /// </summary>
        private const char LOG_CATEGORY_SEPARATOR = '|';

        /// <summary>
        /// A line ends the header when, after its leading whitespace is trimmed, it begins with
        /// this run of dashes; the separator line itself is kept in the header.
        /// </summary>
        private const string END_OF_HEADER = "----------------------";

        private readonly Torrovio.Shared.IFileService mFileService;
        private readonly ILogger mLogger;

        public LogParser(Torrovio.Shared.IFileService fileService, ILogger logger)
        {
            mFileService = fileService;
            mLogger = logger;
        }

        /// <inheritdoc />
        public IEnumerable<LogLineModel> ParseLog(string logFileName, TraceLevel logLevel, out string header)
        {
            // Check properties.
            if (string.IsNullOrEmpty(logFileName))
            {
                throw new ArgumentNullException(nameof(logFileName));
            }

            // Check parameter.
            if (!this.mFileService.FileExists(logFileName))
            {
                throw new ArgumentException($"File does not exist '{logFileName}'.", nameof(logFileName));
            }

            // Stays null for an empty file; if no separator is ever found, every line becomes
            // header text and no entries are returned.
            header = null;

            // Keep track of the line position.
            int currentLineNumber = 0;

            // Tracking the header.
            bool header_complete = false;

            // Exception line processing
            string errorMessage = null;
            // Holds the line number of the first line in the current block of unmatched lines,
            // which becomes the number of the synthetic error entry.
            int errorLineNumber = 0;

            // Create log list.
            var logLines = new List<LogLineModel>();

            // Line numbers count from 1 and include the header lines, so they match the file's own
            // numbering.
            foreach (var rawLine in this.mFileService.ReadLines(logFileName))
            {
                ++currentLineNumber;

                if (!header_complete)
                {
                    // Attach new line from the second line forward.
                    if (currentLineNumber > 1)
                    {
                        // Header lines are joined with the platform newline; for example, lines
                        // "A", "B" and a dash line give "A", newline, "B", newline, then the
                        // dashes.
                        header += Environment.NewLine;
                    }

                    header += rawLine;

                    // Look for the end of the header.
                    if (rawLine.TrimStart().StartsWith(END_OF_HEADER))
                    {
                        header_complete = true;
                    }
                    continue;
                }

                // Split the log line by '|'.
                string[] values = rawLine.Split(LOG_CATEGORY_SEPARATOR);

                // If the line split into the right number of columns continue.
                if (values.Length == 7)
                {
                    // If there is an exception error message write it.
                    if (errorMessage != null)
                    {
                        // A pending block is flushed before the new line is examined, so it
                        // appears ahead of the line that ended it, even when that line is then
                        // dropped by the level filter.
                        logLines.Add(GetExceptionDetails(errorMessage, errorLineNumber));

                        // Clear the error message.
                        errorMessage = null;
                    }

                    var logLine = new LogLineModel();
                    logLine.LineNumber = currentLineNumber;


                    #region Log Level

                    logLine.LogLevelText = values[0].Trim();

                    if (TryParseTraceLevel(logLine.LogLevelText, out var logLineLevel))
                    {
                        logLine.LogLevel = logLineLevel;

                        // TraceLevel orders Off 0, Error 1, Warning 2, Info 3 and Verbose 4; with
                        // logLevel Warning, an INFO line (3) is dropped, while ERROR (1) and WARN
                        // (2) lines are kept.
                        if (logLineLevel > logLevel)
                        {
                            continue;
                        }

                    }
                    else
                    {
                        // A level that does not parse is logged, and the line is kept regardless
                        // of the filter, with LogLevel left at its default.
                        this.mLogger.LogWarning<LogParser>(RuntimeLoggerConsts.DIAGNOSTIC, $"Error parsing column '{nameof(LogLineModel.LogLevel)}'. Value: '{values[0].Trim()}'");
                    }

                    #endregion



                    #region Time

                    // DateTime.TryParse uses the current culture, so the accepted timestamp
                    // formats follow the machine's settings.
                    if (DateTime.TryParse(values[1].Trim(), out var timestamp))
                    {
                        logLine.TimeStamp = timestamp;
                    }
                    else
                    {
                        mLogger.LogWarning<LogParser>(RuntimeLoggerConsts.DIAGNOSTIC, $"Error parsing column '{nameof(logLine.TimeStamp)}'. Value: '{values[1].Trim()}'");
                    }

                    #endregion

                    #region Thread ID

                    if (int.TryParse(values[2].Trim(), out var threadId))
                    {
                        logLine.ThreadId = threadId;
                    }
                    else
                    {
                        this.mLogger.LogWarning<LogParser>(RuntimeLoggerConsts.DIAGNOSTIC, $"Error parsing column '{nameof(logLine.ThreadId)}'. Value: '{values[2].Trim()}'");
                    }

                    #endregion

                    logLine.ThreadModel = values[3].Trim();
                    logLine.Category = values[4].Trim();
                    logLine.ServiceName = values[5].Trim();
                    logLine.Message = values[6].Trim();

                    logLines.Add(logLine);
                }
                else if (errorMessage == null)
                {
                    // errorMessage is null here, and concatenating null with a string yields just
                    // the string, so this starts a new block.
                    errorMessage += rawLine;
                    errorLineNumber = currentLineNumber;
                }
                else
                {
                    // Each later unmatched line joins the open block on its own line, separated by
                    // the platform newline.
                    errorMessage += (Environment.NewLine + rawLine);
                }
            }

            // An exception at the end of the log is not written out by the above loop.
            if (errorMessage != null)
            {
                logLines.Add(GetExceptionDetails(errorMessage, errorLineNumber));
            }

            return logLines;
        }

        private bool TryParseTraceLevel(string value, out TraceLevel traceLevel)
        {
            // Off is the value reported for empty or unknown text.
            traceLevel = TraceLevel.Off;

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Matching ignores case, so "debug" also maps to Verbose; WARN and WARNING both map to
            // Warning, and names such as TRACE or FATAL are not recognised.
            if (value.Equals("DEBUG", StringComparison.OrdinalIgnoreCase))
            {
                traceLevel = TraceLevel.Verbose;
                return true;
            }

            if (value.Equals("INFO", StringComparison.OrdinalIgnoreCase))
            {
                traceLevel = TraceLevel.Info;
                return true;
            }

            if (value.Equals("WARNING", StringComparison.OrdinalIgnoreCase) || value.Equals("WARN", StringComparison.OrdinalIgnoreCase))
            {
                traceLevel = TraceLevel.Warning;
                return true;
            }

            if (value.Equals("ERROR", StringComparison.OrdinalIgnoreCase))
            {
                traceLevel = TraceLevel.Error;
                return true;
            }

            return false;
        }

        private LogLineModel GetExceptionDetails(string errorMessage, int errorLineNumber)
        {
            // Synthetic entries carry only a line number, level and message, leaving timestamp,
            // thread and category at their defaults, and they are never dropped by the level
            // filter.
            var errorLog = new LogLineModel();
            errorLog.LineNumber = errorLineNumber;
            errorLog.LogLevel = TraceLevel.Error;
            errorLog.LogLevelText = "ERROR";
            errorLog.Message = errorMessage;
            return errorLog;
        }
    }
}
