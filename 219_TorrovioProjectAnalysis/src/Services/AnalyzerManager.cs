/*
 * Holds in-memory registries of automation analyzers, project analyzers and requested properties.
 * Register methods reject null and duplicate entries before adding. The analyzer getters return
 * array snapshots, but the requested-property query filters the live list. A property request is
 * keyed by owner type name plus property name, and a repeat request must name the same property
 * type.
 */
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Analyzers;
using Torrovio.ProjectAnalysis.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.ProjectAnalysis.Services
{
	[Service(typeof(IAnalyzerManager), ServiceType.Static)]
	public class AnalyzerManager : IAnalyzerManager
	{
		private readonly List<RequestedProperty> mRequestedProperties = [];

		private readonly List<IAutomationAnalyzer> mAutomationAnalyzers = [];

		private readonly List<IProjectAnalyzer> mProjectAnalyzers = [];
		/// <inheritdoc />
		public void RegisterAutomationAnalyzer(IAutomationAnalyzer automationAnalyzer)
		{
			if (automationAnalyzer is null)
			{
				throw new ArgumentNullException(nameof(automationAnalyzer));
			}

			// Contains uses the analyzer's equality, so adding the same instance a second time
			// throws instead of registering it twice.
			if (this.mAutomationAnalyzers.Contains(automationAnalyzer))
			{
				throw new ArgumentException("Analyzer already added.", nameof(automationAnalyzer));
			}

			this.mAutomationAnalyzers.Add(automationAnalyzer);
		}

		/// <inheritdoc />
		public void RequestPropertyAccess(string ownerFullTypeName, string propertyName, Type propertyType)
		{
			if (string.IsNullOrEmpty(ownerFullTypeName))
			{
				throw new ArgumentNullException(nameof(ownerFullTypeName));
			}

			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			if (propertyType is null)
			{
				throw new ArgumentNullException(nameof(propertyType));
			}

			// SingleOrDefault finds at most one match because the add below never stores a second
			// entry for the same owner and name pair.
			var existing = this.mRequestedProperties.SingleOrDefault(p => p.OwnerFullTypeName == ownerFullTypeName && p.PropertyName == propertyName);
			if (existing is null)
			{
				this.mRequestedProperties.Add(new RequestedProperty { OwnerFullTypeName = ownerFullTypeName, PropertyName = propertyName, PropertyType = propertyType });
				return;
			}

			// A repeat request with the same type is ignored. A different type throws, for example
			// asking for Count as int after it was registered as string.
			if (existing.PropertyType != propertyType)
			{
				throw new ApplicationException($"Property: '{propertyName}' for ownerType: '{ownerFullTypeName}' cannot be register as Type: '{propertyType.FullName}'.  Was already registered as Type: '{existing.PropertyType.FullName}'");
			}
		}

		/// <inheritdoc />
		public void RegisterProjectAnalyzer(IProjectAnalyzer projectAnalyzer)
		{
			if (projectAnalyzer is null)
			{
				throw new ArgumentNullException(nameof(projectAnalyzer));
			}

			if (this.mProjectAnalyzers.Contains(projectAnalyzer))
			{
				throw new ArgumentException("Analyzer already added.", nameof(projectAnalyzer));
			}

			this.mProjectAnalyzers.Add(projectAnalyzer);
		}

		/// <inheritdoc />
		public IEnumerable<IAutomationAnalyzer> GetAutomationAnalyzers()
		{
			// ToArray returns a copy, so callers can iterate it while more analyzers are
			// registered.
			return this.mAutomationAnalyzers.ToArray();
		}

		/// <inheritdoc />
		public IEnumerable<IProjectAnalyzer> GetProjectAnalyzers()
		{
			return this.mProjectAnalyzers.ToArray();
		}

		/// <inheritdoc />
		public IEnumerable<RequestedProperty> GetRequestedProperties(string ownerFullTypeName)
		{
			if (string.IsNullOrEmpty(ownerFullTypeName))
			{
				throw new ArgumentNullException(nameof(ownerFullTypeName));
			}

			// Where is deferred, so the result reflects the list when it is enumerated, including
			// properties requested after this call. An unknown owner gives an empty sequence.
			return this.mRequestedProperties.Where(p => p.OwnerFullTypeName == ownerFullTypeName);
		}
	}
}
