namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IApplicationMethodAnalyzer : IAutomationAnalyzer
    {
    }
}
