/*
 * Names the transformation check "Transformation". Its version is not fixed: it is requested from
 * the transformation service on every read of Version.
 */
using Torrovio.Upgrade.Services;
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Upgrade.Upgraders.Verifier
{
    [Service(typeof(IProjectTransformationVerifier))]
    public class ProjectTransformationVerifier : IProjectTransformationVerifier
    {
        private readonly ITransformationService mTransformationService;

        public ProjectTransformationVerifier(ITransformationService transformationService)
        {
            mTransformationService = transformationService;
        }

        public string Name => "Transformation";
        public Version Version { get => mTransformationService.GetTransformationVersion(); }
    }
}
