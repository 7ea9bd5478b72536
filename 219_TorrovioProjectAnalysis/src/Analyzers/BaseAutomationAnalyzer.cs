/*
 * Base for automation analyzers. At startup, Initialize registers the analyzer with the analyzer
 * manager and asks the manager to load each property the subclass requests. Subclasses then supply
 * Analyze and use the shared violation factory and helpers.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using Torrovio.Design.Models;
	using Torrovio.ProjectAnalysis.Services;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.RaltaRix;
	using System.Runtime.CompilerServices;
	using global::RaltaRix.Design;

	public abstract class BaseAutomationAnalyzer : IAutomationAnalyzer, IStartupInitialization
	{
		protected BaseAutomationAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper)
		{
			this.AnalyzerManager = analyzerManager;
			this.ViolationFactory = violationFactory;
			this.AnalysisHelper = analysisHelper;
		}

		protected IViolationFactory ViolationFactory { get; }

		protected IAnalyzerManager AnalyzerManager { get; }

		protected IAnalysisHelper AnalysisHelper { get; }

		public abstract IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds);

		/// <summary>
		/// Registration comes first, then the property requests, one per RequestedProperty, passed
		/// by owner type name, property name and property type.
		/// </summary>
		public void Initialize()
		{
			this.AnalyzerManager.RegisterAutomationAnalyzer(this);

			// Analyzers may request properties to be loaded for analysis
			IEnumerable<RequestedProperty> properties = this.GetRequestedProperties();
			foreach (RequestedProperty collectionRequestedProperty in properties)
			{
				this.AnalyzerManager.RequestPropertyAccess(collectionRequestedProperty.OwnerFullTypeName, collectionRequestedProperty.PropertyName, collectionRequestedProperty.PropertyType);
			}
		}

		/// <summary>
		/// Returns no requests by default, so Initialize only registers unless a subclass overrides
		/// this.
		/// </summary>
		protected internal virtual IEnumerable<RequestedProperty> GetRequestedProperties()
		{
			return Array.Empty<RequestedProperty>();
		}
	}
}
