namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IExitPointAnalyzer : IAutomationAnalyzer
    {
    }
}
