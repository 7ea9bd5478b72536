namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// The service interface MostRecentEliminationCalculator registers under.
    /// </summary>
    public interface IMostRecentEliminationCalculator : IMetricCalculator
    {
    }
}
