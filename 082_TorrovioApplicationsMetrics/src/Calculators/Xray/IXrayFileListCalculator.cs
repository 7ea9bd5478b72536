namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface XrayFileListCalculator registers under.
    /// </summary>
    public interface IXrayFileListCalculator : IMetricCalculator
    {
    }
}
