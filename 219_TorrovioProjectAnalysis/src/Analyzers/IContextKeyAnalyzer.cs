namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IContextKeyAnalyzer : IAutomationAnalyzer
    {
    }
}
