/*
 * Reports project metadata for a deployed runtime. Deployed is always true, the path and id come
 * from the runtime package's Uri and manifest, and TopLevelProjectPath holds whatever was last
 * assigned.
 */
using System;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IProjectMetadataService))]
    public class RuntimeProjectMetadataService : IProjectMetadataService
    {
        readonly IRuntimePackage mRuntimePackage;

        public RuntimeProjectMetadataService(IRuntimePackage runtimePackage)
        {
            mRuntimePackage = runtimePackage;
        }

        public bool Deployed => true;

        public string ProjectPath => mRuntimePackage?.Uri;

        public string ProjectId => mRuntimePackage?.GetManifest(true)?.Id;

        public string TopLevelProjectPath { get; set; }
    }
}
