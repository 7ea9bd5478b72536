/*
 * Registers automation and project analyzers and lists them back. It also records the properties
 * analyzers ask to read, keyed by the owning type's full name.
 */
using System;
using System.Collections.Generic;
using RaltaRix;
using Torrovio.ProjectAnalysis.Analyzers;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IAnalyzerManager
    {
        void RegisterAutomationAnalyzer(IAutomationAnalyzer automationAnalyzer);

        /// <summary>
        /// Requests are looked up later through GetRequestedProperties using the same full type
        /// name string.
        /// </summary>
        void RequestPropertyAccess(string ownerFullTypeName, string propertyName, Type propertyType);

        void RegisterProjectAnalyzer(IProjectAnalyzer projectAnalyzer);

        IEnumerable<IAutomationAnalyzer> GetAutomationAnalyzers();

        IEnumerable<IProjectAnalyzer> GetProjectAnalyzers();

        IEnumerable<RequestedProperty> GetRequestedProperties(string ownerFullTypeName);
    }
}
