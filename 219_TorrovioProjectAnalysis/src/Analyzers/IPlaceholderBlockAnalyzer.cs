namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IPlaceholderBlockAnalyzer : IAutomationAnalyzer
    {
    }
}
