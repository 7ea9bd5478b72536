/*
 * Runs a whole legacy upgrade in a fresh DI container and forwards its console output.
 * PerformUpgrade creates the container and lets Initialize fill it for the given options and
 * assemblies, then checks the solution: if it holds more than one project and no main project is
 * named, the project names are reported and the run stops. Otherwise the upgrade controller does
 * the work, while this class relays each console line through its own LineWritten event.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Reflection;
using System.IO;
using System.Text;
using RaltaRix.Utils.Extensions;
using Torrovio.Design;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeLauncher), ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Internal)]
    public partial class UpgradeLauncher : IUpgradeLauncher
    {
        public event EventHandler<ConsoleLineEventArgs>? LineWritten;

        private readonly ILoggerFactory mLoggerFactory;
        private readonly IDIContainerFactory mContainerFactory;
        private readonly IDIProvider mDiProvider;
        private readonly ILogger mLogger;

        public UpgradeLauncher(ILoggerFactory loggerFactory, IDIContainerFactory containerFactory, IDIProvider diProvider, ILogger logger)
        {
            mLoggerFactory = loggerFactory;
            mContainerFactory = containerFactory;
            mDiProvider = diProvider;
            mLogger = logger;
        }

        public bool PerformUpgrade(UpgradeOptions options, IEnumerable<string> args, Assembly[] requiredAssemblies, bool throwOnError, out string? projectFile)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            var container = mContainerFactory.CreateContainer();
            Initialize(container, options, requiredAssemblies);

            var solutionParser = container.GetInstance<ILegacySolutionParser>();
            var projectFiles = solutionParser.GetProjectFiles(options.SolutionFile);

            // A whitespace-only main project counts as missing. Example: a solution with projects
            // A and B and no main project gives a message listing A and B on separate lines, while
            // a single-project solution may omit it.
            if (string.IsNullOrWhiteSpace(options.MainProject) && solutionParser.GetProjectFiles(options.SolutionFile).Count() > 1)
            {
                var message = new StringBuilder($"Solution '{options.SolutionFile}' contains multiple projects, so the 'mainProject' argument is required to proceed further.");
                message.Append($"{Environment.NewLine}Projects in the solution:");

                projectFiles.ForEach(project => message.Append($"{Environment.NewLine}{Path.GetFileNameWithoutExtension(project)}"));

                // throwOnError decides between an ApplicationException and a logged error with a
                // false result and a null project file.
                if (throwOnError)
                {
                    throw new ApplicationException(message.ToString());
                }

                mLogger.LogError<UpgradeLauncher>(StudioLoggerConsts.UPGRADE, message.ToString());

                projectFile = null;
                return false;
            }

            var upgradeController = container.GetInstance<IUpgradeController>();
            upgradeController.Initialize(container);

            var consoleWriter = container.GetInstance<IConsoleWriter>();
            // The handler is subscribed just before the upgrade and removed in finally, so the
            // singleton launcher holds no handler on the per-call writer after a return or an
            // exception.
            consoleWriter.LineWritten += ConsoleWriter_LineWritten;

            try
            {
                return upgradeController.Upgrade(options, out projectFile);
            }
            catch (Exception e)
            {
                // Exceptions from the controller never escape: they are logged through the
                // container's logger and become a false result with a null project file.
                var logger = container.GetInstance<Torrovio.Shared.ILogger>();
                logger.LogError("Upgrade", e, "Unexpected error.");

                projectFile = null;
                return false;
            }
            finally
            {
                consoleWriter.LineWritten -= ConsoleWriter_LineWritten;
            }
        }

        // re-route events
        private void ConsoleWriter_LineWritten(object? sender, ConsoleLineEventArgs e) => LineWritten?.Invoke(this, e);
    }
}
