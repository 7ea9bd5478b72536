using System;
using System.IO;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Logger;
using Xunit;

namespace Torrovio.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "LoggerTests" + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private ILogger CreateLogger(string config, out string logFile)
        {
            var configFile = Path.Combine(mFolder, "LogConfig.xml");
            logFile = Path.Combine(mFolder, "Test.log");
            File.WriteAllText(configFile, config?.Replace("LOGFILE", logFile) ?? "");
            if (config == null) File.Delete(configFile);

            var container = new DIContainer();
            container.RegisterCoreServices();
            container.ResolveDependencies();
            var logger = container.GetInstance<ILogger>();
            ((IFileLoggerInitialize)logger).Initialize("Test", false, configFile, logFile, "Product", false, false);
            return logger;
        }

        private const string CONFIG = @"<configuration>
  <Logging Enabled='ENABLED' />
  <LogCategories><Category name='Verbose' logLevel='4' /><Category name='Quiet' logLevel='1' /></LogCategories>
  <log4net>
    <appender name='file' type='log4net.Appender.FileAppender'>
      <file value='LOGFILE' />
      <layout type='log4net.Layout.PatternLayout'><conversionPattern value='%level %message%newline' /></layout>
    </appender>
    <root><level value='INFO' /><appender-ref ref='file' /></root>
  </log4net>
</configuration>";

        [Fact]
        public void CategoryLevelsFromTheConfigurationDecideWhatIsWritten()
        {
            var logger = CreateLogger(CONFIG.Replace("ENABLED", "true"), out var logFile);
            logger.AddLogFormatter((level, text) => level + ":" + text);

            logger.LogDebug("Verbose", "debug of a verbose category");
            logger.LogDebug("Other", "debug of another category");
            logger.LogWarning<LoggerTests>("Quiet", "warning of a quiet category");
            logger.LogError("Quiet", "sub", "error of a quiet category");
            ((ILoggerService)logger).LoggingOff();
            logger.LogError("Other", "error while off");
            ((ILoggerService)logger).LoggingOn();
            logger.LogInformation<LoggerTests>("Other", "info again");
            logger.Dispose();

            var text = File.ReadAllText(logFile);
            Assert.Contains("DEBUG Debug:[Verbose] debug of a verbose category", text);
            Assert.DoesNotContain("debug of another category", text);
            Assert.DoesNotContain("warning of a quiet category", text);
            Assert.Contains("ERROR Error:[Quiet] [sub] error of a quiet category", text);
            Assert.DoesNotContain("error while off", text);
            Assert.Contains("INFO Info:[Other] LoggerTests - info again", text);
            Assert.Equal(LogLevel.Debug, logger.LogLevels["Verbose"]);
        }

        [Fact]
        public void DisabledConfigurationWritesNothingAndNoConfigurationWritesToTheLogFile()
        {
            var disabled = CreateLogger(CONFIG.Replace("ENABLED", "false"), out var logFile);
            Assert.False(disabled.IsEnabled);
            disabled.LogError("Other", "not written");
            disabled.Dispose();
            Assert.False(File.Exists(logFile) && File.ReadAllText(logFile).Contains("not written"));

            var plain = CreateLogger(null, out logFile);
            plain.LogInformation("Other", "written without configuration");
            plain.Dispose();
            Assert.Contains("written without configuration", File.ReadAllText(logFile));
        }
    }
}
