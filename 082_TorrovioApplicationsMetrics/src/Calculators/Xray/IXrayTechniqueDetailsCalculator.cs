namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface XrayTechniqueDetailsCalculator registers under.
    /// </summary>
    public interface IXrayTechniqueDetailsCalculator : IMetricCalculator
    {
    }
}
