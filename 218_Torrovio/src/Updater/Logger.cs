using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using Torrovio.Updater.Configuration;

namespace Torrovio.Updater
{
    /// <summary>
    /// The log of the updater programs (the product loader among them). It writes to log4net's "Log"
    /// logger, the one <see cref="TypeManagement.ProductAssemblyResolver"/> sends its trace to.
    /// </summary>
    public static class Logger
    {
        private const string LOG_FOLDER_SETTING = "UpdateLogFolder";
        private const string LOG_PATTERN = "%date [%thread] %-5level %message%newline%exception";

        private static readonly ILog sLog = LogManager.GetLogger(typeof(Logger).Assembly, "Log");

        public static bool IsDebugEnabled => sLog.IsDebugEnabled;

        /// <summary>
        /// Configures the log once: from the program's configuration file when it holds a log4net
        /// section, else a file '&lt;program&gt;.log' in the UpdateLogFolder setting
        /// (default %LOCALAPPDATA%\Dalrera\Updater\Logs), and warnings and errors on the console.
        /// </summary>
        public static void Initialize()
        {
            var repository = LogManager.GetRepository(typeof(Logger).Assembly);
            if (repository.Configured)
            {
                return;
            }

            if (System.Configuration.ConfigurationManager.GetSection("log4net") != null)
            {
                XmlConfigurator.Configure(repository);
                return;
            }

            var layout = new PatternLayout(LOG_PATTERN);
            layout.ActivateOptions();

            string folder = new ConfigurationManager().GetValue(LOG_FOLDER_SETTING);
            folder = string.IsNullOrWhiteSpace(folder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalrera", "Updater", "Logs")
                : Environment.ExpandEnvironmentVariables(folder);
            string program = Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? typeof(Logger).Assembly).Location);

            var file = new RollingFileAppender
            {
                File = Path.Combine(folder, program + ".log"),
                AppendToFile = true,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock()
            };
            file.ActivateOptions();

            var console = new ConsoleAppender { Target = ConsoleAppender.ConsoleError, Layout = layout, Threshold = Level.Warn };
            console.ActivateOptions();

            BasicConfigurator.Configure(repository, file, console);
        }

        public static void Debug(string message) => sLog.Debug(message);

        public static void Info(string message) => sLog.Info(message);

        public static void Warn(string message) => sLog.Warn(message);

        public static void Error(string message) => sLog.Error(message);

        public static void Error(string message, Exception exception) => sLog.Error(message, exception);

        /// <summary>
        /// Logs an error; <paramref name="console"/> also writes it to the standard error stream
        /// whatever the log's configuration.
        /// </summary>
        public static void Error(string message, bool console)
        {
            sLog.Error(message);
            if (console)
            {
                Console.Error.WriteLine(message);
            }
        }
    }
}
