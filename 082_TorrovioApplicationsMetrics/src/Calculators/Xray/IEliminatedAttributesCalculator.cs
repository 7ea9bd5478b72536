namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface EliminatedAttributesCalculator registers under.
    /// </summary>
    public interface IEliminatedAttributesCalculator : IMetricCalculator
    {
    }
}
