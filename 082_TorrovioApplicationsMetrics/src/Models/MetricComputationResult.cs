/*
 * Result of one metric computation run: the metric containers gathered, when the run started and
 * how long it took.
 */
#region

using System;
using System.Collections.Generic;

#endregion
namespace Torrovio.Applications.Metrics.Models
{
    /// <summary>
    ///     ComputationResult
    /// </summary>
    public class MetricComputationResult
    {
        #region Constructors

        public MetricComputationResult() {}

        #endregion

        #region Properties

        public IEnumerable<MetricContainer> Metrics { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Set from DateTime.Now minus StartTime when the run ends, and it is measured even when a
        /// manager throws partway through.
        /// </summary>
        public TimeSpan RunDuration { get; set; }

        #endregion
    }
}
