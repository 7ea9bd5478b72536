/*
 * Drives a project upgrade. ProjectUpgradeRequired compares the versions recorded in the project's
 * Upgrade metadata with the available verifiers, and records the project format version.
 * ProjectUpgradeConfirmed asks the confirmers and passes them that recorded version.
 * UpgradeProject then runs project upgraders, file upgraders over every file under the project's
 * directory, and finalizers, in that order, stopping at the first failure. All upgraders come from
 * the upgrader provider, and the file upgrader path is shared with the single-file UpgradeFile.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Upgrade.Upgraders;
using Torrovio.Upgrade.Upgraders.Verifier;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(IProjectUpgradeService))]
    public class ProjectUpgradeService : IProjectUpgradeService
    {
        private readonly ILogger mLogger;
        private readonly IProjectUpgraderProvider mProjectUpgraderProvider;
        private readonly IDirectoryFileCollector mDirectoryFileCollector;
        private readonly IProjectPropertiesUpgradeService mProjectPropertiesUpgradeService;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly IProjectUpgradeReviewWindowService mProjectUpgradeReviewWindowService;
        /// <summary>
        /// Set only in ProjectUpgradeRequired, and only when the format verifier's entry is
        /// reached; otherwise confirmers receive null or the value from an earlier call.
        /// </summary>
        private System.Version mProjectVersion;

        public ProjectUpgradeService(ILogger logger, IProjectUpgraderProvider projectUpgraderProvider, IDirectoryFileCollector directoryFileCollector, IProjectPropertiesUpgradeService projectPropertiesUpgradeService,
            IApplicationInformation applicationInformation, IProjectUpgradeReviewWindowService projectUpgradeReviewWindowService)
        {
            mLogger = logger;
            mProjectUpgraderProvider = projectUpgraderProvider;
            mDirectoryFileCollector = directoryFileCollector;
            mProjectPropertiesUpgradeService = projectPropertiesUpgradeService;
            mApplicationInformation = applicationInformation;
            mProjectUpgradeReviewWindowService = projectUpgradeReviewWindowService;
        }

        public bool ProjectUpgradeRequired(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentNullException("path");

            // Initializes the injected properties service for this path, so its later reads return
            // this project's metadata.
            mProjectPropertiesUpgradeService.Initialize(path);
            Dictionary<string, string> upgrade = mProjectPropertiesUpgradeService.GetUpgrade();
            IEnumerable<IUpgradeVerifier> upgradeVerifiers = mProjectUpgraderProvider.GetUpgradeVerifiers();

            // Any difference in count, e.g. three verifiers but two recorded entries, counts as
            // outdated before any version is compared. In that case mProjectVersion is left
            // unchanged.
            if (upgradeVerifiers.Count() != upgrade.Count)
            {
                mLogger.LogInformation<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, "Project upgrade required: " + path);

                return true;
            }

            foreach (IUpgradeVerifier verifier in upgradeVerifiers)
            {
                // Verifiers arrive sorted by the provider, and the loop returns at the first
                // outdated one. The format version is therefore recorded only if its verifier
                // comes before that one.
                if (verifier is IProjectFormatVerifier && upgrade.TryGetValue(verifier.Name, out string version))
                {
                    mProjectVersion = new System.Version(version);
                }
                
                // An entry missing from the metadata, or older than the verifier, requires an
                // upgrade; e.g. a recorded "1.2" against verifier version 1.3 gives true. A string
                // that System.Version cannot parse throws.
                if (!upgrade.ContainsKey(verifier.Name) || new System.Version(upgrade[verifier.Name]) < verifier.Version)
                {
                    mLogger.LogInformation<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, $"Project upgrade required: {verifier.Name}, {path}");

                    return true;
                }
            }

            return false;
        }

        public bool ProjectUpgradeConfirmed(string path, out string newPath)
        {
            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentNullException("path");

            newPath = null;

            IEnumerable<IUpgradeConfirmer> upgradeConfirmers = mProjectUpgraderProvider.GetUpgradeConfirmers();

            // Confirmers are asked in the provider's order. The first Yes or No decides, and any
            // other result passes to the next confirmer. newPath holds whatever the last confirmer
            // asked wrote, and if none decides, the upgrade is confirmed.
            foreach (IUpgradeConfirmer upgradeConfirmer in upgradeConfirmers)
            {
                upgradeConfirmer.Initialize(mApplicationInformation.ProductVersion, mProjectVersion, path);
                ConfirmerResult confirmerResult = upgradeConfirmer.ShouldUpgrade(out newPath);

                if (confirmerResult == ConfirmerResult.Yes)
                {
                    return true;
                }
                else if (confirmerResult == ConfirmerResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        public bool UpgradeProject(string path)
        {
            return UpgradeProject(path, out _);
        }

        public bool UpgradeProject(string path, out IEnumerable<ProjectUpgradeError> errors)
        {
            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentNullException("path");

            List<ProjectUpgradeError> errorList = new List<ProjectUpgradeError>();
            // errors points at the same list being filled, so callers see the errors gathered so
            // far even when the method returns false early.
            errors = errorList;
            // The file list is taken once from the directory that contains the project file,
            // before any upgrader runs.
            IEnumerable<string> files = mDirectoryFileCollector.GetFiles(Path.GetDirectoryName(path), null, null);
            System.Version appVersion = mApplicationInformation.ProductVersion;

            foreach (IProjectUpgrader projectUpgrader in mProjectUpgraderProvider.GetUpgraders().OfType<IProjectUpgrader>())
            {
                projectUpgrader.Initialize(appVersion, path);

                // Each project upgrader is initialized with the application version and decides
                // for itself whether it applies; a skipped one adds no errors.
                if (projectUpgrader.ShouldUpgrade())
                {
                    bool success = projectUpgrader.Upgrade(out IEnumerable<ProjectUpgradeError> upgradeErrors);

                    if (upgradeErrors != null)
                        errorList.AddRange(upgradeErrors);

                    // The first failure ends the whole upgrade: later project upgraders, every
                    // file upgrader and the finalizers do not run.
                    if (!success)
                    {
                        string message = "Error running project upgrader '" + projectUpgrader.GetType().Name + "'.";
                        mLogger.LogError<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, message);
                        return false;
                    }
                }
            }

            // Upgraders form the outer loop, so one file upgrader finishes every file before the
            // next one starts. A single failed file stops everything.
            foreach (IFileUpgrader fileUpgrader in mProjectUpgraderProvider.GetUpgraders().OfType<IFileUpgrader>())
            {
                foreach (string file in files)
                {
                    bool success = UpgradeFile(fileUpgrader, path, file, out IEnumerable<ProjectUpgradeError> upgradeErrors);
                    
                    if (upgradeErrors != null)
                        errorList.AddRange(upgradeErrors);

                    if (!success) 
                        return false;
                }
            }

            foreach (IProjectFinalizerUpgrader projectFinalizerUpgrader in mProjectUpgraderProvider.GetUpgraders().OfType<IProjectFinalizerUpgrader>())
            {
                projectFinalizerUpgrader.Initialize(appVersion, path);

                if (projectFinalizerUpgrader.ShouldUpgrade())
                {
                    bool success = projectFinalizerUpgrader.Upgrade(out var upgradeErrors);

                    if (upgradeErrors != null)
                        errorList.AddRange(upgradeErrors);

                    if (!success)
                    {
                        string message = "Error running project finalizer upgrader '" + projectFinalizerUpgrader.GetType().Name + "'.";
                        mLogger.LogError<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, message);
                        return false;
                    }
                }
            }

            // With no errors, callers receive null rather than an empty list. Otherwise the review
            // window is shown even when no entry is an Info message, in which case both lists are
            // empty.
            if (errorList.Count == 0)
            {
                errors = null;
            }
            else
            {
                // Action performend 'PERFORMED_CODE'
                var performedCodeList = errors.Where(error => error.Type == UpgradeErrorType.Info && error.Message.StartsWith("Action performed:", System.StringComparison.OrdinalIgnoreCase))
                    .Select(error => error.Message.Substring("Action performed:".Length));

                // Action required 'NOTIFY_CODE'
                var notifyRequiredList = errors.Where(error => error.Type == UpgradeErrorType.Info && error.Message.StartsWith("Action required:", System.StringComparison.OrdinalIgnoreCase))
                    .Select(error => error.Message.Substring("Action required:".Length));

                // Info messages are split by prefix, ignoring case, and the prefix is removed:
                // "Action performed: X" becomes " X", keeping the space. Both sequences are lazy
                // and read the error list only when the window enumerates them.
                mProjectUpgradeReviewWindowService.ShowProjectUpgradeReviewWindow(performedCodeList, notifyRequiredList);
            }

            mLogger.LogInformation<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, "Successfully upgraded project: " + path);

            return true;
        }

        public bool FileUpgradeRequired(string path, string filePath)
        {
            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentNullException("path");

            if (string.IsNullOrEmpty(filePath))
                throw new System.ArgumentNullException("filePath");

            // Always reports true once both arguments are present; no upgrader is consulted.
            return true;
        }

        public bool UpgradeFile(string path, string filePath)
        {
            if (string.IsNullOrEmpty(path))
                throw new System.ArgumentNullException("path");

            if (string.IsNullOrEmpty(filePath))
                throw new System.ArgumentNullException("filePath");

            IEnumerable<IUpgrader> upgraders = mProjectUpgraderProvider.GetUpgraders();

            foreach (IFileUpgrader fileUpgrader in upgraders.OfType<IFileUpgrader>())
            {
                // Errors from each upgrader are dropped here; only the log records a failure.
                bool success = UpgradeFile(fileUpgrader, path, filePath, out IEnumerable<ProjectUpgradeError> upgradeErrors);

                if (!success)
                {
                    mLogger.LogError<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, "File upgrade failed: " + filePath);
                    return false;
                }
            }

            mLogger.LogInformation<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, "Successfully upgraded file: " + filePath);

            return true;
        }

        private bool UpgradeFile(IFileUpgrader upgrader, string path, string filePath, out IEnumerable<ProjectUpgradeError> errors)
        {
            errors = null;

            // An upgrader without FileUpgraderAttribute is offered every file. With the attribute,
            // a file whose extension is not listed is skipped and counts as success. The extension
            // is taken as Path.GetExtension returns it, with its leading dot, and case is ignored,
            // e.g. "Main.XML" matches ".xml".
            FileUpgraderAttribute upgradableFile = upgrader.GetType().GetCustomAttribute<FileUpgraderAttribute>();

            if (upgradableFile != null)
            {
                string extension = Path.GetExtension(filePath);

                if (!upgradableFile.Extensions.Contains(extension, System.StringComparer.OrdinalIgnoreCase))
                    return true;
            }

            try
            {
                // Exceptions from Initialize, ShouldUpgrade or Upgrade are all caught below and
                // reported as a single Error entry carrying the exception message. A throwing
                // upgrader therefore fails the file instead of propagating.
                upgrader.Initialize(path, filePath);

                if (upgrader.ShouldUpgrade())
                {
                    bool success = upgrader.Upgrade(out errors);

                    // On a false result without an exception, errors keep whatever the upgrader
                    // set, possibly null.
                    if (!success)
                    {
                        string message = "Error running file upgrader '" + upgrader.GetType().Name + "'.";
                        mLogger.LogError<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, message);
                        return false;
                    }
                }
            }
            catch (System.Exception x)
            {
                string message = x.Message;
                mLogger.LogError<ProjectUpgradeService>(StudioLoggerConsts.UPGRADE, x, $"Unable to update {upgrader}. {message}");

                errors = new List<ProjectUpgradeError>()
                {
                    new ProjectUpgradeError()
                    {
                        Message = message,
                        Type = UpgradeErrorType.Error
                    }
                };

                return false;
            }

            return true;
        }
    }
}
