/*
 * Resolves startup ids for a child runtime from its runtime package. Initialize must supply the
 * package first, and every query checks that it did. A query rejects any non-empty context id and
 * returns nothing while a test is running. Otherwise it delegates to the package startup id
 * resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torrovio.Core.Shared;
using Torrovio.Deployment.Services;
using Torrovio.Runtime.Core.Services;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IChildStartupIdResolver), ServiceType.Transient, SupportedContainers.DesignRunActiveLink)]
    public class ChildStartupIdResolver : IChildStartupIdResolver
    {
        private readonly ITestStatusService mTestStatusService;
        private readonly IPackageStartupIdResolver mPackageStartupIdResolver;

        private IRuntimePackage mPackage;

        public ChildStartupIdResolver(ITestStatusService testStatusService, IPackageStartupIdResolver packageStartupIdResolver)
        {
            mTestStatusService = testStatusService;
            mPackageStartupIdResolver = packageStartupIdResolver;
        }

        public void Initialize(IRuntimePackage package)
        {
            mPackage = package ?? throw new ArgumentNullException(nameof(package));
        }

        public IEnumerable<ComponentIdentity> GetStartupIds()
        {
            // Null means no context, which passes the context check below.
            return GetStartupIds(null);
        }

        public IEnumerable<ComponentIdentity> GetStartupIds(string contextId)
        {
            VerifyInitialized();

            if (!string.IsNullOrEmpty(contextId))
            {
                // Child runtimes have no contexts, so any real context id is an error.
                throw new ApplicationException("Contexts not supported in child runtimes");
            }

            // During a test run the package's ids are not returned and the child starts nothing.
            if (IsTesting())
            {
                return Enumerable.Empty<ComponentIdentity>();
            }

            return mPackageStartupIdResolver.GetStartupIds(mPackage);
        }

        private bool IsTesting()
        {
            TestStatus status = mTestStatusService.GetStatus();
            // Only Testing suppresses startup; every other status falls through to the package
            // ids.
            return status == TestStatus.Testing;
        }

        private void VerifyInitialized()
        {
            // Guards against use before Initialize, since the constructor leaves mPackage null.
            if (mPackage == null)
            {
                throw new ApplicationException("Not initialized");
            }
        }
    }
}
