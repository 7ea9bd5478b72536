using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Torrovio.Shared.Logging;
using Level = log4net.Core.Level;

namespace Torrovio.Shared.Logger
{
    /// <summary>
    /// The logger of the shared services: writes through log4net into a log file. The configuration file (Json with a
    /// "log4net" section, or log4net Xml) gives the appenders, whether logging is enabled ("Logging") and the level of
    /// each category ("LogCategories"); without one, entries go to a rolling file at <see cref="LogFileName"/>.
    /// The log file path is handed to the configuration as the log4net property "LogFileName".
    /// </summary>
    public class FileLogger : ILogger, ILoggerService, IFileLoggerInitialize
    {
        private const string LOG_EXTENSION = ".log";
        private const string LOGS_FOLDER = "Logs";
        private const string DEFAULT_PATTERN = "%date [%thread] %-5level %message%newline%exception";

        private readonly IDIProvider mDIProvider;
        private readonly object mSync = new object();
        private readonly List<Func<LogLevel, string, string>> mFormatters = new List<Func<LogLevel, string, string>>();
        private readonly Dictionary<string, ILog> mLogs = new Dictionary<string, ILog>();

        private ILoggerRepository mRepository;
        private IFileLoggerConfigProcessor mConfigProcessor;
        private IReadOnlyDictionary<string, LogLevel> mLogLevels = new Dictionary<string, LogLevel>();
        private bool mEnabled = true;
        private bool mDefaultEnabled = true;

        public FileLogger(IDIProvider diProvider)
            : this(diProvider, true)
        {
        }

        public FileLogger(IDIProvider diProvider, bool primary)
        {
            mDIProvider = diProvider;
            Primary = primary;
        }

        #region Properties

        public bool Initialized { get; private set; }
        public string Name { get; private set; }
        public string ConfigFileName { get; private set; }
        public string LogFileName { get; private set; }
        public string ProductName { get; private set; }
        public bool AsyncOutput { get; private set; }
        public bool Primary { get; private set; }

        public bool IsDebugEnabled => IsEnabledFor(null, Level.Debug);
        public bool IsInformationEnabled => IsEnabledFor(null, Level.Info);
        public bool IsWarningEnabled => IsEnabledFor(null, Level.Warn);
        public bool IsErrorEnabled => IsEnabledFor(null, Level.Error);
        public bool IsDiagnosticsEnabled => IsEnabledFor(null, Level.Trace);

        public IReadOnlyDictionary<string, LogLevel> LogLevels => mLogLevels;

        public bool IsEnabled => mEnabled;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the primary logger from the <see cref="LoggerConfigAttribute"/> of the program's assembly.
        /// </summary>
        public void Initialize()
        {
            var assembly = GetExecutingAssembly();
            var attribute = GetLoggerAttribute(assembly);
            Initialize(attribute.LoggerName, attribute.ConfigBaseUserPath, attribute.ConfigFileName, attribute.FileName ?? attribute.LoggerName,
                attribute.ProductName ?? assembly.GetName().Name, attribute.AppData, true);
        }

        /// <param name="configFileName">Absolute, or relative to the user's configuration folder (configBaseUserPath) or to the program's folder.</param>
        /// <param name="logFileName">Absolute, or relative to the product's log folder under the local application data (appData) or the program's folder.</param>
        /// <exception cref="ConfigurationFileException">The configuration file cannot be read.</exception>
        public void Initialize(string loggerName, bool configBaseUserPath, string configFileName, string logFileName, string productName, bool appData, bool asyncOutput)
        {
            if (string.IsNullOrEmpty(loggerName)) { throw new ArgumentNullException(nameof(loggerName)); }
            if (string.IsNullOrEmpty(logFileName)) { throw new ArgumentNullException(nameof(logFileName)); }

            lock (mSync)
            {
                Name = loggerName;
                ProductName = productName;
                AsyncOutput = asyncOutput;
                ConfigFileName = string.IsNullOrEmpty(configFileName) ? null : GetConfigPath(configFileName, configBaseUserPath);
                LogFileName = GetLogPath(logFileName, productName, appData);

                mRepository?.Shutdown();
                mRepository = LogManager.CreateRepository(loggerName + "." + Guid.NewGuid().ToString("N"));
                mLogs.Clear();

                Configure();
                Initialized = true;
            }
        }

