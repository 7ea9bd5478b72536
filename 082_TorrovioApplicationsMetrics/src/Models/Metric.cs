/*
 * Holds one computed metric value, both with and without its children, together with how it is
 * displayed and the title of an inner list.
 */
namespace Torrovio.Applications.Metrics.Models
{
    public class Metric
    {
        public Metric() { }

        public MetricDisplayValueType DisplayType { get; set;  }
        public object Value { get; set;  }
        public object ValueIncludingChildren { get; set; }
        public string InnerListTitle { get; set; }

    }
}
