using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Options.Models;
using Torrovio.Shared;
using Torrovio.Shared.Logger;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The settings of one logging configuration file: read by <see cref="Initialize"/>, written by <see cref="Save"/>.
    /// The levels stand in the file as trace levels (0 off .. 4 debug).
    /// </summary>
    public abstract class LogConfigService : ILogConfigService
    {
        protected const string LOGGING = "Logging";
        protected const string ENABLED = "Enabled";
        protected const string LOG_CATEGORIES = "LogCategories";
        protected const string CATEGORY = "Category";
        protected const string NAME = "name";
        protected const string LOG_LEVEL = "logLevel";

        private readonly ILoggerLogLevelConverter mLogLevelConverter = new FileLoggerLogLevelConverter();
        private string mFilePath;
        private List<LogCategoryModel> mCategories = new List<LogCategoryModel>();

        public bool IsValid { get; private set; }

        public bool IsEnabled { get; set; }

        public IEnumerable<LogCategoryModel> Categories => mCategories;

        public void Initialize(string filePath)
        {
            mFilePath = filePath;
            IsValid = false;
            IsEnabled = false;
            mCategories = new List<LogCategoryModel>();

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }

            IsEnabled = Read(filePath, out IEnumerable<KeyValuePair<string, string>> categories);
            mCategories = categories.Select(c => new LogCategoryModel(c.Key, mLogLevelConverter.GetLogLevelFromTraceLevel(c.Value))).ToList();
            IsValid = true;
        }

        public void Save()
        {
            if (!IsValid)
            {
                return;
            }

            Write(mFilePath, IsEnabled, mCategories.ToDictionary(c => c.Name, c => mLogLevelConverter.GetTraceLevelFromLogLevel(c.LogLevel)));
        }

        /// <summary>
        /// Reads whether logging is on and each category's trace level.
        /// </summary>
        protected abstract bool Read(string filePath, out IEnumerable<KeyValuePair<string, string>> categories);

        /// <summary>
        /// Writes whether logging is on and each category's trace level into the file, keeping the rest of it.
        /// </summary>
        protected abstract void Write(string filePath, bool isEnabled, IDictionary<string, string> categories);
    }
}
