/*
 * Contract for reading a loaded logger configuration: call Initialize first, then query the
 * log4net content, per-category levels, the enabled switch and the async override.
 */
using System.Collections.Generic;

namespace Torrovio.Shared.Logger
{
    public interface IFileLoggerConfigProcessor
    {
        string ConfigFileName { get; }

        void Initialize(string configFileName);

        string GetConfigContent();

        IReadOnlyDictionary<string, LogLevel> GetLogLevels();

        bool IsLoggingEnabled();

        bool? GetAsyncOutputOverride();
    }
}
