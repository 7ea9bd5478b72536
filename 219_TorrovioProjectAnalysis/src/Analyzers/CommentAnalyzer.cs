/*
 * Reports whether an automation has comments: "081" when it has any and "082" when it has none,
 * each only if its severity isn't Ignore, which both codes declare as their default. At most one
 * violation is returned per automation.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Linq;
	using Torrovio.Design;
	using Torrovio.RaltaRix;
	using Torrovio.Design.Models;
	using Torrovio.Design.Services;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectAnalysis.Services;
	using global::RaltaRix.Design;

	[Service(typeof(ICommentAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	[Violation("081", ViolationSeverity.Ignore, "Comments added", "Automation has comments defined.", "Automation content")]
	[Violation("082", ViolationSeverity.Ignore, "Comments not added", "Automation has no comments defined.","Automation content")]
	public class CommentAnalyzer : BaseAutomationAnalyzer, ICommentAnalyzer
	{
		private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

		public CommentAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService) 
			: base(analyzerManager, violationFactory, analysisHelper)
		{
			this.mViolationTypeLoaderService = violationTypeLoaderService;
		}

		public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
		{
			if (automationModel == null)
			{
				throw new ArgumentNullException(nameof(automationModel));
			}

			List<Violation> violations = new List<Violation>();

			// If comments exist but "081" is ignored, the else branch still runs, but its !Any()
			// test fails, so nothing is reported. With no comments, the first test fails and only
			// "082" is considered.
			if (mViolationTypeLoaderService.GetSeverity("081") != ViolationSeverity.Ignore && automationModel.Comments.Any())
			{
				Violation instructionBlockHasComment = ViolationFactory.CreateViolation("081", automationModel.Id);
				violations.Add(instructionBlockHasComment);
			}
			else if(mViolationTypeLoaderService.GetSeverity("082") != ViolationSeverity.Ignore && !automationModel.Comments.Any())
			{
				Violation noComment = ViolationFactory.CreateViolation("082", automationModel.Id);
				violations.Add(noComment);
			}
			 
			// The list is empty when both codes are Ignore, or when the code that matches the
			// automation's comment state is.
			return violations;
		}
	}
}
