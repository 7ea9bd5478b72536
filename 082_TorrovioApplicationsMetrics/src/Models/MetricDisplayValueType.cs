/*
 * Calculators report one of these through DisplayType; XrayUsagePerTechniqueCalculator reports
 * List.
 */
namespace Torrovio.Applications.Metrics.Models
{
    /// <summary>
    /// Used to specify how a metric's value can be displayed in a UI. 
    /// </summary>
    public enum MetricDisplayValueType
    {
        ShortValue = 0,
        List = 1,
        NumberedList = 2
    }
}
