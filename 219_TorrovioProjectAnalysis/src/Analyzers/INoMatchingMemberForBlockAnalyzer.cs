namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface INoMatchingMemberForBlockAnalyzer : IAutomationAnalyzer
    {
    }
}
