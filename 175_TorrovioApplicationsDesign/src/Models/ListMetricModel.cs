using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Data;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Model for metrics that have a list of values.
    /// </summary>
    [DebuggerDisplay("{Title}")]
    public class ListMetricModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets the metric title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the metric title for the elements in the list.
        /// </summary>
        public string InnerListTitle { get; set; }

        /// <summary>
        /// Gets or sets the metric description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parent element refers to a list that contains a natural number of items.
        /// </summary>
        public bool IsNumberedList { get; set; }

        /// <summary>
        /// Gets or sets whether InnerListTitle code should be run as Xray Vision files.
        /// </summary>
        public bool IsXrayVisionFiles { get; set; }

        /// <summary>
        /// Gets or sets the path to the Xray Vision files directory.
        /// </summary>
        public string XrayVisionFilesPath { get; set; }

        /// <summary>
        /// Gets or sets the calculator used by this element.
        /// </summary>
        public IMetricCalculator Calculator { get; set; }

        /// <summary>
        /// Gets or sets the collection view source used to determine the metrics in the list.
        /// </summary>
        public CollectionViewSource MetricsSource { get; set; }

        /// <summary>
        /// Gets the collection view used to determine the metrics in the list.
        /// </summary>
        public ICollectionView Metrics => this.MetricsSource?.View;
    }
}
