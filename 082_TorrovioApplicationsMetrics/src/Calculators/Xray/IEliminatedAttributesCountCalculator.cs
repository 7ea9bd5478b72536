namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface EliminatedAttributesCountCalculator registers under.
    /// </summary>
    public interface IEliminatedAttributesCountCalculator : IMetricCalculator
    {
    }
}
