namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IDuplicateIdAnalyzer : IProjectAnalyzer
    {
    }
}
