/*
 * Reports code "101" when an automation has more blocks than a limit, which defaults to 25 and can
 * be replaced by a user-configured custom value for that code. Nothing is checked while the code's
 * severity is Ignore, which is also its declared default.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using Torrovio.Design;
	using Torrovio.RaltaRix;
	using Torrovio.Design.Models;
	using Torrovio.Design.Services;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectAnalysis.Services;
	using global::RaltaRix.Design;

	[Service(typeof(IBlockLimitAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	[Violation("101", ViolationSeverity.Ignore, "Exceeds block limit", "Automation exceeds user configured maximum number of blocks.", "Best practices")]
	public class BlockLimitAnalyzer : BaseAutomationAnalyzer, IBlockLimitAnalyzer
	{
		private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

		/// <summary>
		/// The attribute declares BlockLimit as the configurable value for "101", with the same
		/// default of 25 as the initializer.
		/// </summary>
		[CustomAnalyzerValue(nameof(BlockLimit), new[] { "101" }, defaultValue: 25)]
		public int BlockLimit { get; set; } = 25;

		public BlockLimitAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService) : base(analyzerManager, violationFactory, analysisHelper)
		{
			this.mViolationTypeLoaderService = violationTypeLoaderService;
		}

		public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
		{
			if (automationModel == null)
			{
				throw new ArgumentNullException(nameof(automationModel));
			}

			List<Violation> result = new List<Violation>();

			if (this.mViolationTypeLoaderService.GetSeverity("101") == ViolationSeverity.Ignore)
			{
				return result;
			}

			// A custom value found here is written into BlockLimit, and because the analyzer is a
			// singleton the value stays for later calls. Convert.ToInt32 throws if the value can't
			// be converted to an int.
			if (this.mViolationTypeLoaderService.TryGetCustomValue("101", nameof(this.BlockLimit), out var customValue))
			{
				this.BlockLimit = Convert.ToInt32(customValue);
			}

			// The comparison is strictly greater: with a limit of 25, 25 blocks pass and 26 blocks
			// give one violation.
			if (automationModel.Blocks.Count > this.BlockLimit)
			{
				Violation violation = this.ViolationFactory.CreateViolation("101", automationModel.Id, $"Automation has more than {this.BlockLimit} blocks.");
				result.Add(violation);
			}

			return result;
		}
	}
}
