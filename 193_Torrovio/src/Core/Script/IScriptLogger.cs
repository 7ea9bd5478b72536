using RaltaRix;
using Torrovio.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Core.Script
{
    public interface IScriptLogger
    {
        void Initialize();

        void LogDebug(string message);

        void LogInformation(string message);

        void LogWarning(string message);

        void LogError(string message);

        void LogException(Exception exception);

        void LogException(Exception exception, string message);
    }
}
