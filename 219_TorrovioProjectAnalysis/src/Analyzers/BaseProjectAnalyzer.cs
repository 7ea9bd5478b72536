/*
 * Base for analyzers that check a whole project rather than a single automation. Initialize
 * registers the instance with the analyzer manager as a project analyzer, and subclasses implement
 * Analyze using the shared violation factory.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
	using System.Collections.Generic;
	using Torrovio.Design.Models;
	using Torrovio.ProjectAnalysis.Services;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.RaltaRix;

	public abstract class BaseProjectAnalyzer : IProjectAnalyzer, IStartupInitialization
	{
		private readonly IAnalyzerManager mAnalyzerManager;

		protected BaseProjectAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory)
		{
			this.mAnalyzerManager = analyzerManager;
			this.ViolationFactory = violationFactory;
		}

		protected IViolationFactory ViolationFactory { get; }

		public abstract IEnumerable<Violation> Analyze(ProjectAnalysisInfo projectAnalysisInfo);

		public void Initialize()
		{
			this.mAnalyzerManager.RegisterProjectAnalyzer(this);
		}
	}
}
