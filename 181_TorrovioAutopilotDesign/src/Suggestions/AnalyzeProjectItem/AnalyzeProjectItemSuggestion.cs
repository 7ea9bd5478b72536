/*
 * Defines the suggestion to analyze one named project item. PerformAction copies ProjectItemName
 * into a newly resolved IAnalyzeProjectItemCapability and runs it through ExecuteCapability.
 * Whoever resolves this suggestion must assign ProjectItemName before the text is shown or the
 * action runs. While it is null, SuggestionText reads "Analyze " with a trailing space.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Analyze;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using IAnalyzeCapability = Torrovio.Autopilot.Design.Capabilities.Analyze.IAnalyzeCapability;

namespace Torrovio.Autopilot.Design.Suggestions.AnalyzeProjectItem
{
    [Service(typeof(IAnalyzeProjectItemSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class AnalyzeProjectItemSuggestion : BaseSuggestion, IAnalyzeProjectItemSuggestion
    {
        public AnalyzeProjectItemSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public override string SuggestionText => $"Analyze {ProjectItemName}";
        /// <summary>
        /// 120 is the highest fixed priority among the project actions, above the whole-project
        /// Analyze at 110.
        /// </summary>
        public override int Priority => 120;
        public string ProjectItemName { get; set; }

        protected override void PerformAction()
        {
            IAnalyzeProjectItemCapability analyzeProjectItemCapability = DIProvider.GetInstance<IAnalyzeProjectItemCapability>();
            analyzeProjectItemCapability.ProjectItemName = ProjectItemName;
            ExecuteCapability(analyzeProjectItemCapability);
        }
    }
}
