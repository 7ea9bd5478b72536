namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IUnconnectedBlockAnalyzer : IAutomationAnalyzer
    {
    }
}
