namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IWaitAnalyzer : IAutomationAnalyzer
    {
    }
}
