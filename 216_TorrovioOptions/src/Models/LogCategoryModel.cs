using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// A log category of a logging configuration and the level it logs at.
    /// </summary>
    public class LogCategoryModel : BindableBase
    {
        private LogLevel mLogLevel;

        public LogCategoryModel(string name, LogLevel logLevel)
        {
            Name = name;
            mLogLevel = logLevel;
        }

        public string Name { get; }

        public LogLevel LogLevel
        {
            get => mLogLevel;
            set => SetProperty(ref mLogLevel, value);
        }
    }
}
