namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface XrayTechniqueUsedCalculator registers under.
    /// </summary>
    public interface IXrayTechniqueUsedCalculator : IMetricCalculator
    {
    }
}
