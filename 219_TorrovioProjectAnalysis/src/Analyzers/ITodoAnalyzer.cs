namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ITodoAnalyzer : IAutomationAnalyzer
    {
    }
}
