/*
 * Metric manager that also exposes ghost lists. XrayUsagePerTechniqueCalculator requires this
 * type, and the default techTypes covers both DotNet and Web.
 */
using System.Collections.Generic;
using Torrovio.Applications.Metrics.Models;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Services
{
    public interface IXrayMetricManager:IMetricManager
    {
        ICollection<GhostListModel> GetGhostListModels(ComponentIdentity componentId, TechType techTypes = TechType.DotNet | TechType.Web);
    }
}
