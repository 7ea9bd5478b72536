namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface XrayUsagePerTechniqueCalculator registers under.
    /// </summary>
    public interface IXrayUsagePerTechniqueCalculator : IMetricCalculator
    {
    }
}
