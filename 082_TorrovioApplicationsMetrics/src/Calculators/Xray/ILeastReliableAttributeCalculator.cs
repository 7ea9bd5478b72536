namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface LeastReliableAttributeCalculator registers under.
    /// </summary>
    public interface ILeastReliableAttributeCalculator : IMetricCalculator
    {
    }
}
