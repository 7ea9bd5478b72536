/*
 * Binds one calculator to one component and keeps its latest two results across computation
 * rounds. The constructor checks both arguments and calls the calculator's Update with the
 * tech-description flag before any computation. Each ComputeMetric call then asks the calculator
 * for a new Metric, handing it the given manager, and moves the old current value into
 * PreviousValue.
 */
#region

using System;
using RaltaRix.Design;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Services;

#endregion
namespace Torrovio.Applications.Metrics.Models
{
	/// <summary>
	///     Container used to keep track of information used across computation rounds.
	/// </summary>
	public class MetricContainer
	{
		#region Private Fields

		private readonly IMetricCalculator mMetricCalculator;
		private readonly ComponentIdentity mComponentId;
		private Metric mCurrentValue;
		private Metric mPreviousValue;

		#endregion

		#region Properties

		public IMetricCalculator MetricCalculator => mMetricCalculator;

		public Metric CurrentValue
		{
			get { return mCurrentValue; }
			set { mCurrentValue = value; }
		}

		public Metric PreviousValue
		{
			get { return mPreviousValue; }
			set { mPreviousValue = value; }
		}

		#endregion

		#region Constructors

		public MetricContainer(IMetricCalculator metricCalculator, ComponentIdentity componentId, bool specifyTechDescription = false)
		{
			// The componentId is checked before the calculator, so when both are invalid the
			// componentId error is the one thrown.
			if (ComponentIdentity.IsNullOrEmpty(componentId))
			{
				throw new ArgumentNullException(nameof(componentId));
			}
			if (metricCalculator == null)
			{
				throw new ArgumentNullException(nameof(metricCalculator));
			}
			mMetricCalculator = metricCalculator;
			mComponentId = componentId;
			mMetricCalculator.Update(specifyTechDescription);
		}



		#endregion

		#region Public Methods

		public void ComputeMetric(IMetricManager metricManager)
		{
			if (metricManager == null)
			{
				throw new ArgumentNullException(nameof(metricManager), "MetricManager parameter cannot be null.");
			}
			var metric = mMetricCalculator.ComputeMetric(mComponentId, metricManager);
			// Only a non-null current value is moved into PreviousValue. After the results A,
			// null, B the container holds CurrentValue B and PreviousValue A.
			if (mCurrentValue == null)
			{
				mCurrentValue = metric;
			}
			else
			{
				mPreviousValue = mCurrentValue;
				mCurrentValue = metric;
			}
		}

		#endregion
	}
}
