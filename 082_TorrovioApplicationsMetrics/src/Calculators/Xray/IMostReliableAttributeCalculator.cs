namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface MostReliableAttributeCalculator registers under.
    /// </summary>
    public interface IMostReliableAttributeCalculator : IMetricCalculator
    {
    }
}
