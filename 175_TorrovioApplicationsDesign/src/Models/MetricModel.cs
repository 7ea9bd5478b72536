using System.Diagnostics;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Model for metrics calculations.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class MetricModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets the metric name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the metric description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the calculator used to calculate the metric.
        /// </summary>
        public IMetricCalculator Calculator { get; set; }

        /// <summary>
        /// Gets or sets the value of the metric.
        /// </summary>
        public object Value { get; set; }
    }
}
