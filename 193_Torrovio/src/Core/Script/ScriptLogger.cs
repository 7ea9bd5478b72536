/*
 * Logging entry point for scripts. Interface methods forward to the shared logger under the SCRIPT
 * category, and static methods forward to the instance stored by Initialize. Until Initialize
 * runs, the static methods silently do nothing.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using Torrovio.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Core.Script;

[RaltaRix.Service(typeof(IScriptLogger), ServiceType.Singleton, SupportedContainers.Contained | SupportedContainers.Runtime)]
public class ScriptLogger : IScriptLogger, RaltaRix.IStartupInitialization
{
    private readonly ILogger mLogger;
    /// <summary>
    /// Static so the static methods can reach the instance; each Initialize call overwrites it.
    /// </summary>
    private static IScriptLogger? mScriptLogger;

    public ScriptLogger(ILogger logger)
    {
        mLogger = logger;
    }

    /// <summary>
    /// The explicit implementations stop these instance methods from clashing with the static
    /// methods of the same names and signatures below.
    /// </summary>
    void IScriptLogger.LogDebug(string message)
    {
        mLogger.LogDebug(RuntimeLoggerConsts.SCRIPT, message);
    }

    void IScriptLogger.LogInformation(string message)
    {
        mLogger.LogInformation(RuntimeLoggerConsts.SCRIPT, message);
    }

    void IScriptLogger.LogWarning(string message)
    {
        mLogger.LogWarning(RuntimeLoggerConsts.SCRIPT, message);
    }

    void IScriptLogger.LogError(string message)
    {
        mLogger.LogError(RuntimeLoggerConsts.SCRIPT, message);
    }

    void IScriptLogger.LogException(Exception exception)
    {
        // With exception?.Message, a null exception passes a null message instead of throwing
        // here.
        mLogger.LogError(RuntimeLoggerConsts.SCRIPT, exception, exception?.Message);
    }

    void IScriptLogger.LogException(Exception exception, string message)
    {
        mLogger.LogError(RuntimeLoggerConsts.SCRIPT, exception, message);
    }

    [ExcludeFromCodeCoverage]
    public void Initialize()
    {
        mScriptLogger = this;
    }

    [ExcludeFromCodeCoverage]
    public static void LogDebug(string message)
    {
        // The call goes through the interface, so it reaches the explicit implementations above.
        mScriptLogger?.LogDebug(message);
    }

    [ExcludeFromCodeCoverage]
    public static void LogInformation(string message)
    {
        mScriptLogger?.LogInformation(message);
    }

    [ExcludeFromCodeCoverage]
    public static void LogWarning(string message)
    {
        mScriptLogger?.LogWarning(message);
    }

    [ExcludeFromCodeCoverage]
    public static void LogError(string message)
    {
        mScriptLogger?.LogError(message);
    }

    [ExcludeFromCodeCoverage]
    public static void LogException(Exception exception)
    {
        mScriptLogger?.LogException(exception);
    }

    [ExcludeFromCodeCoverage]
    public static void LogException(Exception exception, string message)
    {
        mScriptLogger?.LogException(exception, message);
    }
}
