namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IRobotRuntimeHelperAnalyzer : IAutomationAnalyzer
    {
    }
}
