/*
 * Names the project format check "Project" and reports a fixed version, building a new Version
 * object on each read.
 */
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Upgrade.Upgraders.Verifier
{
    [Service(typeof(IProjectFormatVerifier))]
    public class ProjectFormatVerifier : IProjectFormatVerifier
    {
        public string Name => "Project";
        public Version Version { get => new Version(25, 1, 7); }
    }
}
