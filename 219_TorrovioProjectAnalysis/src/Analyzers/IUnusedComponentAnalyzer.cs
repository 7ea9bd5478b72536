namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IUnusedComponentAnalyzer : IProjectAnalyzer
    {
    }
}
