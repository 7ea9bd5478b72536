namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IMessageManifestAnalyzer : IAutomationAnalyzer
    {
    }
}
