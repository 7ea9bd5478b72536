namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ILoopBreakAnalyzer : IAutomationAnalyzer
    {
    }
}
