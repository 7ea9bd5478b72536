/*
 * Finds the directory that holds the newest index.dat of the AgileDesktop3 product, which the
 * controller passes to the Agile Desktop service when starting it. The product search path service
 * comes from an overridable factory on first use and is then kept for this transient instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Updater.Services
{
    [Service(typeof(IAgileDesktopSearchPathService),
        ServiceType.Transient,
        SupportedContainers.Runtime |
        SupportedContainers.RuntimeLauncher | SupportedContainers.Studio)]
    public class AgileDesktopSearchPathService : IAgileDesktopSearchPathService
    {
        private readonly ILogger mLogger;
        private IProductSearchPathService mProductSearchPathService;


        public AgileDesktopSearchPathService(ILogger logger)
        {
            mLogger = logger;
        }

        public bool GetUIFileDirectory(out string directory)
        {
            mProductSearchPathService ??= GetProductSearchPathService();
            var uiFilePath = mProductSearchPathService.GetLatestFile("AgileDesktop3", ["AgileDesktop"], "index.dat");
            // A null or empty path counts as not found: the error is logged and false is returned
            // with directory set to null.
            if (string.IsNullOrEmpty(uiFilePath))
            {
                mLogger.LogError<AgileDesktopSearchPathService>(RuntimeLoggerConsts.RUNTIME,
                    "Failed to get Agile Desktop UI file directory path.");
                directory = null;
                return false;
            }
            // Only the containing folder is returned; for example, a found path X\index.dat yields
            // X.
            directory = Path.GetDirectoryName(uiFilePath);
            return true;
        }
        
        [ExcludeFromCodeCoverage]
        protected virtual IProductSearchPathService GetProductSearchPathService()
        {
            return new global::RaltaRix.Updater.ProductSearchPathService();
        }
    }
}
