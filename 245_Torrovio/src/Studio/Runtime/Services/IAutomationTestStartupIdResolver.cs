/*
 * Startup ID resolver seeded with an explicit set of component identities through Initialize.
 */
using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;
using System.Collections.Generic;

namespace Torrovio.Studio.Runtime.Services
{
    public interface IAutomationTestStartupIdResolver : IStartupIdResolver
    {
        void Initialize(IEnumerable<ComponentIdentity> startupIds);
    }
}
