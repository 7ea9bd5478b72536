namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface LatestLearningCalculator registers under.
    /// </summary>
    public interface ILatestLearningCalculator : IMetricCalculator
    {
    }
}