        public void ReloadLogLevels()
        {
            lock (mSync)
            {
                if (mConfigProcessor == null)
                {
                    return;
                }
                mConfigProcessor.Initialize(ConfigFileName);
                mLogLevels = mConfigProcessor.GetLogLevels();
                ApplyLogLevels();
            }
        }

        private void Configure()
        {
            string content = null;
            mConfigProcessor = null;
            mLogLevels = new Dictionary<string, LogLevel>();
            mDefaultEnabled = true;

            if (ConfigFileName != null && File.Exists(ConfigFileName))
            {
                var configFactory = mDIProvider?.TryGetInstance<IFileLoggerConfigFactory>();
                if (configFactory != null)
                {
                    mConfigProcessor = configFactory.CreateConfigProcessor(ConfigFileName);
                    content = mConfigProcessor.GetConfigContent();
                    mLogLevels = mConfigProcessor.GetLogLevels();
                    mDefaultEnabled = mConfigProcessor.IsLoggingEnabled();
                    AsyncOutput = mConfigProcessor.GetAsyncOutputOverride() ?? AsyncOutput;
                }
            }
            mEnabled = mDefaultEnabled;

            GlobalContext.Properties["LogFileName"] = LogFileName;
            var log4NetElement = GetLog4NetElement(content);
            if (log4NetElement != null && log4NetElement.SelectSingleNode("appender") != null)
            {
                XmlConfigurator.Configure(mRepository, log4NetElement);
            }
            else
            {
                BasicConfigurator.Configure(mRepository, CreateAppender(Name, LogFileName, LogLevel.All, true));
            }
            ApplyLogLevels();
        }

        private static XmlElement GetLog4NetElement(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }
            var document = new XmlDocument();
            document.LoadXml(content);
            return document.SelectSingleNode("//log4net") as XmlElement;
        }

        private void ApplyLogLevels()
        {
            var hierarchy = (Hierarchy)mRepository;
            foreach (var pair in mLogLevels)
            {
                ((log4net.Repository.Hierarchy.Logger)hierarchy.GetLogger(pair.Key)).Level = ToLevel(pair.Value);
            }
        }

        private string GetConfigPath(string configFileName, bool configBaseUserPath)
        {
            if (Path.IsPathRooted(configFileName))
            {
                return configFileName;
            }
            var basePath = configBaseUserPath ? mDIProvider?.TryGetInstance<IConfigurationService>()?.GetBaseUserPath() : null;
            return Path.Combine(basePath ?? AppDomain.CurrentDomain.BaseDirectory, configFileName);
        }

