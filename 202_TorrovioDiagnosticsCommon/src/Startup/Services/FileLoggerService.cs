using System.IO;
using System.Windows.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using Torrovio.Shared;
using IStartupInitialization = Torrovio.RaltaRix.IStartupInitialization;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// The diagnostics' log: writes through log4net into RobotDiagnostics.log in Torrovio's local application data
/// folder (LocalApplicationData/Dalrera), one logger a category. Messages logged to the console as well go through the
/// container's <see cref="IConsoleLoggerService"/>. Logging starts with <see cref="Initialize"/>.
/// </summary>
public class FileLoggerService : IFileLoggerService, IStartupInitialization
{
    public const string LOG_FILE_NAME = "RobotDiagnostics.log";
    private const string BASE_FOLDER = "Dalrera";
    private const string PATTERN = "%date [%thread] %-5level %logger - %message%newline%exception";

    private readonly IDIContainer mDiContainer;
    private readonly ILoggerRepository mRepository;

    public FileLoggerService(IDIContainer diContainer)
    {
        mDiContainer = diContainer;
        mRepository = LogManager.CreateRepository($"{nameof(FileLoggerService)}.{Guid.NewGuid():N}");
    }

    /// <summary>
    /// Path of the log file.
    /// </summary>
    public string LogFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BASE_FOLDER, LOG_FILE_NAME);

    public void Initialize()
    {
        var appender = new RollingFileAppender
        {
            Name = nameof(FileLoggerService),
            File = LogFilePath,
            AppendToFile = true,
            RollingStyle = RollingFileAppender.RollingMode.Size,
            MaxSizeRollBackups = 5,
            MaximumFileSize = "10MB",
            StaticLogFileName = true,
            LockingModel = new FileAppender.MinimalLock(),
            Layout = new PatternLayout(PATTERN)
        };
        appender.ActivateOptions();
        BasicConfigurator.Configure(mRepository, appender);
    }

    public void Info(string message, LogCategories category = LogCategories.Default, bool logToConsole = false)
    {
        GetLogger(category).Info(message);
        if (logToConsole)
        {
            GetConsoleLogger()?.Info(message);
        }
    }

    public void Warn(string message, LogCategories category = LogCategories.Default, bool logToConsole = false)
    {
        GetLogger(category).Warn(message);
        if (logToConsole)
        {
            GetConsoleLogger()?.Warn(message);
        }
    }

    public void Error(string message, Exception? exception = null, LogCategories category = LogCategories.Default, bool logToConsole = false)
    {
        GetLogger(category).Error(message, exception);
        if (logToConsole)
        {
            GetConsoleLogger()?.Error(message, exception);
        }
    }

    public void Error(Exception ex, LogCategories category = LogCategories.Default, bool logToConsole = false)
    {
        Error(ex.Message, ex, category, logToConsole);
    }

    public void Debug(string message, LogCategories category = LogCategories.Default, bool logToConsole = false)
    {
        GetLogger(category).Debug(message);
        if (logToConsole)
        {
            GetConsoleLogger()?.Info(message);
        }
    }

    public void FatalException(Exception ex)
    {
        GetLogger(LogCategories.Default).Fatal(ex?.Message, ex);
        GetConsoleLogger()?.Error("Fatal: " + ex?.Message, ex);
    }

    public void FatalError(string msg)
    {
        GetLogger(LogCategories.Default).Fatal(msg);
        GetConsoleLogger()?.Error("Fatal: " + msg);
    }

    public void ApplicationUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        FatalException(e.Exception);
    }

    public void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception exception)
        {
            FatalException(exception);
        }
        else
        {
            FatalError($"Unhandled exception: {e.ExceptionObject}");
        }
    }

    private ILog GetLogger(LogCategories category)
    {
        return LogManager.GetLogger(mRepository.Name, category.ToString());
    }

    private IConsoleLoggerService GetConsoleLogger()
    {
        return mDiContainer?.TryGetInstance(typeof(IConsoleLoggerService)) as IConsoleLoggerService;
    }
}
