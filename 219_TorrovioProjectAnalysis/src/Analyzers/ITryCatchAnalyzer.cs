namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ITryCatchAnalyzer : IAutomationAnalyzer
    {
    }
}
