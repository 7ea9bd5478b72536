namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface AverageEliminatedAttributesCalculator registers under.
    /// </summary>
    public interface IAverageEliminatedAttributesCalculator : IMetricCalculator
    {
    }
}
