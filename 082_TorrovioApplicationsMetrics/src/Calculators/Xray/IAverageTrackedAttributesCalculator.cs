namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface AverageTrackedAttributesCalculator registers under.
    /// </summary>
    public interface IAverageTrackedAttributesCalculator : IMetricCalculator
    {
    }
}
