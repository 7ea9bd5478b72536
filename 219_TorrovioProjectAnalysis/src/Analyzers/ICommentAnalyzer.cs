namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface ICommentAnalyzer : IAutomationAnalyzer
    {
    }
}
