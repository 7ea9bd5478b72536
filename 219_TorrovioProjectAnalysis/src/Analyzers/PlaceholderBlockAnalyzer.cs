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
	/// Reports every placeholder block within an <see cref="AutomationModel"/>.
	/// </summary>
	[Service(typeof(IPlaceholderBlockAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	[Violation("142", ViolationSeverity.Error, "Contains Placeholder Block", "Automation contains a placeholder block and is not executable.", "Automation content", true)]
	public class PlaceholderBlockAnalyzer : BaseAutomationAnalyzer, IPlaceholderBlockAnalyzer
	{
		#region constructors and initialization...

		/// <summary>
		/// Creates the analyzer with the services it depends on.
		/// </summary>
		public PlaceholderBlockAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper)
			: base(analyzerManager, violationFactory, analysisHelper)
		{
		}

		#endregion

		#region overridables...

		/// <summary>
		/// Returns the block properties whose values this analyzer needs: the placeholder flag of properties and method blocks.
		/// </summary>
		protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
		{
			return new[]
			{
				new RequestedProperty
				{
					// Analyze looks the value up by the key "IsPlaceholder" alone, so both entries
					// must keep this PropertyName; renaming one means changing that lookup too.
					OwnerFullTypeName = typeof(ConnectableProperties).FullName,
					PropertyName = "IsPlaceholder",
					PropertyType = typeof(bool)
				},
				new RequestedProperty
				{
					OwnerFullTypeName = typeof(ConnectableMethod).FullName,
					PropertyName = "IsPlaceholder",
					PropertyType = typeof(bool)
				}
			};
		}

		/// <summary>
		/// The task that is performed to analyze a single <see cref="AutomationModel"/>.
		/// </summary>
		public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
		{
			if (automationModel == null)
			{
				throw new ArgumentNullException(nameof(automationModel));
			}

			List<Violation> violationsList = new List<Violation>();

			foreach (ConnectionBlockModel connectionBlock in automationModel.Blocks)
			{
				// When the key is absent, requestedValue stays null and the is-bool test below
				// skips the block; a value of any other type is skipped the same way.
				connectionBlock.RequestedPropertyValues.TryGetValue("IsPlaceholder", out var requestedValue);
				if (requestedValue is bool)
				{
					bool value = (bool)requestedValue;
					if (value)
					{
						// The id must match the Violation attribute on this class.
						Violation violation = ViolationFactory.CreateViolation("142", connectionBlock.ConnectableId, connectionBlock.PartId);
						violationsList.Add(violation);
					}
				}
			}
			// Empty, never null, when no block is flagged.
			return violationsList;
		}
		
		#endregion
	}
}