        private string GetLogPath(string logFileName, string productName, bool appData)
        {
            var path = logFileName;
            if (!Path.IsPathRooted(path))
            {
                var folder = appData
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName ?? string.Empty, LOGS_FOLDER)
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOGS_FOLDER);
                path = Path.Combine(folder, logFileName);
            }

            var suffix = mDIProvider?.TryGetInstance<ILoggerOptionsService>()?.LogSuffix;
            if (!string.IsNullOrEmpty(suffix))
            {
                path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_" + suffix + Path.GetExtension(path));
            }
            return string.IsNullOrEmpty(Path.GetExtension(path)) ? path + LOG_EXTENSION : path;
        }

        private static FileAppender CreateAppender(string name, string path, LogLevel level, bool rolling)
        {
            var layout = new PatternLayout(DEFAULT_PATTERN);
            layout.ActivateOptions();
            var appender = rolling
                ? new RollingFileAppender { RollingStyle = RollingFileAppender.RollingMode.Size, MaxSizeRollBackups = 5, MaximumFileSize = "10MB", StaticLogFileName = true }
                : new FileAppender();
            appender.Name = name;
            appender.File = path;
            appender.AppendToFile = true;
            appender.Layout = layout;
            appender.Threshold = ToLevel(level);
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.ActivateOptions();
            return appender;
        }

        #endregion

        #region Logging

        public void LogDebug(string category, string message) => Log(Level.Debug, category, null, null, null, message);
        public void LogDebug<T>(string category, string message) => Log(Level.Debug, category, null, typeof(T), null, message);
        public void LogDebug(string category, string subcategory, string message) => Log(Level.Debug, category, subcategory, null, null, message);
        public void LogDebug(string category, Exception exception, string message) => Log(Level.Debug, category, null, null, exception, message);
        public void LogDebug<T>(string category, Exception exception, string message) => Log(Level.Debug, category, null, typeof(T), exception, message);
        public void LogDebug(string category, string subcategory, Exception exception, string message) => Log(Level.Debug, category, subcategory, null, exception, message);

        public void LogInformation(string category, string message) => Log(Level.Info, category, null, null, null, message);
        public void LogInformation<T>(string category, string message) => Log(Level.Info, category, null, typeof(T), null, message);
        public void LogInformation(string category, string subcategory, string message) => Log(Level.Info, category, subcategory, null, null, message);
        public void LogInformation(string category, Exception exception, string message) => Log(Level.Info, category, null, null, exception, message);
        public void LogInformation<T>(string category, Exception exception, string message) => Log(Level.Info, category, null, typeof(T), exception, message);
        public void LogInformation(string category, string subcategory, Exception exception, string message) => Log(Level.Info, category, subcategory, null, exception, message);

        public void LogWarning(string category, string message) => Log(Level.Warn, category, null, null, null, message);
        public void LogWarning<T>(string category, string message) => Log(Level.Warn, category, null, typeof(T), null, message);
        public void LogWarning(string category, string subcategory, string message) => Log(Level.Warn, category, subcategory, null, null, message);
        public void LogWarning(string category, Exception exception, string message) => Log(Level.Warn, category, null, null, exception, message);
        public void LogWarning<T>(string category, Exception exception, string message) => Log(Level.Warn, category, null, typeof(T), exception, message);
        public void LogWarning(string category, string subcategory, Exception exception, string message) => Log(Level.Warn, category, subcategory, null, exception, message);

        public void LogError(string category, string message) => Log(Level.Error, category, null, null, null, message);
        public void LogError<T>(string category, string message) => Log(Level.Error, category, null, typeof(T), null, message);
        public void LogError(string category, string subcategory, string message) => Log(Level.Error, category, subcategory, null, null, message);
        public void LogError(string category, Exception exception, string message) => Log(Level.Error, category, null, null, exception, message);
        public void LogError<T>(string category, Exception exception, string message) => Log(Level.Error, category, null, typeof(T), exception, message);
        public void LogError(string category, string subcategory, Exception exception, string message) => Log(Level.Error, category, subcategory, null, exception, message);

        public void LogDiagnostics(string category, string message) => Log(Level.Trace, category, null, null, null, message);
        public void LogDiagnostics<T>(string category, string message) => Log(Level.Trace, category, null, typeof(T), null, message);
        public void LogDiagnostics(string category, string subcategory, string message) => Log(Level.Trace, category, subcategory, null, null, message);
        public void LogDiagnostics(string category, Exception exception, string message) => Log(Level.Trace, category, null, null, exception, message);
        public void LogDiagnostics<T>(string category, Exception exception, string message) => Log(Level.Trace, category, null, typeof(T), exception, message);
        public void LogDiagnostics(string category, string subcategory, Exception exception, string message) => Log(Level.Trace, category, subcategory, null, exception, message);

        /// <summary>
        /// Formatters run in the order they were added, each on the text the one before gave.
        /// </summary>
        public void AddLogFormatter(Func<LogLevel, string, string> formatter)
        {
            if (formatter == null) { throw new ArgumentNullException(nameof(formatter)); }
            lock (mSync)
            {
                mFormatters.Add(formatter);
            }
        }

        private void Log(Level level, string category, string subcategory, Type source, Exception exception, string message)
        {
            ILog log;
            List<Func<LogLevel, string, string>> formatters;
            lock (mSync)
            {
                if (!IsEnabledFor(category, level))
                {
                    return;
                }
                log = GetLog(category);
                formatters = mFormatters.ToList();
            }

            var text = LogMessageFormatter.Format(category, subcategory, source, message);
            var logLevel = ToLogLevel(level);
            foreach (var formatter in formatters)
            {
                text = formatter(logLevel, text);
            }
            log.Logger.Log(typeof(FileLogger), level, text, exception);
        }

        /// <summary>
        /// A category with a level of its own follows it; any other follows the configuration's root level.
        /// </summary>
        private bool IsEnabledFor(string category, Level level)
        {
            if (!Initialized || !mEnabled)
            {
                return false;
            }
            return GetLog(category).Logger.IsEnabledFor(level);
        }

        private ILog GetLog(string category)
        {
            var name = string.IsNullOrEmpty(category) ? Name : category;
            ILog log;
            if (!mLogs.TryGetValue(name, out log))
            {
                log = LogManager.GetLogger(mRepository.Name, name);
                mLogs[name] = log;
            }
            return log;
        }

        #endregion

        #region Added Logs

        public void AddLog(string name)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            AddLog(name, Path.Combine(Path.GetDirectoryName(LogFileName), name));
        }

        public void AddLog(string name, string path)
        {
            AddLog(name, path, LogLevel.All);
        }

        /// <summary>
        /// Writes, besides the configured output, every entry of at least <paramref name="level"/> to another file.
        /// </summary>
        public void AddLog(string name, string path, LogLevel level)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }

            lock (mSync)
            {
                CheckInitialized();
                RemoveLog(name);
                var file = string.IsNullOrEmpty(Path.GetExtension(path)) ? path + LOG_EXTENSION : path;
                ((Hierarchy)mRepository).Root.AddAppender(CreateAppender(name, file, level, false));
            }
        }

        public void RemoveLog(string name)
        {
            lock (mSync)
            {
                CheckInitialized();
                ((Hierarchy)mRepository).Root.RemoveAppender(name)?.Close();
            }
        }

        private void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("The logger is not initialized.");
            }
        }

        #endregion

        #region ILoggerService

        public void LoggingOn()
        {
            mEnabled = true;
        }

        /// <summary>
        /// Turns logging on with <paramref name="level"/> as the level of every entry that has no category level.
        /// </summary>
        public void LoggingOn(LogLevel level)
        {
            lock (mSync)
            {
                CheckInitialized();
                ((Hierarchy)mRepository).Root.Level = ToLevel(level);
                mEnabled = true;
            }
        }

        /// <returns><c>False</c> when no output writes to <paramref name="fileName"/>.</returns>
        public bool LoggingOn(string fileName, LogLevel level)
        {
            lock (mSync)
            {
                var appender = FindAppender(fileName);
                if (appender == null)
                {
                    return false;
                }
                appender.Threshold = ToLevel(level);
                return true;
            }
        }

        public void LoggingOff()
        {
            mEnabled = false;
        }

        public bool LoggingOff(string fileName)
        {
            return LoggingOn(fileName, LogLevel.Off);
        }

        /// <summary>
        /// Back to what the configuration says: enabled or not, the levels and the outputs.
        /// </summary>
        public void RestoreLogging()
        {
            lock (mSync)
            {
                CheckInitialized();
                mRepository.ResetConfiguration();
                mLogs.Clear();
                Configure();
            }
        }

        /// <summary>
        /// The files the outputs write to.
        /// </summary>
        public IEnumerable<string> GetLogNames()
        {
            lock (mSync)
            {
                return mRepository == null
                    ? Enumerable.Empty<string>()
                    : mRepository.GetAppenders().OfType<FileAppender>().Select(a => a.File).ToList();
            }
        }

        private AppenderSkeleton FindAppender(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { throw new ArgumentNullException(nameof(fileName)); }
            CheckInitialized();
            return mRepository.GetAppenders().OfType<FileAppender>().FirstOrDefault(a =>
                string.Equals(a.Name, fileName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.File, fileName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileName(a.File), fileName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Helpers

        public virtual Assembly GetExecutingAssembly()
        {
            return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// The assembly's <see cref="LoggerConfigAttribute"/>, or the defaults when it has none.
        /// </summary>
        public virtual LoggerConfigAttribute GetLoggerAttribute(Assembly assembly)
        {
            if (assembly == null) { throw new ArgumentNullException(nameof(assembly)); }
            return assembly.GetCustomAttribute<LoggerConfigAttribute>() ?? new LoggerConfigAttribute { ProductName = assembly.GetName().Name };
        }

        private static Level ToLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Off: return Level.Off;
                case LogLevel.All: return Level.All;
                case LogLevel.Debug: return Level.Debug;
                case LogLevel.Info: return Level.Info;
                case LogLevel.Warn: return Level.Warn;
                default: return Level.Error;
            }
        }

        private static LogLevel ToLogLevel(Level level)
        {
            if (level >= Level.Error) return LogLevel.Error;
            if (level >= Level.Warn) return LogLevel.Warn;
            if (level >= Level.Info) return LogLevel.Info;
            if (level >= Level.Debug) return LogLevel.Debug;
            return LogLevel.All;
        }

        #endregion

        public void Dispose()
        {
            lock (mSync)
            {
                mRepository?.Shutdown();
                mLogs.Clear();
                Initialized = false;
            }
        }
    }
}
