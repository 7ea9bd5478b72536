namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface LatestMatchTimestampCalculator registers under.
    /// </summary>
    public interface ILatestMatchTimestampCalculator : IMetricCalculator
    {
    }
}
