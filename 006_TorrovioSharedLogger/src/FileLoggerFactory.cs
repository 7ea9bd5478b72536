/*
 * Creates additional file loggers alongside an existing one. Each CreateLog overload checks its
 * arguments and fills in any missing settings, then funnels into the eight-argument overload. That
 * overload builds a fresh logger through GetFileLogger, initializes it, and records its creation
 * in the existing logger. Defaults come either from the existing logger's file location or from
 * the assembly's LoggerConfigAttribute, which is read through that same logger.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Shared.Logger
{
    public class FileLoggerFactory : ILoggerFactory
    {
        private readonly IDIProvider mDIProvider;
        /// <summary>
        /// This logger's LogFileName sets the default folder for new logs, and it receives a debug
        /// line for each logger created.
        /// </summary>
        private readonly ILogger mLogger;

        public FileLoggerFactory(IDIProvider diProvider, ILogger logger)
        {
            mDIProvider = diProvider;
            mLogger = logger;
        }

        #region ILoggerFactory Implementation

        public ILogger CreateLog(string name)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            // The new log's path sits in the same folder as the existing log file and is named
            // after the logger. For a LogFileName of C:\logs\App.log and the name "Net", this
            // yields C:\logs\Net.
            return CreateLog(name, Path.Combine(Path.GetDirectoryName(mLogger.LogFileName), name));
        }

        public ILogger CreateLog(string name, string path)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }

            LoggerConfigAttribute configAttribute = GetConfigurationAttribute();

            // The config file name, AppData flag and product name all come from the assembly
            // attribute, and asynchronous output is always on here.
            return CreateLog(name, configAttribute.ConfigFileName, path, configAttribute.AppData, configAttribute.ProductName, true);
        }

        public ILogger CreateLog(string name, string configFileName, string productName)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }
            if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

            LoggerConfigAttribute configAttribute = GetConfigurationAttribute();

            // Only the AppData flag is taken from the attribute; the path is derived as in the
            // single-argument overload.
            return CreateLog(name, configFileName, Path.Combine(Path.GetDirectoryName(mLogger.LogFileName), name), configAttribute.AppData, productName, true);
        }

        public ILogger CreateLog(string name, string configFileName, string path, bool appData, string productName, bool asyncOutput)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }
            if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

            // Passes false for configBaseUserPath. The out value is discarded, so callers of this
            // overload never get the ILoggerService view of the logger.
            return CreateLog(name, false, configFileName, path, appData, productName, asyncOutput, out _);
        }

        public ILogger CreateLog(string name, string configFileName, string path, bool appData, string productName, bool asyncOutput, out ILoggerService loggerService)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }
            if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

            return CreateLog(name, false, configFileName, path, appData, productName, asyncOutput, out loggerService);
        }

        public ILogger CreateLog(
            string name,
            bool configBaseUserPath,
            string configFileName,
            string path,
            bool appData,
            string productName,
            bool asyncOutput,
            out ILoggerService loggerService)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }
            if (string.IsNullOrEmpty(configFileName)) { throw new ArgumentNullException(nameof(configFileName)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }
            if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

            ILogger logger = GetFileLogger(mDIProvider);
            (logger as IFileLoggerInitialize).Initialize(name, configBaseUserPath, configFileName, path, productName, appData, asyncOutput);
            mLogger.LogDebug<FileLoggerFactory>(SharedLoggerConsts.LOGGER, "Created new logger: " + name);

            // This is null when the created logger does not implement ILoggerService; the ILogger
            // result is returned either way.
            loggerService = logger as ILoggerService;
            return logger;
        }

        #endregion

        [ExcludeFromCodeCoverage]
        protected virtual LoggerConfigAttribute GetConfigurationAttribute()
        {
            // mLogger must be a FileLogger at run time; any other ILogger implementation makes
            // this cast throw InvalidCastException.
            FileLogger fileLogger = (FileLogger)mLogger;
            var assembly = fileLogger.GetExecutingAssembly();
            LoggerConfigAttribute configAttribute = fileLogger.GetLoggerAttribute(assembly);

            return configAttribute;
        }

        /// <summary>
        /// Virtual so a derived factory can supply a different logger; every CreateLog overload
        /// gets its instance from here.
        /// </summary>
        protected virtual ILogger GetFileLogger(IDIProvider diProvider)
        {
            return new FileLogger(diProvider, false);
        }
    }
}
