namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IGenericDialogAnalyzer : IProjectAnalyzer
    {
    }
}
