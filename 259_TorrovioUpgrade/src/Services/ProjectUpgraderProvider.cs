/*
 * Finds all upgraders, verifiers and confirmers once and hands out the cached lists. The first
 * call to any getter runs VerifyInitialized. It asks service discovery for instances in this
 * assembly that implement the five upgrade interfaces, then splits them by interface and sorts
 * each list with its own comparer.
 */
using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Upgrade.Upgraders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(IProjectUpgraderProvider))]
    public class ProjectUpgraderProvider : IProjectUpgraderProvider
    {
        private readonly ILogger mLogger;
        private readonly IServiceDiscovery mServiceDiscovery;

        private List<IUpgrader> mUpgraders;
        private List<IUpgradeVerifier> mUpgradeVerifiers;
        private List<IUpgradeConfirmer> mUpgradeConfirmers;
        /// <summary>
        /// Set only after all three lists are built; later calls reuse the lists without asking
        /// discovery again.
        /// </summary>
        private bool mInitialized;

        public ProjectUpgraderProvider(ILogger logger, IServiceDiscovery serviceDiscovery)
        {
            mLogger = logger;
            mServiceDiscovery = serviceDiscovery;
        }

        public IEnumerable<IUpgrader> GetUpgraders()
        {
            VerifyInitialized();

            return mUpgraders;
        }

        /// <summary>
        /// The Where filter is applied again on every enumeration. ProjectUpgradeService counts
        /// this filtered sequence against its metadata, so verifiers without a version are not
        /// counted.
        /// </summary>
        public IEnumerable<IUpgradeVerifier> GetUpgradeVerifiers()
        {
            VerifyInitialized();

            // Ignore upgraders missing the version (like project upgrader)
            return mUpgradeVerifiers.Where(uv => uv.Version != null);
        }

        public IEnumerable<IUpgradeConfirmer> GetUpgradeConfirmers()
        {
            VerifyInitialized();

            return mUpgradeConfirmers;
        }

        public IUpgradeVerifier GetUpgradeVerifier<T>() where T : IUpgradeVerifier
        {
            // Searches only versioned verifiers, so one whose Version is null is never found here;
            // with no match the result is default.
            return (T)(GetUpgradeVerifiers()?.Where(v => v is T).FirstOrDefault());
        }

        private void VerifyInitialized()
        {
            if (mInitialized)
                return;

            // One instance can implement several of these interfaces, and then appears in more
            // than one of the lists below.
            IEnumerable services = mServiceDiscovery.GetServices(GetType().Assembly.GetName().Name, descendants: true, new[] { typeof(IProjectFinalizerUpgrader), typeof(IProjectUpgrader), typeof(IFileUpgrader), typeof(IUpgradeVerifier), typeof(IUpgradeConfirmer) });

            // mUpgraders keeps every kind of upgrader together. Callers pick project, file or
            // finalizer upgraders with OfType, which preserves this sorted order.
            mUpgraders = services.OfType<IUpgrader>().ToList();
            mUpgraders.Sort(new UpgraderComparer());

            mLogger.LogDebug<ProjectUpgraderProvider>(StudioLoggerConsts.UPGRADE, $"Collected {mUpgraders.Count} upgraders: {string.Join(", ", mUpgraders.Select(u => u.GetType().Name))}");

            mUpgradeVerifiers = services.OfType<IUpgradeVerifier>().ToList();
            mUpgradeVerifiers.Sort(new UpgradeVerifierComparer());

            mLogger.LogDebug<ProjectUpgraderProvider>(StudioLoggerConsts.UPGRADE, $"Collected {mUpgradeVerifiers.Count} upgrade verifiers: {string.Join(", ", mUpgradeVerifiers.Select(u => u.GetType().Name))}");

            mUpgradeConfirmers = services.OfType<IUpgradeConfirmer>().ToList();
            mUpgradeConfirmers.Sort(new UpgradeConfirmerComparer());
            mLogger.LogDebug<ProjectUpgraderProvider>(StudioLoggerConsts.UPGRADE, $"Collected {mUpgradeConfirmers.Count} upgrade confirmers: {string.Join(", ", mUpgradeConfirmers.Select(u => u.GetType().Name))}");

            mInitialized = true;
        }
    }
}
