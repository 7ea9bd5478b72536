namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ILoopAnalyzer : IAutomationAnalyzer
    {
    }
}
