/*
 * Supplies the legacy upgrade steps to run.
 */
using System.Collections.Generic;
using Torrovio.LegacyUpgrade.Shared.Steps;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IStepProvider
    {
        IEnumerable<ILegacyUpgradeStep> GetSteps();
    }
}
