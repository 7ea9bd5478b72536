namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface INoInstanceForBlockAnalyzer : IAutomationAnalyzer
    {
    }
}
