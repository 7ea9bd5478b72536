/*
 * Checks each block of a scoped automation and reports one violation for every block whose
 * instance type the scoped execution evaluator won't let run in that automation. The scoped
 * automation helper looks up scope by automation id and also yields the default execution
 * component. That component's kind decides whether a disallowed IAsoManagerService block is
 * reported as "161" or as the general "001". An empty list comes back when the automation isn't
 * scoped or "001" is set to Ignore.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using Torrovio.Core.ComponentServices;
	using Torrovio.Design;
	using Torrovio.RaltaRix;
	using Torrovio.RaltaRix.Services;
	using Torrovio.Design.Models;
	using Torrovio.Design.Services;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectAnalysis.Services;
	using global::RaltaRix.Design;

	/// <summary>
	/// The Violation attributes declare the two codes this analyzer can raise, with their default
	/// severities.
	/// </summary>
	[Service(typeof(IApplicationMethodAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	[Violation("001", ViolationSeverity.Error, "Invalid member", "Invalid use of property or method in an application method.", "Assets")]
	[Violation("161", ViolationSeverity.Error, "Invalid ASO method", "ASO methods or properties invalid for use in an application method.", "Automation content")]
	public class ApplicationMethodAnalyzer : BaseAutomationAnalyzer, IApplicationMethodAnalyzer
	{
		private readonly IScopedAutomationHelper mScopedAutomationHelper;
		private readonly IScopedExecutionEvaluator mScopedExecutionEvaluator;
		private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
		private readonly IComponentInfoService mComponentInfoService;

		public ApplicationMethodAnalyzer(
			IAnalyzerManager analyzerManager, 
			IViolationFactory violationFactory, 
			IAnalysisHelper analysisHelper,
			IScopedAutomationHelper scopedAutomationHelper,
			IScopedExecutionEvaluator scopedExecutionEvaluator,
			IViolationTypeLoaderService violationTypeLoaderService,
			IComponentInfoService componentInfoService) : 
			base(
				analyzerManager, 
				violationFactory, 
				analysisHelper)
		{
			this.mScopedAutomationHelper = scopedAutomationHelper;
			this.mScopedExecutionEvaluator = scopedExecutionEvaluator;
			this.mViolationTypeLoaderService = violationTypeLoaderService;
			this.mComponentInfoService = componentInfoService;
		}

		public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
		{
			if (automationModel == null)
			{
				throw new ArgumentNullException(nameof(automationModel));
			}

			if (externalComponentIds == null)
			{
				throw new ArgumentNullException(nameof(externalComponentIds));
			}

			List<Violation> result = new List<Violation>();

			// The severity of "001" gates the whole analysis, so setting it to Ignore also stops
			// "161" from being reported.
			if (this.mViolationTypeLoaderService.GetSeverity("001") == ViolationSeverity.Ignore)
			{
				return result;
			}

			// The id is turned into a string for the lookup, and the out value is the default
			// execution component id used for the kind check below.
			if (!this.mScopedAutomationHelper.IsScoped(automationModel.Id + string.Empty, out string defaultExecComponentId))
			{
				return result; // we will validate only the scoped automations
			}

			foreach (ConnectionBlockModel blockModel in automationModel.Blocks)
			{
				Type instanceType = blockModel.InstanceType;

				if (instanceType == null)
				{
					continue;
				}

				// Blocks whose type is allowed produce nothing, and each disallowed block adds its
				// own violation, so two blocks of the same type give two.
				if (this.mScopedExecutionEvaluator.CanExecute(automationModel.Id + string.Empty, instanceType, null, null))
				{
					continue;
				}

				Violation violation;

				// For example, an IAsoManagerService block in an automation whose default
				// component is of Xpress kind gets "161", while the same block under any other
				// kind gets "001" with the type name in the message.
				if (this.mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(defaultExecComponentId), DesignComponentKind.Xpress) &&
					blockModel.InstanceType.Name == "IAsoManagerService")
				{
					violation = this.ViolationFactory.CreateViolation("161", automationModel.Id);
				}
				else
				{
					violation = this.ViolationFactory.CreateViolation("001", automationModel.Id, $"Invalid use of {instanceType.Name} properties and methods in an application method");
				}

				result.Add(violation);
			}

			return result;
		}
	}
}
