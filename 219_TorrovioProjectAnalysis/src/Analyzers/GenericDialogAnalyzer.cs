/*
 * Scans every non-local component of a project and reports rule 151 for each GenericDialog
 * component whose CreatedPost191 flag is not true. Unlike the automation analyzers, it works on
 * the project as a whole. It takes no analysis helper and does not consult a configured severity
 * before reporting.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IGenericDialogAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("151", ViolationSeverity.Warning, "Deprecated Control",
        "Application has deprecated control(s). Control needs to be re-interrogated if it is an Alert, Confirm, or Prompt dialog. Otherwise, this item can be ignored.",
        "Automation content", false)]
    public class GenericDialogAnalyzer : BaseProjectAnalyzer, IGenericDialogAnalyzer
    {
        #region Fields and Properties
        
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        
        /// <summary>
        /// Compared with the simple type name, not the full name, so a type named GenericDialog in
        /// any namespace matches.
        /// </summary>
        private const string GENERIC_DIALOG_TYPE_NAME = "GenericDialog";
        /// <summary>
        /// Boolean property read from the component; a true value exempts the component from rule
        /// 151.
        /// </summary>
        private const string POST191_PROPERTY_NAME = "CreatedPost191";
        
        #endregion
        
        #region Constructor
        
        public GenericDialogAnalyzer(IAnalyzerManager analyzerManager,
            IViolationFactory violationFactory,
            IComponentInfoService componentInfoService,
            IComponentDictionaryService componentDictionaryService) : base(analyzerManager, violationFactory)
        {
            mComponentInfoService = componentInfoService;
            mComponentDictionaryService = componentDictionaryService;
        }
        
        #endregion
        
        public override IEnumerable<Violation> Analyze(ProjectAnalysisInfo projectAnalysisInfo)
        {
            if (projectAnalysisInfo == null)
            {
                throw new ArgumentNullException("projectAnalysisInfo");
            }
            
            var violations = new List<Violation>();

            foreach (var id in projectAnalysisInfo.NonLocalCompIds)
            {
                // The type lookup may yield null; the null-conditional then makes the name
                // comparison false and the component is skipped.
                var type = mComponentInfoService.GetComponentType(id, false);

                // Check for the generic dialog control type.
                if (type?.Name == GENERIC_DIALOG_TYPE_NAME) 
                {
                    // The component instance is fetched from the dictionary service first, and its
                    // flag is read from that instance.
                    var tryGetPropertyValue = mComponentInfoService.TryGetPropertyValue<bool>(mComponentDictionaryService.Get(id, true), POST191_PROPERTY_NAME, out var isCreatedPost191);

                    // Components whose flag came back false are reported one violation each, keyed
                    // by the component id and carrying the full message text.
                    if (!isCreatedPost191)
                    {
                        var violation = ViolationFactory.CreateViolation("151", id, "Application has deprecated control(s). Control needs to be re-interrogated if it is an Alert, Confirm, or Prompt dialog. Otherwise, this item can be ignored.");
                        violations.Add(violation);
                    }
                }
            }

            return violations;
        }
    }
}
