/*
 * Reports To Do blocks in an automation model: Analyze walks every block and, for each whose
 * connectable type is exactly ConnectableToDoMethod, asks the base class's ViolationFactory for a
 * violation with code "191", matching the Violation attribute on the class. The violations come
 * back as a list in block order, empty when no block matches.
 */
using System;
using System.Collections.Generic;

using Torrovio.RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Design;

using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;

namespace Torrovio.ProjectAnalysis.Analyzers
{
	/// <summary>
	/// Reports every To Do block within an <see cref="AutomationModel"/>.
	/// </summary>
	[Service(typeof(ITodoAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	[Violation("191", ViolationSeverity.Error, "Contains To Do block", "Automation contains a To Do block and is not executable.", "Automation content", true)]
	public class TodoAnalyzer : BaseAutomationAnalyzer, ITodoAnalyzer
	{
		#region constructors and initialization...

		/// <summary>
		/// Creates the analyzer with the services it depends on.
		/// </summary>
		public TodoAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper)
			: base(analyzerManager, violationFactory, analysisHelper)
		{
		}

		#endregion

		/// <summary>
		/// The task that is performed to analyze a single <see cref="AutomationModel"/>.
		/// </summary>
		public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
		{
			if (automationModel == null)
			{
				throw new ArgumentNullException(nameof(automationModel));
			}
			// Both arguments must be non-null, even though externalComponentIds is not otherwise
			// read here.
			if (externalComponentIds == null)
			{
				throw new ArgumentNullException(nameof(externalComponentIds));
			}

			List<Violation> violationsList = new List<Violation>();

			foreach (ConnectionBlockModel connectionBlock in automationModel.Blocks)
			{
				// This is exact type equality, so a type derived from ConnectableToDoMethod would
				// not match.
				if (connectionBlock.ConnectableType == typeof(ConnectableToDoMethod))
				{
					// Each match gets its own violation, carrying the block's connectable and part
					// ids so the report can point at that block.
					Violation violation = ViolationFactory.CreateViolation("191", connectionBlock.ConnectableId, connectionBlock.PartId);
					violationsList.Add(violation);
				}
			}
			return violationsList;
		}
	}
}
