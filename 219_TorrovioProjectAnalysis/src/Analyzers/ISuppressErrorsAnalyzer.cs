namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ISuppressErrorsAnalyzer : IAutomationAnalyzer
    {
    }
}
