namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IDeprecatedBlockAnalyzer : IAutomationAnalyzer
    {
    }
}
