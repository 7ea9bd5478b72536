using System.Collections.Generic;
using Torrovio.Options.Models;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// Reads and writes the logging settings of a logging configuration file: whether logging is on and the level of
    /// each log category.
    /// </summary>
    public interface ILogConfigService
    {
        /// <summary>
        /// Reads the configuration file; null or a missing file leaves the service not valid.
        /// </summary>
        void Initialize(string filePath);

        /// <summary>
        /// Whether a configuration was read.
        /// </summary>
        bool IsValid { get; }

        bool IsEnabled { get; set; }

        IEnumerable<LogCategoryModel> Categories { get; }

        /// <summary>
        /// Writes the settings back to the file read.
        /// </summary>
        void Save();
    }

    /// <summary>
    /// The logging settings of the runtime (its XML configuration).
    /// </summary>
    public interface IRuntimeLogConfigService : ILogConfigService
    {
    }

    /// <summary>
    /// The logging settings of the studio (its JSON configuration).
    /// </summary>
    public interface IStudioLogConfigService : ILogConfigService
    {
    }
}
